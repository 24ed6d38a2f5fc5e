/*
 * Reads and writes single bits of a byte or int by zero-based index. The receiver is passed by
 * value, so the caller must assign the value a Set method returns.
 */
using UnityEngine;

public static class FlagExtension
{
    public static bool IsFlag(this byte val, int index)
    {
        return (val & (1 << index)) != 0;
    }
    public static byte SetFlag(this byte val, int index, bool value)
    {
        if (value)
        {
            val |= (byte)(1 << index);
        }
        else
        {
            // -1 ^ (1 << index) sets every bit except the one at index, so clearing bit 1 of
            // 0b1011 gives 0b1001.
            val &= (byte)((-1 ^ (1 << index)));
        }
        return val;
    }
    public static bool IsFlag(this int val, int index)
    {
        return (val & (1 << index)) != 0;
    }
    public static int SetFlag(this int val, int index, bool value)
    {
        if (value)
        {
            val |= (1 << index);
        }
        else
        {
            val &= (-1 ^ (1 << index));
        }
        return val;
    }
}
