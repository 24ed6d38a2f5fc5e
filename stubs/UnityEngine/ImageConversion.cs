// Stand-in for UnityEngine.ImageConversion: encodes a Texture2D's pixels as a PNG file (RGBA, 8 bits a channel); reads a PNG's size.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly uint[] s_Crc = new uint[256];

        static ImageConversion()
        {
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                s_Crc[n] = c;
            }
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new byte[(w * 4 + 1) * h];
            for (int row = 0, i = 0; row < h; row++)
            {
                raw[i++] = 0; // no filter; PNG runs top to bottom, the texture bottom to top
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.GetPixel(x, h - 1 - row);
                    raw[i++] = c.r; raw[i++] = c.g; raw[i++] = c.b; raw[i++] = c.a;
                }
            }

            var zlib = new MemoryStream();
            zlib.WriteByte(0x78); zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true)) deflate.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (var v in raw) { a = (a + v) % 65521; b = (b + a) % 65521; }
            WriteUInt(zlib, (b << 16) | a);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteUInt(header, (uint)w); WriteUInt(header, (uint)h);
            // Whatever the texture's format, the PNG is written as 8-bit RGBA. Unity writes RGB24
            // textures without an alpha channel and single-channel red textures in grayscale.
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Takes the size from the PNG's header; the pixels are not decoded and stay blank. False for what is no PNG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // This stub recognises PNG data only and returns false for anything else, where
            // Unity's LoadImage also reads JPG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            tex.SetSize(BigEndian(data, 16), BigEndian(data, 20));
            return true;
        }

        static int BigEndian(byte[] b, int i) => (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            WriteUInt(s, (uint)data.Length);
            var typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            foreach (var v in typeBytes) crc = s_Crc[(crc ^ v) & 0xFF] ^ (crc >> 8);
            foreach (var v in data) crc = s_Crc[(crc ^ v) & 0xFF] ^ (crc >> 8);
            WriteUInt(s, crc ^ 0xFFFFFFFFu);
        }

        static void WriteUInt(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }
    }
}
