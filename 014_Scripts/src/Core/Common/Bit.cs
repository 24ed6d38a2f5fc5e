using System.Runtime.CompilerServices;

public static class BitHelper
{
    //비트 데이터
    static int[] BITS;

    static BitHelper()
    {
        BITS = new int[32];
        for (int i = 0; i < BITS.Length; ++i)
        {
            // 1 << 31 gives int.MinValue, so the sign bit has its own entry too.
            BITS[i] = 1 << i;
        }
    }

    /// <summary>
    /// 해당 수와 대응되는 비트의 인덱스를 리턴한다.
    /// </summary>
    /// <param name="v">검사할 비트열</param>
    /// <returns>비트열중에 v와 맞는 인덱스, 맞지 않으면 -1</returns>
    public static int IndexOf(this int v)
    {
        // Returns the lowest set bit. For example, 12 (0b1100) gives 2, and 0 gives -1.
        for(int i=0; i<32; i++)
        {
            if((v & BITS[i]) != 0)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// 비트 열체크
    /// </summary>
    /// <param name="v">비트열</param>
    /// <param name="c">체크 상수</param>
    /// <returns>찾으면 true, 찾지 못하면 false</returns>
	public static bool Has(this int v, int c)
	{
		return (v & c) != 0;
	}
}
