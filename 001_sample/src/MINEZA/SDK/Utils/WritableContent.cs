using System.IO;
using UnityEngine;

namespace MINEZA.Utils
{
    /// <summary>
    /// 업로드 파일 / A file to upload: its name, MIME type and bytes.
    /// </summary>
    public interface IWritableContent
    {
        string FileName { get; }
        string MimeType { get; }
        byte[] GetBytes();
    }

    public class BinaryWritableContent : IWritableContent
    {
        readonly byte[] m_Data;

        public BinaryWritableContent(string fileName, byte[] data)
        {
            FileName = fileName;
            m_Data = data;
        }

        public string FileName { get; }
        public string MimeType => MimeTypeOf(FileName);
        public byte[] GetBytes() => m_Data;

        internal static string MimeTypeOf(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".json": return "application/json";
                case ".txt": return "text/plain";
                default: return "application/octet-stream";
            }
        }
    }

    /// <summary>
    /// A file on disk, read when the request is sent.
    /// </summary>
    public class FileWritableContent : IWritableContent
    {
        readonly FileInfo m_File;

        public FileWritableContent(FileInfo file)
        {
            m_File = file;
        }

        public FileWritableContent(string path) : this(new FileInfo(path)) { }

        public string FileName => m_File.Name;
        public string MimeType => BinaryWritableContent.MimeTypeOf(m_File.Name);
        public byte[] GetBytes() => File.ReadAllBytes(m_File.FullName);
    }

    /// <summary>
    /// A texture, encoded as PNG when made (on the main thread, as Unity requires).
    /// </summary>
    public class ImageWritableContent : BinaryWritableContent
    {
        public ImageWritableContent(string fileName, Texture2D texture) : base(fileName, texture.EncodeToPNG()) { }
    }
}
