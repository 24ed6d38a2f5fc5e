/*
 * Reads and writes a dictionary as a text file of key, tab, value lines, where lines starting with
 * # are comments. Writing puts the optional comment first, with each of its lines prefixed by #,
 * so reading skips it. Entries are written with ToString and read back through ParseElement.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;

public static class SimpleTextParser
{
    public static Dictionary<K, V> ReadFileDictionary<K, V>(string fileName, Encoding enc = null)
    {
        var dict = new Dictionary<K, V>();
        if (File.Exists(fileName))
        {
            // 1. 파일로 읽을것이냐?
            var lines = FileHelper.ReadAllLines(fileName, enc);
            foreach (var line in lines)
            {
                // Empty lines and # lines are skipped, and a missing file yields an empty
                // dictionary.
                if (line.Length == 0 || line[0] == '#') continue;
                int splitIndex = line.IndexOf( '\t');
                if(splitIndex == -1)
                {
                    // A line without a tab becomes a key with default(V) through Add, which throws
                    // on a duplicate key. Lines with a tab use the indexer, so a later line
                    // overwrites an earlier one.
                    dict.Add(ParseElement<K>(line), default(V));
                    continue;
                }
                var key = ParseElement<K>(line.Substring(0, splitIndex));
                // Only the first tab splits, so the value keeps any further tabs: "a\tb\tc" read
                // as strings gives key "a" and value "b\tc".
                var value = ParseElement<V>(line.Substring(splitIndex + 1));
                dict[key] = value;
            }
        }
        return dict;
    }

    public static void WriteFileDictionary<K, V>(string fileName, Dictionary<K, V> dict, string comment = null, Encoding enc = null)
    {
        var dir = System.IO.Directory.GetParent(fileName);
        if (!dir.Exists)
            dir.Create();

        StringBuilder sb = new StringBuilder();
        if (comment.IsExists())
        {
            sb.Append("#");
            sb.Append(comment.Replace("\n", "\n#"));
            sb.Append("\r\n");
        }
        foreach (var pair in dict)
        {
            sb.Append(pair.Key);
            sb.Append('\t');
            sb.Append(pair.Value);
            sb.Append("\r\n");
        }

        FileHelper.WriteAllText(fileName, sb.ToString(), null, false, true);
    }

    static T ParseElement<T>(string data)
    {
        // A bool is true when its first character is 1, y, t or T, so a written True reads back
        // true and False reads back false. The numeric Parse calls use the current culture, and
        // types not listed return default(T).
        if (typeof(T) == typeof(string)) return (T)(object)data;
        else if (typeof(T) == typeof(bool)) return (T)(object)(data.Length > 0 && (data[0] == '1' || data[0] == 'y' || data[0] == 't' || data[0] == 'T'));
        else if (typeof(T) == typeof(int)) return (T)(object)int.Parse(data);
        else if (typeof(T) == typeof(byte)) return (T)(object)byte.Parse(data);
        else if (typeof(T) == typeof(float)) return (T)(object)float.Parse(data);
        else if (typeof(T) == typeof(short)) return (T)(object)short.Parse(data);
        else if (typeof(T) == typeof(long)) return (T)(object)long.Parse(data);
        else if (typeof(T) == typeof(uint)) return (T)(object)uint.Parse(data);
        else if (typeof(T) == typeof(sbyte)) return (T)(object)sbyte.Parse(data);
        else if (typeof(T) == typeof(ushort)) return (T)(object)ushort.Parse(data);
        else if (typeof(T) == typeof(ulong)) return (T)(object)ulong.Parse(data);
        else if (typeof(T) == typeof(decimal)) return (T)(object)decimal.Parse(data);
        return default(T);
    }
}
