/*
 * Extension methods that write and read packet fields in matching pairs: an opcode as one byte,
 * and a date as a signed 64-bit count of milliseconds from 1970-01-01.
 */
using System;
using System.IO;

namespace Seltevel.NetPack
{
    public static class NetPackExtension
    {
        static readonly long epochTicks = new DateTime(1970, 1, 1).Ticks;

        public static void SerializeOpcode(this BinaryWriter self, Opcodes op) => self.Write((byte)op);
        public static void SerializeOpcode(this BinaryReader self, ref Opcodes op) => op = (Opcodes)self.ReadByte();

        /// <summary>The date's clock reading in milliseconds from 1970-01-01 (its kind is not converted: local stays local).</summary>
        public static void SerializeDateMs(this BinaryWriter self, DateTime date) => self.Write((date.Ticks - epochTicks) / TimeSpan.TicksPerMillisecond);
        /// <summary>
        /// Reading gives a date of unspecified kind, and ticks below a millisecond, cut off by the
        /// writer, stay lost.
        /// </summary>
        public static void SerializeDateMs(this BinaryReader self, ref DateTime date) => date = new DateTime(epochTicks + self.ReadInt64() * TimeSpan.TicksPerMillisecond);
    }
}
