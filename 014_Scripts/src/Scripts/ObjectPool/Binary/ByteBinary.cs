/*
 * Serializable wrapper around a byte array whose indexer and Length pass straight through to data.
 */
using UnityEngine;

namespace AlvoVel
{
    /// <summary>
    /// byte 배열을 감싼 객체
    /// </summary>
    [System.Serializable]
    public class ByteBinary
    {
        [SerializeField]
        public byte[] data;
        public byte this[int index]
        {
            get { return data[index]; }
            set { data[index] = value; }
        }
        public int Length => data.Length;

        public static implicit operator byte[](ByteBinary binary) => binary.data;
        /// <summary>
        /// Wraps the given array by reference without copying, so changes made through either side
        /// show in both.
        /// </summary>
        public static implicit operator ByteBinary(byte[] data) => new ByteBinary() { data = data };
    }
}
