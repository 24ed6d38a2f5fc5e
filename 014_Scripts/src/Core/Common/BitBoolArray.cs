/*
 * Packs a fixed number of bool flags into a byte array, eight flags per byte, with flag i stored
 * in byte i >> 3 at bit i & 7 (lowest bit first). The indexer reads and writes single flags after
 * a bounds check against Count, FillRange and Fill write whole runs a byte at a time, and the
 * enumerator walks the bytes in order, stopping at Count. The byte array can be supplied by the
 * caller or handed out through GetBuffer, so it may be shared with other code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;

public class BitBoolArray : IEnumerable<bool>
{
    private const byte	MAX_VALUE	= 0xFF;
    private const byte	MIN_VALUE	= 0x00;
    private const int	BIT_COUNT	= 8;
    /// <summary>
    /// Shifting right by 3 divides by 8 to find the byte, and masking with 7 gives the bit within
    /// it.
    /// </summary>
    private const int	BIT_SHIFT	= 3;
    private const int	BIT_MOD		= 0x07;

    //Buffer 배열
    protected byte[]	m_Buffer	= null;
    //총 카운트
    protected int		m_Count		= 0;
    /// <summary>
    /// BitArray 의 Cout 를 읽어온다. 데이터를 set 으로 넣지말 것!
    /// </summary>
    public int Count
    {
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]get { return m_Count; }
    }

    /// <summary>
    /// BitArray 생성자
    /// </summary>
    /// <param name="count">카운트</param>
    public BitBoolArray(int count)
    {
        m_Count = count;

        // Rounds up to whole bytes, e.g. count 10 gives 10 / 8 = 1 plus 1 for the remainder, so 2
        // bytes.
        int length = count / BIT_COUNT;
        if (count % BIT_COUNT != 0) length++;
        m_Buffer = new byte[length];
    }
    /// <summary>
    /// BitArray 생성자
    /// </summary>
    public BitBoolArray(byte[] data)
    {
        // The array is stored as given, so later writes through this object and through the
        // caller's reference affect each other; Count covers every bit of it.
        m_Buffer = data;
        m_Count = data.Length * BIT_COUNT;
    }
    /// <summary>
    /// BitArray 생성자
    /// </summary>
    public BitBoolArray(byte[] data, int length)
    {
        m_Buffer = data;
        m_Count = length;
    }
    
    /// <summary>
    /// 해당 인덱스의 데이터를 설정/반환 한다.
    /// </summary>
    public bool this[int index]
    {
	    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
	    get 
        {
            // The unsigned cast lets one comparison reject negatives too, since -1 becomes
            // 4294967295, which is never below Count.
            if (unchecked((uint)index >= (uint)m_Count)) ThrowArgumentOutOfRangeException(index);
		    // Example: index 10 reads byte 1 (10 >> 3) at bit 2 (10 & 7).
		    return (m_Buffer[index >> BIT_SHIFT] & (1 << (index & BIT_MOD))) != 0;
	    }
	    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
	    set 
        {
            if (unchecked((uint)index >= (uint)m_Count)) ThrowArgumentOutOfRangeException(index);
		    byte bit = (byte)(1 << (index & BIT_MOD));
            // Takes a reference to the buffer byte so the set or clear below changes it in place.
            ref byte elem = ref m_Buffer[index >> BIT_SHIFT];

            if (value) elem |= bit;
            else elem = (byte)(elem & (~bit));
	    }
    }
    /// <summary>
    /// 변형된 각인덱스에 하나의 값을 할당한다.
    /// </summary>
    /// <param name="v"></param>
    /// <param name="offset"></param>
    /// <param name="count"></param>
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public void FillRange(bool v, int offset, int count)
    {
		// Example offset 5, count 14 covers indices 5..18: sIndex 0, sBit 5, eIndex 2, eBit 3.
		// Bits 5..7 of byte 0 and bits 0..2 of byte 2 are masked, and byte 1 is filled whole, for
		// 3 + 8 + 3 = 14 bits.
		int sIndex = offset >> BIT_SHIFT;
		int sBit = offset & BIT_MOD;
		int bi = sIndex;

		int eIndex = (offset + count) >> BIT_SHIFT;
		int eBit = (offset + count) & BIT_MOD;
		int ei = eIndex;

		// When the range starts and ends in the same byte, it is set bit by bit through the
		// bounds-checked indexer.
		if (sIndex == eIndex)
		{
			for (int i = offset, len = offset + count; i < len; i++) this[i] = v;
			return;
		}

		byte mask, val;
		// A start in mid-byte fills bits sBit..7 of the first byte and moves the whole-byte loop
		// on to the next byte.
		if (sBit > 0)
		{
			bi++;
			mask = (byte)((1 << sBit) - 1);
			val = (byte)(mask ^ byte.MaxValue);

			if (v) m_Buffer[sIndex] |= val;
			else m_Buffer[sIndex] = (byte)(m_Buffer[sIndex] & mask);
		}

		// An end on a byte boundary (eBit 0) leaves byte eIndex untouched, because the range stops
		// just before it.
		if (eBit > 0)
		{
			mask = (byte)((1 << eBit) - 1);
			if (v) m_Buffer[eIndex] |= mask;
			else m_Buffer[eIndex] = (byte)(m_Buffer[eIndex] & (mask ^ byte.MaxValue));
		}

		int l = ei - bi;
		if (l > 0)
		{
			if (v) for (int i = bi; i < eIndex; i++) m_Buffer[i] = MAX_VALUE;
			else for (int i = bi; i < eIndex; i++) m_Buffer[i] = MIN_VALUE;
		}
    }
    [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
    public void Fill(bool v)
    {
        // Writes every buffer byte, including the spare bits past Count in the last byte.
        if (v) for (int i = 0, len = m_Buffer.Length; i < len; i++) m_Buffer[i] = MAX_VALUE;
        else for (int i = 0, len = m_Buffer.Length; i < len; i++) m_Buffer[i] = MIN_VALUE;
    }

    //IEnumerable 구현
    public IEnumerator<bool> GetEnumerator()
    {
        byte[] data = m_Buffer;
        for (int i = 0, len = data.Length; i < len; i++)
        {
            byte val = data[i];
            // Stops inside the last byte once Count bits have been produced, so the padding bits
            // are never yielded.
            for (int j = 0; j < BIT_COUNT && i * BIT_COUNT + j < m_Count; j++)
                yield return (val & (1 << j)) != 0;
        }
    }
    //IEnumerable 구현
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

	public byte[] GetBuffer()
	{
		return m_Buffer;
	}

    static void ThrowArgumentOutOfRangeException(int index)
    {
        throw new ArgumentOutOfRangeException("index", index, "ArgumentOutOfRange_Index");
    }
}
