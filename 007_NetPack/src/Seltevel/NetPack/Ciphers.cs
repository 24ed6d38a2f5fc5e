using System;
using System.Security.Cryptography;

namespace Seltevel.NetPack
{
    /// <summary>
    /// The cipher before the session key is agreed, and for every length header: each byte is XORed with a
    /// key byte chosen by its index from the start of the span, so encrypting and decrypting are the same step.
    /// </summary>
    public static class IndexCipher
    {
        static readonly byte[] key = { 0x05, 0xE0, 0x13, 0xFD, 0x28, 0xE5, 0x1A, 0xCE, 0x52, 0xC0, 0x2B, 0x80, 0x0F, 0xAC, 0x48, 0xC6 };

        public static void Encryption(byte[] buffer, int offset, int count)
        {
            // The key index wraps every 16 bytes and each 16-byte run is also XORed with its run
            // number. For example, byte 17 uses key[1] ^ 1. Indexes count from offset, so
            // decrypting needs the same span start that encrypting used.
            for (int i = 0; i < count; i++) buffer[offset + i] ^= (byte)(key[i & 15] ^ (i >> 4));
        }

        public static void Decryption(byte[] buffer, int offset, int count) => Encryption(buffer, offset, count);
    }

    /// <summary>
    /// The session cipher: AES-192 over whole 16-byte blocks (no padding, so a payload keeps its size), keyed by
    /// the server's 12 bytes then the client's 12.
    /// </summary>
    public class AesCipher
    {
        readonly ICryptoTransform encryptor;
        readonly ICryptoTransform decryptor;

        public AesCipher(byte[] serverKey, byte[] clientKey)
        {
            var aes = Aes.Create();
            // Without padding, every count passed in must be a multiple of 16.
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.None;
            // 24 key bytes select AES-192. Both inputs need at least 12 bytes or BlockCopy throws.
            var key = new byte[24];
            Buffer.BlockCopy(serverKey, 0, key, 0, 12);
            Buffer.BlockCopy(clientKey, 0, key, 12, 12);
            aes.Key = key;
            encryptor = aes.CreateEncryptor();
            decryptor = aes.CreateDecryptor();
        }

        public static byte[] MakeRandomBytes(int count)
        {
            var bytes = new byte[count];
            // Uses the platform's cryptographic random generator.
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            return bytes;
        }

        /// <summary>Encrypts count bytes (a multiple of 16) from src at offset into dst from 0, growing dst if needed; returns count.</summary>
        public int Encrypt(byte[] src, int offset, int count, ref byte[] dst) => Transform(encryptor, src, offset, count, ref dst);
        public int Decrypt(byte[] src, int offset, int count, ref byte[] dst) => Transform(decryptor, src, offset, count, ref dst);

        static int Transform(ICryptoTransform transform, byte[] src, int offset, int count, ref byte[] dst)
        {
            // dst is reused when it is large enough. Output always starts at index 0, and bytes
            // past count keep their old contents.
            if (dst == null || dst.Length < count) dst = new byte[count];
            // Each direction shares one transform per instance, so calls on it are serialized.
            lock (transform) return transform.TransformBlock(src, offset, count, dst, 0);
        }
    }
}
