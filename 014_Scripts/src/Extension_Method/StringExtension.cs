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

    /// <summary>The string ending with the character: added when missing.</summary>
    public static string FixEnd(this string str, char c)
    {
        return str.Length > 0 && str[str.Length - 1] == c ? str : str + c;
    }

    /// <summary>The string starting with the character: added when missing.</summary>
    public static string FixStart(this string str, char c)
    {
        return str.Length > 0 && str[0] == c ? str : c + str;
    }

    /// <summary>The builder's text; the builder is emptied for reuse.</summary>
    public static string ToStringAndClear(this System.Text.StringBuilder sb)
    {
        var str = sb.ToString();
        sb.Clear();
        return str;
    }

    /// <summary>The string without its last count characters (empty when shorter).</summary>
    public static string RemoveEnd(this string str, int count)
    {
        return count >= str.Length ? "" : str.Substring(0, str.Length - count);
    }

    /// <summary>At most the first length characters; null stays null.</summary>
    public static string TrySubstring(this string str, int length)
    {
        return str == null || str.Length <= length ? str : str.Substring(0, length);
    }
}
