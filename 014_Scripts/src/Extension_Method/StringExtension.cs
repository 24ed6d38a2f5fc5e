public static class StringExtension
{
    /// <summary>string.Format with this string as the format.</summary>
    public static string ToFormat(this string format, params object[] args)
    {
        return string.Format(format, args);
    }

    /// <summary>Null or empty.</summary>
    public static bool IsEmpty(this string str)
    {
        return string.IsNullOrEmpty(str);
    }

    /// <summary>Null, empty or only white space.</summary>
    public static bool IsNullOrWhiteSpace(this string str)
    {
        return string.IsNullOrWhiteSpace(str);
    }

    /// <summary>Neither null nor empty.</summary>
    public static bool IsExists(this string str)
    {
        return !string.IsNullOrEmpty(str);
    }
}
