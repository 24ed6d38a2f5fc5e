/*
 * Extension methods on BinaryWriter, BinaryReader and Stream that turn Unity value types,
 * primitives, enums, byte arrays and int lists into bytes and read them back. The writer and
 * reader methods come in matching pairs, and the stream carries no type tags or widths, so values
 * must be read in the same order and with the same encoding they were written with. Several
 * encodings give up precision to save space: packed unsigned integers led by a prefix byte,
 * quantized normals, quantized Euler angles and fixed-point floats. The Serialize overloads give
 * the writer and reader the same method name, one taking a value and one an out parameter. The
 * Stream helpers move bytes in bounded chunks through a buffer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlvoVel;

public static class BinaryStreamExtension
{
    /// <summary>
    /// Scratch size for the three-argument CopyTo, which allocates a new buffer of this size on
    /// every call.
    /// </summary>
    private const int BUFFER_SIZE = 1024 * 40; // 40KB

    #region Write
    //***********Writer********************
    public static int GetSizePackedUInt32(this System.IO.BinaryWriter self, uint value)
    {
        // Returns how many bytes WritePackedUInt32 emits for the value, so these thresholds must
        // match that writer's branches. 0..240 take one byte; 241..2287 take a prefix 241..248
        // plus one byte (8 prefixes times 256 values = 2048 values starting at 240); 2288..67823
        // take prefix 249 plus two bytes (2288 + 65536 - 1); up to 2^24-1 take prefix 250 plus
        // three bytes; anything larger takes five. The writer argument is unused; only the value
        // matters.
        if (value <= 240)
        {
            return 1;
        }
        else if (value <= 2287)
        {
            return 2;
        }
        else if (value <= 67823)
        {
            return 3;
        }
        else if (value <= 16777215)
        {
            return 4;
        }
        return 5;
    }
    public static int GetSizePackedUInt64(this System.IO.BinaryWriter self, ulong value)
    {
        // Same thresholds as GetSizePackedUInt32, extended for WritePackedUInt64: up to 2^32-1
        // takes 5 bytes, 2^40-1 takes 6, 2^48-1 takes 7, 2^56-1 takes 8, and larger values take 9.
        if (value <= 240)
        {
            return 1;
        }
        else if (value <= 2287)
        {
            return 2;
        }
        else if (value <= 67823)
        {
            return 3;
        }
        else if (value <= 16777215)
        {
            return 4;
        }
        else if (value <= 4294967295)
        {
            return 5;
        }
        else if (value <= 1099511627775)
        {
            return 6;
        }
        else if (value <= 281474976710655)
        {
            return 7;
        }
        else if (value <= 72057594037927935)
        {
            return 8;
        }
        return 9;
    }
    public static void CopyTo(this System.IO.Stream src, System.IO.Stream dst, int length)
    {
        // Allocates a BUFFER_SIZE scratch array on every call. Pass your own array to the
        // four-argument overload to reuse one across copies.
        CopyTo(src, dst, length, new byte[BUFFER_SIZE]);
    }

    public static void CopyTo(this System.IO.Stream src, System.IO.Stream dst, int length, byte[] buffer)
    {
        int read = 0;
        int totalRead = 0;
        // Each Read asks for at most the remaining count and at most the buffer size, so no more
        // than length bytes are taken from src. For example, length 100000 with a 40960-byte
        // buffer asks for 40960, 40960 and then 18080, assuming each read fills its request.
        while (totalRead < length)
        {
            read = src.Read(buffer, 0, Math.Min(length - totalRead, buffer.Length));
            // Stream.Read returns 0 at end of stream. Throwing here stops the loop from spinning
            // forever when src holds fewer than length bytes.
            if (read <= 0)
            {
                throw new System.IO.IOException("Can't read. less than equals 0");
            }
            // Writes exactly the bytes just read. read never exceeds buffer.Length, so
            // WriteCompact issues a single Write.
            dst.WriteCompact(buffer, 0, read, buffer.Length);
            totalRead += read;
        }
    }

    public static void WriteCompact(this System.IO.Stream stream, byte[] buffer, int offset, int length, int bufferSize)
    {
        // Writes length bytes from offset in pieces of at most bufferSize. For example, length 10
        // with bufferSize 4 writes 4, then 4, then 2. bufferSize must be positive, or totalWrite
        // never advances.
        int write = 0;
        int totalWrite = 0;
        while (totalWrite < length)
        {
            write = Math.Min(length - totalWrite, bufferSize);
            stream.Write(buffer, offset + totalWrite, write);
            totalWrite += write;
        }
    }

    // 24bit
    public static void WriteRGB(this System.IO.BinaryWriter self, Color32 value)
    {
        // Writes three bytes and drops alpha. ReadColorRGB restores alpha as 255.
        self.Write(value.r);
        self.Write(value.g);
        self.Write(value.b);
    }

    // 32bit
    public static void WriteRGBA(this System.IO.BinaryWriter self, Color32 value)
    {
        self.Write(value.r);
        self.Write(value.g);
        self.Write(value.b);
        self.Write(value.a);
    }

    // 96bit
    public static void WriteV3(this System.IO.BinaryWriter self, Vector3 value)
    {
        self.Write(value.x);
        self.Write(value.y);
        self.Write(value.z);
    }

    // 96bit
    public static void WriteV3Int(this System.IO.BinaryWriter self, Vector3Int value)
    {
        self.Write(value.x);
        self.Write(value.y);
        self.Write(value.z);
    }

    // 24bit
    public static void WriteNormal(this System.IO.BinaryWriter self, Vector3 value)
    {
        // Each component is clamped to [-1,1], scaled by 127 and truncated toward zero. For
        // example, 0.5 becomes 63, which ReadNormal turns back into 63/127 ≈ 0.496.
        self.Write((sbyte)(Mathf.Clamp(value.x, -1.0f, 1.0f) * sbyte.MaxValue));
        self.Write((sbyte)(Mathf.Clamp(value.y, -1.0f, 1.0f) * sbyte.MaxValue));
        self.Write((sbyte)(Mathf.Clamp(value.z, -1.0f, 1.0f) * sbyte.MaxValue));
    }

    // 32bit value x:10/-(min(0) & 1) y:9/-(min(0) & 2) z:10/-(min(0) & 4)
    public static void WriteNormal32(this System.IO.BinaryWriter self, Vector3 value)
    {
        // min 0:+ 1:-
        int packedValue = 0;
        // Bit layout: bits 0-2 are sign flags for x, y and z; bits 3-12 hold |x| as 0..1023; bits
        // 13-21 hold |y| as 0..511; bits 22-31 hold |z| as 0..1023. Because Abs runs first, the
        // clamp limits each magnitude to [0,1]. For example, x = -0.5 sets bit 0 and stores
        // (int)511.5 = 511. A large z sets bit 31 and makes the int negative, which ReadNormal32
        // handles by masking after the shift.
        packedValue |= value.x < 0.0f ? 1 : 0;
        packedValue |= (value.y < 0.0f ? 1 : 0) << 1;
        packedValue |= (value.z < 0.0f ? 1 : 0) << 2;
        // 1111111111
        packedValue |= (int)(Mathf.Clamp(Mathf.Abs(value.x), -1.0f, 1.0f) * 1023f) << 3;
        // 111111111
        packedValue |= (int)(Mathf.Clamp(Mathf.Abs(value.y), -1.0f, 1.0f) * 511f) << 13;
        // 1111111111
        packedValue |= (int)(Mathf.Clamp(Mathf.Abs(value.z), -1.0f, 1.0f) * 1023f) << 22;
        self.Write(packedValue);
    }

    // 48bit
    public static void WriteNormal48(this System.IO.BinaryWriter self, Vector3 value)
    {
        // Same scheme as WriteNormal with 16-bit steps: clamp to [-1,1] and scale by 32767.
        self.Write((short)(Mathf.Clamp(value.x, -1.0f, 1.0f) * short.MaxValue));
        self.Write((short)(Mathf.Clamp(value.y, -1.0f, 1.0f) * short.MaxValue));
        self.Write((short)(Mathf.Clamp(value.z, -1.0f, 1.0f) * short.MaxValue));
    }

    // 64bit
    public static void WriteV2(this System.IO.BinaryWriter self, Vector2 value)
    {
        self.Write(value.x);
        self.Write(value.y);
    }

    // 128bit
    public static void WriteQ(this System.IO.BinaryWriter self, Quaternion value)
    {
        self.Write(value.x);
        self.Write(value.y);
        self.Write(value.z);
        self.Write(value.w);
    }

    // 24bit -360~359
    public static void WriteEuler24(this System.IO.BinaryWriter self, Vector3 value)
    {
        // The +3600 offset makes angles at or above -3600 non-negative before the float modulo.
        // Each angle in [0,360) then maps to a byte, in steps of about 1.41 degrees. For example,
        // -90 gives 3510 % 360 = 270, and 270 * 255/360 = 191.25 truncates to 191, which
        // ReadEuler24 returns as about 269.65.
        self.WriteC((byte)((value.x + 3600f) % 360f * (255f / 360f)));
        self.WriteC((byte)((value.y + 3600f) % 360f * (255f / 360f)));
        self.WriteC((byte)((value.z + 3600f) % 360f * (255f / 360f)));
    }

    // 32bit x:11 y:10 z:11
    public static void WriteEuler32(this System.IO.BinaryWriter self, Vector3 value)
    {
        int packedValue = 0;
        // Same wrap as WriteEuler24. x takes bits 0-10 (2048 steps per turn), y takes bits 11-20
        // (1024 steps) and z takes bits 21-31 (2048 steps). For example, y = 90 gives 90 *
        // 1024/360 = 256, which is stored as 256 << 11.
        packedValue |= (int)((value.x + 3600f) % 360f * (2048f / 360f)); // x : 2^11 / 360
        packedValue |= (int)((value.y + 3600f) % 360f * (1024f / 360f)) << 11; // y : 2^10 / 360
        packedValue |= (int)((value.z + 3600f) % 360f * (2048f / 360f)) << 21; // z : 2^11 / 360
        self.Write(packedValue);
    }

    // 96bit
    public static void WriteEuler(this System.IO.BinaryWriter self, Vector3 value)
    {
        // Writes full floats with no wrapping; the layout is identical to WriteV3.
        self.Write(value.x);
        self.Write(value.y);
        self.Write(value.z);
    }

    // 128bit
    public static void WriteRect(this System.IO.BinaryWriter self, Rect value)
    {
        self.Write(value.x);
        self.Write(value.y);
        self.Write(value.width);
        self.Write(value.height);
    }

    // 192bit
    public static void WriteBounds(this System.IO.BinaryWriter self, Bounds value)
    {
        // Writes center then size, the order ReadBounds passes them to the Bounds(center, size)
        // constructor.
        self.WriteV3(value.center);
        self.WriteV3(value.size);
    }

    // Primitive ReadWriter ============================
    public static void WriteB(this System.IO.BinaryWriter self, bool value)
    {
        self.Write(value);
    }
    public static void WriteC(this System.IO.BinaryWriter self, byte value)
    {
        self.Write(value);
    }
    public static void WriteC(this System.IO.BinaryWriter self, int value)
    {
        // Keeps only the low 8 bits, so 300 is written as 44.
        self.Write((byte)value);
    }
    public static void WriteH(this System.IO.BinaryWriter self, short value)
    {
        self.Write(value);
    }
    public static void WriteH(this System.IO.BinaryWriter self, int value)
    {
        // Keeps only the low 16 bits, so 40000 is written as the short -25536.
        self.Write((short)value);
    }
    public static void WriteD(this System.IO.BinaryWriter self, int value)
    {
        self.Write(value);
    }
    public static void WriteL(this System.IO.BinaryWriter self, long value)
    {
        self.Write(value);
    }
    public static void WriteF(this System.IO.BinaryWriter self, float value)
    {
        self.Write(value);
    }
    public static void WriteS(this System.IO.BinaryWriter self, string value)
    {
        // BinaryWriter writes a length-prefixed string. Null is stored as an empty string, so
        // ReadS returns "" for it, never null.
        self.Write(value ?? string.Empty);
    }

    // Enums ================================
    public static void WriteEC<T>(this System.IO.BinaryWriter self, T v) where T : struct, IConvertible
    {
        // Converts the enum through IConvertible.ToByte, so the enum's numeric value must fit in a
        // byte. ReadEC reverses this.
        self.WriteC(v.ToByte(null));
    }
    public static void WriteEH<T>(this System.IO.BinaryWriter self, T v) where T : struct, IConvertible
    {
        // Converts through IConvertible.ToInt16; ReadEH reverses it.
        self.WriteH(v.ToInt16(null));
    }

    // Special ============================
    public static void WritePackedUInt32(this System.IO.BinaryWriter self, uint value)
    {
        // The first byte is either the value itself (0..240) or a prefix saying how the following
        // bytes are laid out. For example, 1000 gives (760/256) + 241 = 243, then 760 % 256 = 248.
        // For 3000 it writes 249, then 712/256 = 2, then 712 % 256 = 200. Prefixes 250 and 251 are
        // followed by three or four raw little-endian bytes.
        if (value <= 240)
        {
            self.WriteC((byte)value);
            return;
        }
        if (value <= 2287)
        {
            self.WriteC((byte)((value - 240) / 256 + 241));
            self.WriteC((byte)((value - 240) % 256));
            return;
        }
        if (value <= 67823)
        {
            self.WriteC((byte)249);
            self.WriteC((byte)((value - 2288) / 256));
            self.WriteC((byte)((value - 2288) % 256));
            return;
        }
        if (value <= 16777215)
        {
            self.WriteC((byte)250);
            self.WriteC((byte)(value & 0xFF));
            self.WriteC((byte)((value >> 8) & 0xFF));
            self.WriteC((byte)((value >> 16) & 0xFF));
            return;
        }
        self.WriteC((byte)251);
        self.WriteC((byte)(value & 0xFF));
        self.WriteC((byte)((value >> 8) & 0xFF));
        self.WriteC((byte)((value >> 16) & 0xFF));
        self.WriteC((byte)((value >> 24) & 0xFF));
    }

    /// <summary>
    /// Same prefix scheme as WritePackedUInt32 up to prefix 251, so values up to 4294967295 produce
    /// identical bytes. Prefixes 252..255 are followed by 5..8 little-endian bytes.
    /// </summary>
    public static void WritePackedUInt64(this System.IO.BinaryWriter self, ulong value)
    {
        if (value <= 240)
        {
            self.WriteC((byte)value);
            return;
        }
        if (value <= 2287)
        {
            self.WriteC((byte)((value - 240) / 256 + 241));
            self.WriteC((byte)((value - 240) % 256));
            return;
        }
        if (value <= 67823)
        {
            self.WriteC((byte)249);
            self.WriteC((byte)((value - 2288) / 256));
            self.WriteC((byte)((value - 2288) % 256));
            return;
        }
        if (value <= 16777215)
        {
            self.WriteC((byte)250);
            self.WriteC((byte)(value & 0xFF));
            self.WriteC((byte)((value >> 8) & 0xFF));
            self.WriteC((byte)((value >> 16) & 0xFF));
            return;
        }
        if (value <= 4294967295)
        {
            self.WriteC((byte)251);
            self.WriteC((byte)(value & 0xFF));
            self.WriteC((byte)((value >> 8) & 0xFF));
            self.WriteC((byte)((value >> 16) & 0xFF));
            self.WriteC((byte)((value >> 24) & 0xFF));
            return;
        }
        if (value <= 1099511627775)
        {
            self.WriteC((byte)252);
            self.WriteC((byte)(value & 0xFF));
            self.WriteC((byte)((value >> 8) & 0xFF));
            self.WriteC((byte)((value >> 16) & 0xFF));
            self.WriteC((byte)((value >> 24) & 0xFF));
            self.WriteC((byte)((value >> 32) & 0xFF));
            return;
        }
        if (value <= 281474976710655)
        {
            self.WriteC((byte)253);
            self.WriteC((byte)(value & 0xFF));
            self.WriteC((byte)((value >> 8) & 0xFF));
            self.WriteC((byte)((value >> 16) & 0xFF));
            self.WriteC((byte)((value >> 24) & 0xFF));
            self.WriteC((byte)((value >> 32) & 0xFF));
            self.WriteC((byte)((value >> 40) & 0xFF));
            return;
        }
        if (value <= 72057594037927935)
        {
            self.WriteC((byte)254);
            self.WriteC((byte)(value & 0xFF));
            self.WriteC((byte)((value >> 8) & 0xFF));
            self.WriteC((byte)((value >> 16) & 0xFF));
            self.WriteC((byte)((value >> 24) & 0xFF));
            self.WriteC((byte)((value >> 32) & 0xFF));
            self.WriteC((byte)((value >> 40) & 0xFF));
            self.WriteC((byte)((value >> 48) & 0xFF));
            return;
        }
        self.WriteC((byte)255);
        self.WriteC((byte)(value & 0xFF));
        self.WriteC((byte)((value >> 8) & 0xFF));
        self.WriteC((byte)((value >> 16) & 0xFF));
        self.WriteC((byte)((value >> 24) & 0xFF));
        self.WriteC((byte)((value >> 32) & 0xFF));
        self.WriteC((byte)((value >> 40) & 0xFF));
        self.WriteC((byte)((value >> 48) & 0xFF));
        self.WriteC((byte)((value >> 56) & 0xFF));
    }

    public static void WritePose(this System.IO.BinaryWriter self, UnityEngine.Pose v)
    {
        // Writes position (12 bytes) then rotation (16 bytes), the order ReadPose reads them.
        self.WriteV3(v.position);
        self.WriteQ(v.rotation);
    }

    public static void WriteSPose(this System.IO.BinaryWriter self, SPose v)
    {
        // Writes position, rotation and scale in that order, 40 bytes in total, matching
        // ReadSPose.
        self.WriteV3(v.position);
        self.WriteQ(v.rotation);
        self.WriteV3(v.scale);
    }

    // 16bit
    public static void WriteHalf(this System.IO.BinaryWriter self, float v)
    {
        // Not an IEEE half: the value is clamped to [-1,1], scaled by 30000 and truncated to a
        // short. For example, 0.25 becomes 7500 and reads back exactly as 0.25.
        self.WriteH((short)(Mathf.Clamp(v, -1.0f, 1.0f) * 30000f));
    }

    // 16bit
    public static void WriteUHalf(this System.IO.BinaryWriter self, float v)
    {
        // The ushort expression picks the WriteH(int) overload, whose short cast keeps the same 16
        // bits. For example, 1.0 becomes 60000, which is written as the short -5536; ReadUHalf
        // reads it as the ushort 60000 and returns 1.0.
        self.WriteH(((ushort)(Mathf.Clamp(v, 0.0f, 1.0f) * 60000f)));
    }

    // 8bit
    public static void WriteFixed(this System.IO.BinaryWriter self, float v)
    {
        // The sbyte picks the WriteC(int) overload, whose byte cast keeps the bit pattern. For
        // example, -0.5 becomes -50, which is written as byte 206 and read back by ReadFixed as
        // -50, giving -0.5. The step is 0.01.
        self.WriteC((sbyte)(Mathf.Clamp(v, -1.0f, 1.0f) * 100f));
    }

    // 8bit
    public static void WriteUFixed(this System.IO.BinaryWriter self, float v)
    {
        // Clamps to [0,1] and scales to 0..250, a step of 0.004.
        self.WriteC((byte)(Mathf.Clamp(v, 0.0f, 1.0f) * 250f));
    }
    #endregion

    #region Read
    public static void ReadCompact(this System.IO.Stream stream, byte[] buffer, int offset, int length, int bufferSize)
    {
        // Fills buffer from offset for length bytes, asking for at most bufferSize per call. It
        // loops because Stream.Read may return fewer bytes than requested. It throws if the stream
        // ends early; with a bufferSize of 0 the first Read asks for nothing, gets 0 and throws.
        int read = 0;
        int totalRead = 0;
        while (totalRead < length)
        {
            read = stream.Read(buffer, offset + totalRead, Math.Min(length - totalRead, bufferSize));
            if (read <= 0)
            {
                throw new System.IO.IOException("Can't read. less than equals 0");
            }
            totalRead += read;
        }
    }

    // 24bit
    public static Color32 ReadColorRGB(this System.IO.BinaryReader self)
    {
        // C# evaluates arguments left to right, so the three bytes land in r, g and b in write
        // order. Alpha is fixed at 255.
        return new Color32(self.ReadByte(), self.ReadByte(), self.ReadByte(), 255);
    }

    // 32bit
    public static Color32 ReadColorRGBA(this System.IO.BinaryReader self)
    {
        return new Color32(self.ReadByte(), self.ReadByte(), self.ReadByte(), self.ReadByte());
    }

    // 64bit
    public static Vector2 ReadVector2(this System.IO.BinaryReader self)
    {
        return new Vector2(self.ReadSingle(), self.ReadSingle());
    }

    // 96bit
    public static Vector3 ReadVector3(this System.IO.BinaryReader self)
    {
        return new Vector3(self.ReadSingle(), self.ReadSingle(), self.ReadSingle());
    }

    // 96bit
    public static Vector3Int ReadVector3Int(this System.IO.BinaryReader self)
    {
        return new Vector3Int(self.ReadInt32(), self.ReadInt32(), self.ReadInt32());
    }

    // 24bit
    public static Vector3 ReadNormal(this System.IO.BinaryReader self)
    {
        // Reverses WriteNormal by dividing each signed byte by 127.
        return new Vector3(self.ReadSByte() * (1.0f / sbyte.MaxValue), self.ReadSByte() * (1.0f / sbyte.MaxValue), self.ReadSByte() * (1.0f / sbyte.MaxValue));
    }

    // 32bit
    public static Vector3 ReadNormal32(this System.IO.BinaryReader self)
    {
        // Each field is shifted and then masked, so the sign that bit 31 gives the int does not
        // leak into z. The sign comes from the low three bits. For example, an x magnitude of 511
        // with bit 0 set reads as -511/1023 ≈ -0.4995.
        int value = self.ReadInt32();
        Vector3 result = Vector3.zero;
        result.x = ((value >> 3) & 1023) * (((value & 1) == 1) ? -1 : 1) * (1.0f / 1023f);
        result.y = ((value >> 13) & 511) * (((value & 2) == 2) ? -1 : 1) * (1.0f / 511f);
        result.z = ((value >> 22) & 1023) * (((value & 4) == 4) ? -1 : 1) * (1.0f / 1023f);
        return result;
    }

    // 48bit
    public static Vector3 ReadNormal48(this System.IO.BinaryReader self)
    {
        return new Vector3(self.ReadInt16() * (1.0f / short.MaxValue), self.ReadInt16() * (1.0f / short.MaxValue), self.ReadInt16() * (1.0f / short.MaxValue));
    }

    // 24bit
    public static Vector3 ReadEuler24(this System.IO.BinaryReader self)
    {
        // Returns non-negative angles only: a written -90 comes back near 269.65, not -90.
        return new Vector3(self.ReadC() * (360f / 255f), self.ReadC() * (360f / 255f), self.ReadC() * (360f / 255f));
    }

    // 32bit x:11 y:10 z:11
    public static Vector3 ReadEuler32(this System.IO.BinaryReader self)
    {
        // Returns angles in [0,360). The step is 360/2048 ≈ 0.176 degrees for x and z, and
        // 360/1024 ≈ 0.352 degrees for y.
        int value = self.ReadInt32();
        Vector3 result = Vector3.zero;
        result.x = ((value >> 0) & 2047) * (360f / 2048f);
        result.y = ((value >> 11) & 1023) * (360f / 1024f);
        result.z = ((value >> 21) & 2047) * (360f / 2048f);
        return result;
    }

    // 96bit
    public static Vector3 ReadEuler(this System.IO.BinaryReader self)
    {
        return new Vector3(self.ReadSingle(), self.ReadSingle(), self.ReadSingle());
    }

    // 128bit
    public static Quaternion ReadQuaternion(this System.IO.BinaryReader self)
    {
        return new Quaternion(self.ReadSingle(), self.ReadSingle(), self.ReadSingle(), self.ReadSingle());
    }

    // 128bit
    public static Rect ReadRect(this System.IO.BinaryReader self)
    {
        return new Rect(self.ReadSingle(), self.ReadSingle(), self.ReadSingle(), self.ReadSingle());
    }

    // 192bit
    public static Bounds ReadBounds(this System.IO.BinaryReader self)
    {
        // The first vector is the center and the second the size, matching WriteBounds.
        return new Bounds(self.ReadVector3(), self.ReadVector3());
    }

    // Primitive ReadWriter ============================
    public static bool ReadB(this System.IO.BinaryReader self)
    {
        return self.ReadBoolean();
    }
    public static byte ReadC(this System.IO.BinaryReader self)
    {
        return self.ReadByte();
    }
    public static short ReadH(this System.IO.BinaryReader self)
    {
        return self.ReadInt16();
    }
    public static int ReadD(this System.IO.BinaryReader self)
    {
        return self.ReadInt32();
    }
    public static long ReadL(this System.IO.BinaryReader self)
    {
        return self.ReadInt64();
    }
    public static float ReadF(this System.IO.BinaryReader self)
    {
        return self.ReadSingle();
    }
    public static string ReadS(this System.IO.BinaryReader self)
    {
        // Reads the length-prefixed string that WriteS or SerializeString wrote.
        return self.ReadString();
    }

    // Enums ================================
    public static T ReadEC<T>(this System.IO.BinaryReader self) where T : struct, IConvertible
    {
        // Enum.ToObject accepts a byte with no named member and returns it as that enum value
        // without throwing.
        return (T)Enum.ToObject(typeof(T), self.ReadByte());
    }
    public static T ReadEH<T>(this System.IO.BinaryReader self) where T : struct, IConvertible
    {
        // Reads a signed 16-bit value, matching WriteEH.
        return (T)Enum.ToObject(typeof(T), self.ReadInt16());
    }
    // Special ============================
    public static uint ReadPackedUInt32(this System.IO.BinaryReader self)
    {
        // The prefix decides how many more bytes are read, and each ReadC happens only after the
        // earlier checks fail, so exactly the bytes WritePackedUInt32 wrote are consumed. For
        // example, prefix 243 followed by 248 gives 240 + 512 + 248 = 1000.
        byte first = self.ReadC();

        if (first <= 240)
            return first;

        byte read = self.ReadC();
        if (first >= 241 && first <= 248)
            return (uint)(240 + 256 * (first - 241) + read);

        byte read1 = self.ReadC();
        if (first == 249)
            return (uint)2288 + (uint)(256 * read) + (uint)read1;

        byte read2 = self.ReadC();
        if (first == 250)
            return (uint)read + ((uint)read1 << 8) + ((uint)read2 << 16);

        // Any prefix from 251 up returns the four following bytes as a little-endian value.
        byte read3 = self.ReadC();
        if (first < 251)
            throw new System.IndexOutOfRangeException("ReadPackedUInt32() failure: " + first);

        return (uint)read + ((uint)read1 << 8) + ((uint)read2 << 16) + ((uint)read3 << 24);
    }

    public static ulong ReadPackedUInt64(this System.IO.BinaryReader self)
    {
        // Follows the same pattern as ReadPackedUInt32, reading one more byte per prefix step up
        // to eight bytes for 255. For example, prefix 252 followed by 01 00 00 00 01 gives 1 + (1
        // << 32) = 4294967297.
        byte first = self.ReadC();

        if (first <= 240)
            return first;

        byte read = self.ReadC();
        if (first >= 241 && first <= 248)
            return (ulong)240 + (ulong)(256 * (first - 241) + read);

        byte read1 = self.ReadC();
        if (first == 249)
            return (ulong)2288 + (ulong)(256 * read) + (ulong)read1;

        byte read2 = self.ReadC();
        if (first == 250)
            return (ulong)read + ((ulong)read1 << 8) + ((ulong)read2 << 16);

        byte read3 = self.ReadC();
        if (first == 251)
            return (ulong)read + ((ulong)read1 << 8) + ((ulong)read2 << 16) + ((ulong)read3 << 24);

        byte read4 = self.ReadC();
        if (first == 252)
            return (ulong)read + ((ulong)read1 << 8) + ((ulong)read2 << 16) + ((ulong)read3 << 24) + ((ulong)read4 << 32);

        byte read5 = self.ReadC();
        if (first == 253)
            return (ulong)read + ((ulong)read1 << 8) + ((ulong)read2 << 16) + ((ulong)read3 << 24) + ((ulong)read4 << 32) + ((ulong)read5 << 40);

        byte read6 = self.ReadC();
        if (first == 254)
            return (ulong)read + ((ulong)read1 << 8) + ((ulong)read2 << 16) + ((ulong)read3 << 24) + ((ulong)read4 << 32) + ((ulong)read5 << 40) + ((ulong)read6 << 48);

        byte read7 = self.ReadC();
        if (first < 255)
            throw new System.IndexOutOfRangeException("ReadPackedUInt64() failure: " + first);

        return (ulong)read + ((ulong)read1 << 8) + ((ulong)read2 << 16) + ((ulong)read3 << 24) + ((ulong)read4 << 32) + ((ulong)read5 << 40) + ((ulong)read6 << 48) + ((ulong)read7 << 56);
    }

    public static Pose ReadPose(this System.IO.BinaryReader self)
    {
        // Arguments are evaluated left to right, so position is read before rotation, matching
        // WritePose.
        return new Pose(ReadVector3(self), ReadQuaternion(self));
    }

    public static SPose ReadSPose(this System.IO.BinaryReader self)
    {
        // Reads the three values in the order WriteSPose wrote position, rotation and scale.
        return new SPose(ReadVector3(self), ReadQuaternion(self), ReadVector3(self));
    }

    // 16bit
    public static float ReadHalf(this System.IO.BinaryReader self)
    {
        // Reverses WriteHalf: the step is 1/30000, and the result stays within [-1,1] for data
        // WriteHalf produced.
        return self.ReadInt16() * (1f / 30000f);
    }

    // 16bit
    public static float ReadUHalf(this System.IO.BinaryReader self)
    {
        // Reading unsigned recovers 0..60000 from the bits WriteUHalf stored through its short
        // cast.
        return self.ReadUInt16() * (1f / 60000f);
    }

    // 8bit
    public static float ReadFixed(this System.IO.BinaryReader self)
    {
        // Reverses WriteFixed: the signed byte divided by 100.
        return self.ReadSByte() * (1f / 100f);
    }

    // 8bit
    public static float ReadUFixed(this System.IO.BinaryReader self)
    {
        // Reverses WriteUFixed: the byte divided by 250, so 250 gives 1.0.
        return self.ReadByte() * (1f / 250f);
    }
    #endregion

    #region Serializer
    // Writer -----------------------
    public static void SerializeBytes(this System.IO.BinaryWriter self, int len, byte[] v) => self.Write(v, 0, len);

    /// <summary>
    /// Each writer Serialize overload has a same-named reader overload below that takes an out
    /// parameter and reads the identical layout.
    /// </summary>
    public static void SerializeUInt8(this System.IO.BinaryWriter self, byte v) => self.Write(v);
    public static void SerializeUInt16(this System.IO.BinaryWriter self, ushort v) => self.Write(v);
    public static void SerializeUInt32(this System.IO.BinaryWriter self, uint v) => self.Write(v);
    public static void SerializeUInt64(this System.IO.BinaryWriter self, ulong v) => self.Write(v);
    public static void SerializeInt8(this System.IO.BinaryWriter self, sbyte v) => self.Write(v);
    public static void SerializeInt16(this System.IO.BinaryWriter self, short v) => self.Write(v);
    public static void SerializeInt32(this System.IO.BinaryWriter self, int v) => self.Write(v);
    public static void SerializeInt64(this System.IO.BinaryWriter self, long v) => self.Write(v);
    public static void SerializeFixed(this System.IO.BinaryWriter self, float v) => self.WriteFixed(v);
    public static void SerializeUFixed(this System.IO.BinaryWriter self, float v) => self.WriteUFixed(v);
    public static void SerializeHalf(this System.IO.BinaryWriter self, float v) => self.WriteHalf(v);
    public static void SerializeUHalf(this System.IO.BinaryWriter self, float v) => self.WriteUHalf(v);
    public static void SerializeFloat(this System.IO.BinaryWriter self, float v) => self.Write(v);
    public static void SerializeDouble(this System.IO.BinaryWriter self, double v) => self.Write(v);
    public static void SerializeDecimal(this System.IO.BinaryWriter self, decimal v) => self.Write(v);
    /// <summary>
    /// Null is written as an empty string, so the reader gets "" back.
    /// </summary>
    public static void SerializeString(this System.IO.BinaryWriter self, string v) => self.Write(v ?? "");
    public static void SerializeBool(this System.IO.BinaryWriter self, bool v) => self.Write(v);
    public static void SerializeVector3(this System.IO.BinaryWriter self, UnityEngine.Vector3 v) => self.WriteV3(v);
    public static void SerializeVector3Int(this System.IO.BinaryWriter self, UnityEngine.Vector3Int v) => self.WriteV3Int(v);
    public static void SerializeQuaternion(this System.IO.BinaryWriter self, UnityEngine.Quaternion v) => self.WriteQ(v);

    public static void SerializePose(this System.IO.BinaryWriter self, UnityEngine.Pose v) => self.WritePose(v);

    public static void SerializeSPose(this System.IO.BinaryWriter self, SPose v) => self.WriteSPose(v);

    private static void ThrowIfOutOfLength(int length, int maxValue)
    {
        // Throws when length is at least maxValue, so the largest accepted count is maxValue - 1:
        // 254 with a byte prefix and 65534 with a ushort prefix.
        if (maxValue <= length) throw new ArgumentOutOfRangeException(string.Format("Array size must less than {0}.", maxValue));
    }

    public static void SerializeBytesUInt8(this System.IO.BinaryWriter self, byte[] v)
    {
        // Writes a one-byte count followed by the raw bytes. A null array throws when its Length
        // is read.
        ThrowIfOutOfLength(v.Length, byte.MaxValue);
        self.SerializeUInt8((byte)v.Length);
        self.SerializeBytes(v.Length, v);
    }

    public static void SerializeBytesUInt16(this System.IO.BinaryWriter self, byte[] v)
    {
        // Same as SerializeBytesUInt8 but with a two-byte count prefix.
        ThrowIfOutOfLength(v.Length, ushort.MaxValue);
        self.SerializeUInt16((ushort)v.Length);
        self.SerializeBytes(v.Length, v);
    }

    public static void SerializeBytesInt32(this System.IO.BinaryWriter self, byte[] v)
    {
        // Writes a four-byte count with no range check, then the bytes.
        self.SerializeInt32(v.Length);
        self.SerializeBytes(v.Length, v);
    }

    public static void SerializeInt32ListUInt8(this System.IO.BinaryWriter self, IList<int> v)
    {
        // Writes a one-byte count and then each int as four bytes. For example, [5, 6] takes 1 + 8
        // = 9 bytes.
        ThrowIfOutOfLength(v.Count, byte.MaxValue);
        self.SerializeUInt8((byte)v.Count);
        for (int i = 0, imax = v.Count; i < imax; ++i)
        {
            self.SerializeInt32(v[i]);
        }
    }

    public static void SerializeInt32ListUInt16(this System.IO.BinaryWriter self, IList<int> v)
    {
        // Same as SerializeInt32ListUInt8 but with a two-byte count prefix.
        ThrowIfOutOfLength(v.Count, ushort.MaxValue);
        self.SerializeUInt16((ushort)v.Count);
        for (int i = 0, imax = v.Count; i < imax; ++i)
        {
            self.SerializeInt32(v[i]);
        }
    }

    public static void SerializeInt32ListInt32(this System.IO.BinaryWriter self, IList<int> v)
    {
        // Writes a four-byte count with no range check, then each element as four bytes.
        self.SerializeInt32(v.Count);
        for (int i = 0, imax = v.Count; i < imax; ++i)
        {
            self.SerializeInt32(v[i]);
        }
    }

    // Reader -----------------------
    public static void SerializeBytes(this System.IO.BinaryReader self, int len, out byte[] v) => v = self.ReadBytes(len);
    /// <summary>
    /// Reads the count prefix and then that many bytes. BinaryReader.ReadBytes returns a shorter
    /// array instead of throwing if the stream ends first.
    /// </summary>
    public static void SerializeBytesUInt8(this System.IO.BinaryReader self, out byte[] v) => self.SerializeBytes(self.ReadByte(), out v);
    public static void SerializeBytesUInt16(this System.IO.BinaryReader self, out byte[] v) => self.SerializeBytes(self.ReadUInt16(), out v);
    /// <summary>
    /// A negative Int32 prefix makes ReadBytes throw ArgumentOutOfRangeException.
    /// </summary>
    public static void SerializeBytesInt32(this System.IO.BinaryReader self, out byte[] v) => self.SerializeBytes(self.ReadInt32(), out v);

    public static void SerializeUInt8(this System.IO.BinaryReader self, out byte v) => v = self.ReadByte();
    public static void SerializeUInt16(this System.IO.BinaryReader self, out ushort v) => v = self.ReadUInt16();
    public static void SerializeUInt32(this System.IO.BinaryReader self, out uint v) => v = self.ReadUInt32();
    public static void SerializeUInt64(this System.IO.BinaryReader self, out ulong v) => v = self.ReadUInt64();
    public static void SerializeInt8(this System.IO.BinaryReader self, out sbyte v) => v = self.ReadSByte();
    public static void SerializeInt16(this System.IO.BinaryReader self, out short v) => v = self.ReadInt16();
    public static void SerializeInt32(this System.IO.BinaryReader self, out int v) => v = self.ReadInt32();
    public static void SerializeInt64(this System.IO.BinaryReader self, out long v) => v = self.ReadInt64();
    public static void SerializeFixed(this System.IO.BinaryReader self, out float v) => v = self.ReadFixed();
    public static void SerializeUFixed(this System.IO.BinaryReader self, out float v) => v = self.ReadUFixed();
    public static void SerializeHalf(this System.IO.BinaryReader self, out float v) => v = self.ReadHalf();
    public static void SerializeUHalf(this System.IO.BinaryReader self, out float v) => v = self.ReadUHalf();
    public static void SerializeFloat(this System.IO.BinaryReader self, out float v) => v = self.ReadSingle();
    public static void SerializeDouble(this System.IO.BinaryReader self, out double v) => v = self.ReadDouble();
    public static void SerializeDecimal(this System.IO.BinaryReader self, out decimal v) => v = self.ReadDecimal();
    public static void SerializeString(this System.IO.BinaryReader self, out string v) => v = self.ReadString();
    public static void SerializeBool(this System.IO.BinaryReader self, out bool v) => v = self.ReadBoolean();
    public static void SerializeVector3(this System.IO.BinaryReader self, out UnityEngine.Vector3 v) => v = self.ReadVector3();
    public static void SerializeVector3Int(this System.IO.BinaryReader self, out UnityEngine.Vector3Int v) => v = self.ReadVector3Int();
    public static void SerializeQuaternion(this System.IO.BinaryReader self, out UnityEngine.Quaternion v) => v = self.ReadQuaternion();

    public static void SerializePose(this System.IO.BinaryReader self, out UnityEngine.Pose v) => v = self.ReadPose();

    public static void SerializeSPose(this System.IO.BinaryReader self, out SPose v) => v = self.ReadSPose();

    /// <summary>
    /// Converts the raw byte or Int32 through Enum.ToObject, so values with no named member pass
    /// through.
    /// </summary>
    public static void SerializeUInt8<T>(this System.IO.BinaryReader self, out T v) where T : System.Enum => v = (T)System.Enum.ToObject(typeof(T), self.ReadByte());
    public static void SerializeInt32<T>(this System.IO.BinaryReader self, out T v) where T : System.Enum => v = (T)System.Enum.ToObject(typeof(T), self.ReadInt32());

    public static void SerializeInt32ListUInt8(this System.IO.BinaryReader self, IList<int> v)
    {
        // Updates the caller's list in place: it overwrites only entries that differ, appends when
        // the stream holds more items, then removes trailing entries beyond the read count. For
        // example, an existing [1, 2, 3, 4] with stream count 2 and values 1, 9 becomes [1, 9].
        // The list must be resizable; a fixed-size IList such as an array throws
        // NotSupportedException on Add or RemoveAt.
        byte length = self.ReadByte();
        for (int i = 0; i < length; ++i)
        {
            int value = self.ReadInt32();
            if (i < v.Count)
            {
                if (v[i] != value)
                {
                    v[i] = value;
                }
            }
            else
            {
                v.Add(value);
            }
        }
        while (v.Count > length) v.RemoveAt(v.Count - 1);
    }

    public static void SerializeInt32ListUInt16(this System.IO.BinaryReader self, IList<int> v)
    {
        // Same in-place merge as SerializeInt32ListUInt8, with a two-byte count.
        ushort length = self.ReadUInt16();
        for (int i = 0; i < length; ++i)
        {
            int value = self.ReadInt32();
            if (i < v.Count)
            {
                if (v[i] != value)
                {
                    v[i] = value;
                }
            }
            else
            {
                v.Add(value);
            }
        }
        while (v.Count > length) v.RemoveAt(v.Count - 1);
    }

    public static void SerializeInt32ListInt32(this System.IO.BinaryReader self, IList<int> v)
    {
        // Same in-place merge with a four-byte signed count. A negative count reads no elements,
        // and the trailing trim then empties the list.
        int length = self.ReadInt32();
        for (int i = 0; i < length; ++i)
        {
            int value = self.ReadInt32();
            if (i < v.Count)
            {
                if (v[i] != value)
                {
                    v[i] = value;
                }
            }
            else
            {
                v.Add(value);
            }
        }
        while (v.Count > length) v.RemoveAt(v.Count - 1);
    }
    #endregion
}
