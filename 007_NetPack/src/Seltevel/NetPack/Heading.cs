using UnityEngine;

namespace Seltevel.NetPack
{
    /// <summary>
    /// A facing in one byte: 256 steps around the vertical axis, 0 facing +Z, turning as Unity's yaw does (towards +X).
    /// </summary>
    public struct Heading
    {
        const float StepDegrees = 360f / 256f;

        readonly byte value;

        Heading(byte value) { this.value = value; }

        public static explicit operator byte(Heading heading) => heading.value;
        public static explicit operator Heading(byte value) => new Heading(value);

        /// <summary>The heading nearest the angle in degrees.</summary>
        public static Heading Compress(int degrees) => new Heading((byte)Mathf.RoundToInt(Mathf.Repeat(degrees, 360f) / StepDegrees));

        /// <summary>The heading of a step on the grid's X/Z plane.</summary>
        public static Heading ToHeading(Vector2Int direction) => Compress(Mathf.RoundToInt(Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg));

        public float Degrees => value * StepDegrees;
        public Vector3 ToEulerAngles() => new Vector3(0f, Degrees, 0f);
        public Vector3 ToDirection() => new Vector3(Mathf.Sin(Degrees * Mathf.Deg2Rad), 0f, Mathf.Cos(Degrees * Mathf.Deg2Rad));

        /// <summary>The nearest of the eight grid directions.</summary>
        public Heading ToClampHeading() => new Heading((byte)((value + 16) / 32 % 8 * 32));

        public override string ToString() => value.ToString();
    }

    /// <summary>An item's id in the room (int32 on the wire).</summary>
    public struct InstanceId : System.IEquatable<InstanceId>
    {
        public readonly int Value;

        public InstanceId(int value) { Value = value; }

        public static implicit operator InstanceId(int value) => new InstanceId(value);
        public static explicit operator int(InstanceId id) => id.Value;
        public static bool operator ==(InstanceId a, InstanceId b) => a.Value == b.Value;
        public static bool operator !=(InstanceId a, InstanceId b) => a.Value != b.Value;

        public bool Equals(InstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is InstanceId other && Equals(other);
        public override int GetHashCode() => Value;
        public override string ToString() => Value.ToString();
    }

    public static class HexString
    {
        /// <summary>Appends a hex dump of the bytes, 16 a line, each line led by the indent and its offset.</summary>
        public static void ToString(System.Text.StringBuilder sb, byte[] buffer, int offset, int count, string indent)
        {
            for (int line = 0; line < count; line += 16)
            {
                sb.Append(indent).Append(line.ToString("X4")).Append(' ');
                for (int i = line; i < line + 16 && i < count; i++) sb.Append(' ').Append(buffer[offset + i].ToString("X2"));
                sb.Append("\r\n");
            }
        }
    }
}
