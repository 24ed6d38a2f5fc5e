/*
 * Keeps string key/value pairs in a dictionary and reads or writes them as .properties-style text
 * or as flat XML. Load reads ISO-8859-1 lines, joins lines that end in an unescaped backslash,
 * splits each line into key and value, and unescapes both with loadConvert. SaveToString writes
 * the optional comment lines, a timestamp line and then one escaped key=value line per entry
 * through writeConvert; Save encodes that text to a file. Loading merges into the existing entries
 * rather than replacing them, and the typed accessors store every value as a string.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class Properties : IEnumerable<KeyValuePair<string, string>>
{
    static Encoding PROPERTIES_ENCODING;

    static Properties()
    {
        // ISO-8859-1 maps each byte to exactly one char, so reading and writing never fail on any
        // byte value.
        PROPERTIES_ENCODING = Encoding.GetEncoding("iso-8859-1");

    }
    /// <summary>
    /// ini file data
    /// </summary>
    Dictionary<string, string> _datas;
    /// <summary>
    /// 로딩된 데이터 버퍼 사이즈
    /// </summary>
    private int loadedBufferSize = 1024;
    /// <summary>
    /// Properties 생성자
    /// </summary>
    public Properties()
    {
        _datas = new Dictionary<string, string>();
    }
    /// <summary>
    /// Properties 생성자
    /// </summary>
    /// <param name="path">.Properties파일 경로 </param>
    public Properties(string path)
        : this()
    {
        Load(path);
    }

    /// <summary>
    /// 파일로부터 데이터를 읽어온다.
    /// </summary>
    /// <param name="path">불러올 파일위치</param>
    public void Load(string path)
    {
        // A missing file is only logged, and the current entries stay as they were.
        if (!File.Exists(path))
        {
            SLog.ErrorFormatNT("[Properties Load] File Not Found '{0}'", path);
            return;
        }
        using (FileStream stream = FileHelper.OpenRead(path))
        {
            Load(stream);
        }
    }
    /// <summary>
    /// 스트림으로부터 데이터를 읽어온다.
    /// </summary>
    /// <param name="stream">FileStream 등의 스트림 에</param>
    public void Load(Stream stream)
    {
        char[] convtBuf = new char[1024];
        int len;
        int keyLen, valueStart;
        char c;
        bool hasSep, precedingBackslash;

        // Disposing the reader also closes the given stream, so the stream can't be reused after
        // Load.
        using (StreamReader reader = new StreamReader(stream, PROPERTIES_ENCODING))
        {
            // Restarts the size count that SaveToString later uses as its initial StringBuilder
            // capacity.
            loadedBufferSize = 0;

            while (!reader.EndOfStream)
            {
                string line = reader.ReadLine().TrimStart(' ', '\t', '\f');
                // An odd number of trailing backslashes means the last one escapes the line break,
                // so the next line is appended with its leading whitespace removed. For example,
                // "a=b\" continues onto the next line but "a=b\\" does not. Comment lines starting
                // with '#' are never joined.
                while ((line.Length - line.TrimEnd('\\').Length) % 2 == 1 && line[0] != '#')
                    line = line.Remove(line.Length - 1) + (reader.EndOfStream ? "" : reader.ReadLine().TrimStart(' ', '\t', '\f'));
                len = line.Length;
                // Adds 2 per line to allow for the CRLF that SaveToString writes.
                loadedBufferSize += len + 2;

                c = '\0';
                keyLen = 0;
                valueStart = len;
                hasSep = false;
                precedingBackslash = false;

                // The key ends at the first unescaped '=', ':', space, tab or form feed; an
                // escaped one stays part of the key.
                while (keyLen < len)
                {
                    c = line[keyLen];
                    if ((c == '=' || c == ':') && !precedingBackslash)
                    {
                        valueStart = keyLen + 1;
                        hasSep = true;
                        break;
                    }
                    else if ((c == ' ' || c == '\t' ||  c == '\f') && !precedingBackslash)
                    {
                        valueStart = keyLen + 1;
                        break;
                    }
                    // Backslashes toggle, so in "a\\=b" the pair cancels out and the '=' is still
                    // a separator.
                    if (c == '\\') precedingBackslash = !precedingBackslash;
                    else precedingBackslash = false;
                    keyLen++;
                }                        

                // Skips whitespace and at most one '=' or ':' if none was found yet. For example,
                // in "key : value" the key ends at the space, then the ':' is taken as the
                // separator and the value starts at 'v'.
                while (valueStart < len)
                {
                    c = line[valueStart];
                    if (c != ' ' && c != '\t' && c != '\f')
                    {
                        if (!hasSep && (c == '=' || c == ':')) hasSep = true;
                        else break;
                    }
                    valueStart++;
                }         

                string key = loadConvert(line, 0, keyLen, convtBuf);
                string value = loadConvert(line, valueStart, len - valueStart, convtBuf);
                // Empty keys and '#' comment lines are dropped, and a key that appears again
                // overwrites the earlier value.
                if (key.Length > 0 && key[0] != '#') SetString(key, value);
            }
        }
    }
    /// <summary>
    /// 이스케이프된 문자열을 원래 문자열로 변환한다.
    /// </summary>
    private string loadConvert(string inarr, int off, int len, char[] convtBuf)
    {
        char aChar;
        char[] outBuf;

        // Grows the scratch buffer to twice the needed length, clamping to Int32.MaxValue if the
        // doubling overflows to a negative number.
        if (convtBuf.Length < len)
        {
            int newLen = len * 2;
            if (newLen < 0)
            {
                newLen = Int32.MaxValue;
            }
            convtBuf = new char[newLen];
        }

        outBuf = convtBuf;
        int outLen = 0;
        int end = off + len;

        while (off < end)
        {
            aChar = inarr[off++];
            if (aChar == '\\')
            {
                aChar = inarr[off++];
                if (aChar == 'u')
                {
                    // Read the xxxx
                    int value = 0;
                    for (int i = 0; i < 4; i++)
                    {
                        aChar = inarr[off++];
                        switch (aChar)
                        {
                            case '0':
                            case '1': 
                            case '2': 
                            case '3': 
                            case '4':
                            case '5': 
                            case '6': 
                            case '7':
                            case '8': 
                            case '9':
                                value = (value << 4) + aChar - '0';
                                break;
                            case 'a': 
                            case 'b': 
                            case 'c':
                            case 'd': 
                            case 'e':
                            case 'f':
                                value = (value << 4) + 10 + aChar - 'a';
                                break;
                            case 'A': 
                            case 'B': 
                            case 'C':
                            case 'D': 
                            case 'E':
                            case 'F':
                                value = (value << 4) + 10 + aChar - 'A';
                                break;
                            default:
                                throw new Exception("Malformed \\uxxxx encoding.");
                        }
                    }
                    outBuf[outLen++] = (char)value;
                }
                else
                {
                    // \t, \r, \n and \f become control characters, and any other escaped character
                    // is kept as written, so "\=" gives "=".
                    if (aChar == 't') aChar = '\t';
                    else if (aChar == 'r') aChar = '\r';
                    else if (aChar == 'n') aChar = '\n';
                    else if (aChar == 'f') aChar = '\f';
                    outBuf[outLen++] = aChar;
                }
            }
            else
                outBuf[outLen++] = aChar;
        }
        return new String(outBuf, 0, outLen);
    }

    #region Save
    /// <summary>
    /// 파일로 저장한다.
    /// </summary>
    public void Save(string path, string comment = "")
    {
        // OpenWrite creates or truncates the file and, called with false, does not create missing
        // folders.
        using (FileStream fs = FileHelper.OpenWrite(path, false))
        {
            byte[] buffer = PROPERTIES_ENCODING.GetBytes(SaveToString(comment));
            fs.Write(buffer, 0, buffer.Length);
			fs.Flush();
		}      
    }
    /// <summary>
    /// 문자열로 변환한다.
    /// </summary>
    public string SaveToString(string comment = "")
    {
        StringBuilder outBuffer = new StringBuilder(loadedBufferSize);

        // Each non-empty comment line is written with a '#' prefix; empty lines are left out.
        if (!comment.IsEmpty())
        {
            string line;
            using (StringReader sr = new StringReader(comment))
            {
                while ((line = sr.ReadLine()) != null)
                {
                    if (line.IsEmpty()) continue;
                    outBuffer.Append("#");
                    writeConvert(outBuffer, line, false, true);
                    outBuffer.Append("\r\n");
                }
            }
        }

        // Always writes a '#' line with the current local time, which Load later skips as a
        // comment.
        outBuffer.Append('#' + DateTime.Now.ToString());
        outBuffer.Append("\r\n");

        var enumerator = GetEnumerator();
        while(enumerator.MoveNext())
        {
            writeConvert(outBuffer, enumerator.Current.Key, true, true);
            outBuffer.Append('=');
            writeConvert(outBuffer, enumerator.Current.Value, true, true);
            outBuffer.Append("\r\n");
        }
        return outBuffer.ToString();
    }
    /// <summary>
    /// 문자열을 이스케이프하여 버퍼에 추가한다.
    /// </summary>
    /// <param name="outBuffer"></param>
    /// <param name="theString"></param>
    /// <param name="escapeSpace"></param>
    /// <param name="escapeUnicode"></param>
    private string writeConvert(StringBuilder outBuffer, string theString, bool escapeSpace, bool escapeUnicode)
    {
        int len = theString.Length;
        int bufLen = len * 2;
        if (bufLen < 0)
        {
            bufLen = Int32.MaxValue;
        }

        for (int x = 0; x < len; x++)
        {
            char aChar = theString[x];
            // Characters 62..126 are printable and not special, so they are copied as they are,
            // except that a backslash is doubled. '=' (61) and lower go through the switch below.
            if ((aChar > 61) && (aChar < 127))
            {
                if (aChar == '\\')
                {
                    outBuffer.Append('\\');
                    outBuffer.Append('\\');
                    continue;
                }
                outBuffer.Append(aChar);
                continue;
            }
            switch (aChar)
            {
                case ' ':
                    // A leading space is always escaped so Load doesn't trim it; other spaces are
                    // escaped only when escapeSpace is set, which is the case for keys and values.
                    if (x == 0 | escapeSpace) outBuffer.Append('\\');
                    outBuffer.Append(' ');
                    break;
                case '\t':
                    outBuffer.Append('\\');
                    outBuffer.Append('t');
                    break;
                case '\n':
                    outBuffer.Append('\\');
                    outBuffer.Append('n');
                    break;
                case '\r':
                    outBuffer.Append('\\');
                    outBuffer.Append('r');
                    break;
                case '\f':
                    outBuffer.Append('\\');
                    outBuffer.Append('f');
                    break;
                case '=':
                case ':':
                case '#':
                case '!':
                    // Escapes separators and comment markers so Load doesn't split the key at them
                    // or read the line as a comment.
                    outBuffer.Append('\\');
                    outBuffer.Append(aChar);
                    break;
                default:
                    if (((aChar < ' ') || (aChar > '~')) & escapeUnicode)
                    {
                        outBuffer.Append('\\');
                        outBuffer.Append('u');
                        outBuffer.Append(toHex((aChar >> 12) & 0xF));
                        outBuffer.Append(toHex((aChar >> 8) & 0xF));
                        outBuffer.Append(toHex((aChar >> 4) & 0xF));
                        outBuffer.Append(toHex(aChar & 0xF));
                    }
                    else
                    {
                        outBuffer.Append(aChar);
                    }
                    break;
            }
        }

        return outBuffer.ToString();
    }

    private static char toHex(int nibble)
    {
        return hexDigit[(nibble & 0xF)];
    }

    private static readonly char[] hexDigit = {
		'0', '1', '2', '3', '4', '5', '6', '7',
		'8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
     #endregion

    /// <summary>
    /// xml파일로부터 데이터를 읽어온다.
    /// </summary>
    /// <param name="path">.xml경로</param>
    public void LoadToXML(string path)
    {
        XmlDocument doc = new XmlDocument();
        // With no resolver, external references in the XML are not fetched.
        doc.XmlResolver = null;
        doc.Load(path);

        XmlElement root = doc.DocumentElement;

        XmlNodeList xmlnode = root.ChildNodes;
        for (int i = 0; i < xmlnode.Count; i++)
        {
            XmlNode node = xmlnode[i];
            // Each child node of the root becomes one entry, with the node name as key and its
            // inner text as value; existing entries are kept or overwritten.
            SetString(node.Name, node.InnerText);
        }
    }

    /// <summary>
    /// 데이터를 xml파일로 저장한다.
    /// </summary>
    /// <param name="path">.xml</param>
    public void SaveToXML(string path)
    {
        XmlDocument doc = new XmlDocument();
        // Writes one child element per entry under a "Properties" root, with the key as the
        // element name.
        XmlElement root = doc.CreateElement("Properties");
        foreach (KeyValuePair<string, string> item in this)
        {
            XmlElement child = doc.CreateElement(item.Key);
            child.InnerText = item.Value;
            root.AppendChild(child);
        }
        doc.AppendChild(root);
        doc.Save(path);
    }

    #region accessor
    /// <summary>
    /// 해당 키의 값을 저장/설정해준다.
    /// </summary>
    /// <param name="key">키</param>
    /// <returns>해당 키일때의 값</returns>
    public string this[string key]
    {
        get { return GetString(key); }
        set { SetString(key, value); }
    }
    /// <summary>
    /// 해당 키가 들어가 있는지 체크해준다.
    /// </summary>
    /// <param name="key">체크할 키</param>
    /// <returns>포함되어 있을시 true</returns>
    public bool Contains(string key)
    {
        return _datas.ContainsKey(key);
    }

    public string GetString(string key)
    {
        // Dictionary indexing throws KeyNotFoundException when the key is absent.
        return _datas[key];
    }
    /// <summary>
    /// 해당 key의 값을 string 으로 반환 합니다
    /// </summary>
    public string GetString(string key, string def = "")
    {
        // Returns def only when the key is absent; a stored empty string is returned as it is.
        if (_datas.TryGetValue(key, out string value)) return _datas[key];
        return def;
    }
    public void SetString(string key, string value)
    {
        _datas[key] = value;
    }
    public int GetInt(string key, int def = 0)
    {
        return _datas.GetInt(key, def);
    }
    public void SetInt(string key, int value)
    {
        SetString(key, value.ToString());
    }
    public long GetLong(string key, long def = 0)
    {
        return _datas.GetLong(key, def);
    }
    public void SetLong(string key, long value)
    {
        SetString(key, value.ToString());
    }
    public float GetFloat(string key, float def = 0f)
    {
        return _datas.GetFloat(key, def);
    }
    public void SetFloat(string key, float value)
    {
        SetString(key, value.ToString());
    }
    public bool GetBool(string key, bool def = false)
    {
        // Only a stored value that reads as integer 1 is true; a missing key falls back to def
        // through 1 or 0.
        return _datas.GetInt(key, def ? 1 : 0) == 1;
    }
    public void SetBool(string key, bool value)
    {
        SetString(key, value ? "1" : "0");
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
    {
        // Entries come back in the dictionary's enumeration order, which is also the order Save
        // and SaveToXML write them in.
        return _datas.GetEnumerator();
    }
    IEnumerator IEnumerable.GetEnumerator()
    {
        return _datas.GetEnumerator();
    } 
    #endregion

    public void Clear()
    {
        _datas.Clear();
    }
}
