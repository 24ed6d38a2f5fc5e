/*
 * Wraps System.IO file access with helpers for appending, opening, reading and writing whole files
 * and for copying directory trees. The read helpers load the full file with ReadAllBytes or
 * ReadAllBytesAsync and then decode it, skipping a leading byte order mark found through TryGetBom
 * and CompareBom. The line readers split the raw bytes themselves on CR, LF and CRLF, and
 * CopyToDir walks directories recursively under the switches in CopyToDirOptions.
 */
using System.IO;
using System.Threading.Tasks;
using System.Text;
using System;

public static class FileHelper
{
	private const string TAG = "FileHelper";
	/// <summary>
	/// 위치에 맞는 파일에 텍스트를 이어씁니다.
	/// </summary>
	/// <param name="path">필요한 파일위치</param>
	/// <param name="text">넣고자하는 텍스트</param>
	public static void Append(string path, string text)
	{
		using (var stream = File.AppendText(path))
			stream.Write(text);
	}
	/// <summary>
	/// 위치에 맞는 파일에 텍스트를 이어씁니다.
	/// </summary>
	/// <param name="path">필요한 파일위치</param>
	/// <param name="text">넣고자하는 텍스트</param>
	public static void AppendLine(string path, string text)
	{
		using (var stream = File.AppendText(path))
			stream.WriteLine(text);
	}
	public static FileStream OpenRead(string path)
	{
		// Sharing ReadWrite lets other handles keep reading and writing the file while it is open.
		return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
	}
	/// <summary>
	/// 파일을 생성합니다.
	/// </summary>
	/// <param name="path">파일경로</param>
	/// <param name="folderCheck">파일 폴더가 존재하지 않을 시 생성</param>
	public static FileStream OpenWrite(string path, bool folderCheck = false)
	{
		if (folderCheck)
		{
			string dirPath = Path.GetDirectoryName(path);
			// Creates the parent directory first when folderCheck is set and that directory is
			// missing.
			if (dirPath.IsExists() && !Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);
		}
		// FileMode.Create truncates an existing file or creates a new one.
		return File.Open(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
	}

    /// <summary>
    /// Load all file bytes
    /// </summary>
    public static byte[] ReadAllBytes(string path)
    {
        byte[] data;
        using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            // Sizes the array to the file length and fills it with one Read call.
            data = new byte[fs.Length];
            fs.Read(data, 0, data.Length);
        }
        return data;
    }

    /// <summary>
    /// Load all file bytes
    /// </summary>
    public static async Task<byte[]> ReadAllBytesAsync(string path)
    {
        byte[] data;
        using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            data = new byte[fs.Length];
            await fs.ReadAsync(data, 0, data.Length);
        }
        return data;
    }

    /// <summary>
    /// Load all text
    /// </summary>
    public static string ReadAllText(string path, Encoding enc = null)
    {
        byte[] data = ReadAllBytes(path);

        byte[] bom = null;
        bool useBom = false;

        // With an explicit encoding, only that encoding's preamble is checked for.
        if (enc != null)
        {
            if (TryGetBom(enc, out bom, ref data))
            {
                useBom = true;
            }
        }
        else
        {
            // utf8
            if (TryGetBom(UTF8Encoding.UTF8, out bom, ref data))
            {
                useBom = true;
                enc = UTF8Encoding.UTF8;
            }
            else if (TryGetBom(Encoding.ASCII, out bom, ref data))
            {
                useBom = true;
                enc = Encoding.ASCII;
            }
            else
            {
                //other
                var encodes = Encoding.GetEncodings();
                foreach (var e in encodes)
                {
                    if (TryGetBom(e.GetEncoding(), out bom, ref data))
                    {
                        useBom = true;
                        enc = e.GetEncoding();
                        break;
                    }
                }
            }
        }

        // If no preamble matched, the whole byte array is decoded with Encoding.Default.
        if (enc == null) enc = Encoding.Default;

        if (useBom) return enc.GetString(data, bom.Length, data.Length - bom.Length);
        else return enc.GetString(data);
    }

    /// <summary>
    /// Load all text
    /// </summary>
    public static async Task<string> ReadAllTextAsync(string path, Encoding enc = null)
    {
        if (enc == null) enc = Encoding.Default;
        byte[] data = await ReadAllBytesAsync(path);
        // Only the given encoding's preamble (Encoding.Default if null) is compared; a shorter
        // file or any mismatching byte means the text is decoded from byte 0.
        byte[] bom = enc.GetPreamble();
        bool useBOM = true;

        for (int i = 0; i < bom.Length; i++)
            if (i >= data.Length || bom[i] != data[i])
            { 
                useBOM = false;
                break;
            }

        if (useBOM) return enc.GetString(data, bom.Length, data.Length - bom.Length);
        return enc.GetString(data);
    }

    /// <summary>
    /// Load all text
    /// </summary>
    public static string ReadAllText(byte[] data, Encoding enc = null)
    {
        if (enc == null) enc = Encoding.Default;
        byte[] bom = enc.GetPreamble();
        bool useBOM = true;

        for (int i = 0; i < bom.Length; i++)
            if (i >= data.Length || bom[i] != data[i])
            {
                useBOM = false;
                break;
            }

        if (useBOM) return enc.GetString(data, bom.Length, data.Length - bom.Length);
        return enc.GetString(data);
    }

    /// <summary>
    /// Load all lines
    /// </summary>
    public static string[] ReadAllLines(string path, Encoding enc = null)
    {
        if (enc == null) enc = Encoding.Default;
        byte[] bytes = ReadAllBytes(path);
        // The first pass counts an upper bound on lines: 1 plus each CR or LF that is not the last
        // byte. The array is trimmed to the real count at the end.
        int count = 1;

        for (int i = 0; i < bytes.Length; i++)
        {
            if (bytes[i] == '\n' || bytes[i] == '\r')
            {
                if (i + 1 < bytes.Length) count++;
            }
        }

        string[] data = new string[count];
        int inputIndex = 0;
        // Line data starts after the preamble when the file begins with the encoding's BOM.
        int offset = TryGetBom(enc, out byte[] bom, ref bytes) ? bom.Length : 0;

        for (int i = 0; i < bytes.Length; i++)
        {
            switch (bytes[i])
            {
                case (byte)'\n':
                case (byte)'\r':
                    // CR always ends a line, and LF ends one unless it directly follows CR, so
                    // CRLF counts as one break. Example "a\r\nb": CR at 1 yields "a" and offset 2,
                    // LF at 2 only moves offset to 3, and the tail yields "b".
                    if (bytes[i] == '\r' || i == 0 || bytes[i - 1] != '\r')
                    {
                        data[inputIndex++] = enc.GetString(bytes, offset, i - offset);
                        offset = i;
                    }
                    offset++;
                    break;
            }
        }

        // Text after the last break becomes the final line; a trailing break adds no empty line.
        if (bytes.Length != offset)
        {
            data[inputIndex++] = enc.GetString(bytes, offset, bytes.Length - offset);
        }
        Array.Resize(ref data, inputIndex);

        return data;
    }

    /// <summary>
    /// Load all lines
    /// </summary>
    public static async Task<string[]> ReadAllLinesAsync(string path, Encoding enc = null)
    {
        // Same splitting as ReadAllLines, on bytes read asynchronously.
        if (enc == null) enc = Encoding.Default;
        byte[] bytes = await ReadAllBytesAsync(path);
        int count = 1;

        for (int i = 0; i < bytes.Length; i++)
        {
            if (bytes[i] == '\n' || bytes[i] == '\r')
            {
                if (i + 1 < bytes.Length) count++;
            }
        }

        string[] data = new string[count];
        int inputIndex = 0;
        int offset = TryGetBom(enc, out byte[] bom, ref bytes) ? bom.Length : 0;

        for (int i = 0; i < bytes.Length; i++)
        {
            switch (bytes[i]) 
            {
                case (byte)'\n':
                case (byte)'\r':
                    if (bytes[i] == '\r' || i == 0 || bytes[i - 1] != '\r')
                    {
                        data[inputIndex++] = enc.GetString(bytes, offset, i - offset);
                        offset = i;
                    }
                    offset++;
                    break;
            }
        }

        if (bytes.Length != offset)
        {
            data[inputIndex++] = enc.GetString(bytes, offset, bytes.Length - offset);
        }
        Array.Resize(ref data, inputIndex);

        return data;
    }

    /// <summary>
    /// WriteAllText
    /// </summary>
    /// <param name="path"></param>
    /// <param name="text"></param>
    /// <param name="folderCheck"></param>
    /// <param name="enc"></param>
    public static void WriteAllText(string path, string text, Encoding enc = null, bool folderCheck = false, bool writeBom = true)
    {
        if (enc == null) enc = Encoding.Default;
        using (var fs = OpenWrite(path, folderCheck))
        {
            if (writeBom)
            {
                // The preamble goes first, but only when writeBom is set and the encoding has one.
                byte[] bom = enc.GetPreamble();
                if (bom != null && bom.Length > 0) fs.Write(bom, 0, bom.Length);
            }

            byte[] data = enc.GetBytes(text);
            fs.Write(data, 0, data.Length);
        }
    }

    
    public static void WriteAllBytes(string path, byte[] bytes, bool folderCheck = false)
    {
        using (var fs = OpenWrite(path, folderCheck))
        {
            fs.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// Get directory name
    /// </summary>
    public static string GetDirectoryName(string path)
    {
        // Backslashes are turned into '/' and everything before the last '/' is returned, e.g.
        // "a\b\c.txt" gives "a/b"; a path with no separator comes back whole.
        if (path.IndexOf('\\') != -1) path = path.Replace('\\', '/');
        int lastIndex = path.LastIndexOf('/');
        if (lastIndex == -1) return path; 
        return path.Substring(0, lastIndex);
    }

    /// <summary>
    /// copy dir
    /// </summary>
    /// <param name="src"></param>
    /// <param name="dest"></param>
    /// <param name="options"></param>
    public static void CopyToDir(string src, string dest, CopyToDirOptions options = default)
    {
        try
        {
            string[] dirs;
            // A missing destination is created; otherwise, with ClearDestinationFolders, its
            // subfolders and files are deleted first.
            if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);
            else if (options.ClearDestinationFolders)
            {
                dirs = Directory.GetDirectories(dest);
                for (int i = 0; i < dirs.Length; i++)
                {
                    try { Directory.Delete(dirs[i], true); }
                    catch (Exception e) { if (options.IgnoreThrow) SLog.PrintStackTrace(e, TAG); else throw e; }
                }

                var files = Directory.GetFiles(dest);
                for (int i = 0; i < files.Length; i++)
                {
                    try { File.Delete(files[i]); }
                    catch (Exception e) { if (options.IgnoreThrow) SLog.PrintStackTrace(e, TAG); else throw e; }
                }
            }

            dirs = Directory.GetDirectories(src);
            for (int i = 0; i < dirs.Length; i++)
            {
                // Recurses into each subfolder first, copying it to a folder with the same name
                // under dest.
                CopyToDir(dirs[i], Path.Combine(dest, Path.GetFileName(dirs[i])), options);
            }

            dirs = Directory.GetFiles(src);
            for (int i = 0; i < dirs.Length; i++)
            {
                string src_path = dirs[i];
                if (src_path.StartsWith(src)) src_path = src_path.Substring(src.Length + 1);

                try
                {
                    string dest_path = Path.Combine(dest, Path.GetFileName(src_path));
                    if (File.Exists(dest_path)) 
                    {
                        // With NotOverride, an existing destination file is skipped; otherwise it
                        // is deleted first, and a failed delete is ignored here so File.Copy
                        // reports the problem.
                        if (options.NotOverride) continue;
                        else
                        {
                            try { File.Delete(dest_path); }
                            catch { }
                        }
                    }
                    File.Copy(dirs[i], dest_path);
                }
                catch (Exception e)
                {
                    if (options.IgnoreThrow) SLog.PrintStackTrace(e, TAG); else throw e;
                }
            }
        }
        catch (Exception e)
        {
            // Errors are logged with IgnoreThrow and copying goes on with the next item; without
            // it they are rethrown to the caller.
            if (options.IgnoreThrow) SLog.PrintStackTrace(e, TAG); else throw e;
        }
    }

    /// <summary>
    /// Succeeds only for a non-null encoding with a non-empty preamble that matches the start of
    /// data; on failure bom is set to null. data is not modified.
    /// </summary>
    private static bool TryGetBom(Encoding e, out byte[] bom, ref byte[] data)
    {
        if (e != null)
        {
            bom = e.GetPreamble();
            if (bom != null && bom.Length > 0)
            {
                if (CompareBom(bom, ref data))
                {
                    return true;
                }
            }
        }
        bom = null;
        return false;
    }

    private static bool CompareBom(byte[] preamble, ref byte[] data)
    {
        // A file shorter than the preamble can't start with it.
        if (data.Length < preamble.Length) return false;
        for (int i = 0; i < preamble.Length; i++)
            if (preamble[i] != data[i])
            {
                return false;
            }
        return true;
    }

    /// <summary>
    /// The default value has all three switches false: destination contents are kept, errors are
    /// thrown and existing files are overwritten.
    /// </summary>
    public struct CopyToDirOptions
    {
        /// <summary>
        /// true this dir is clear <para/>
        /// false file preserved
        /// </summary>
        public bool ClearDestinationFolders;
        /// <summary>
        /// true ignore error <para/>
        /// false throw error
        /// </summary>
        public bool IgnoreThrow;

        /// <summary>
        /// true keep existing files <para/>
        /// false overwrite
        /// </summary>
        public bool NotOverride;
    }
}
