using System.Runtime.CompilerServices;

public class BitBoolArray2 : BitBoolArray
{
    /// <summary>
    /// 넓이 높이
    /// </summary>
    public readonly int Width, Height;

    /// <summary>
    /// 2차원 체크 값 반환/설정
    /// </summary>
    public bool this[int x, int y]
    {
        // Row-major layout: (x, y) maps to x + y*Width. Only the flat index is range-checked, so
        // an x past the row end lands in the next row.
        get { return this[x + y * Width]; }
        set { this[x + y * Width] = value; }
    }

    /// <summary>
    /// BitBoolArray2 생성자
    /// </summary>
    /// <param name="width">넓이</param>
    /// <param name="height">높이</param>
    public BitBoolArray2(int width, int height) : base(width * height)
    {
        Width = width;
        Height = height;
    }
    /// <summary>
    /// BitBoolArray2 생성자
    /// </summary>
    /// <param name="data">배열</param>
    /// <param name="width">넓이</param>
    public BitBoolArray2(byte[] data, int width) : base(data)
    {
        Width = width;
        // Rounds down: 3 bytes with width 5 give 24 bits, so Height is 4 and 4 bits go unused.
        Height = Count / width;
    }
    /// <summary>
    /// BitBoolArray2 생성자
    /// </summary>
    /// <param name="data">배열</param>
    /// <param name="width">넓이</param>
    /// <param name="height">높이</param>
    public BitBoolArray2(byte[] data, int width, int height) : base(data, width * height)
    {
        Width = width;
        Height = height;
    }
    /// <summary>
    /// 모든 배열에 v 를 채운다.
    /// </summary>
    /// <param name="v">채무실 값</param>
    /// <param name="x">X 의 시작위치</param>
    /// <param name="y">Y 의 시작위치</param>
    /// <param name="width">넓이</param>
    /// <param name="height">높이</param>
    public void FillRange(bool v, int x, int y, int width, int height)
    {
        // Full-width rows are contiguous, so one flat fill starting at row y covers all of them.
        if (x == 0 && width == Width)
        {
            int offset = width * height;
            FillRange(v, y * width, offset);
        }
        else
        {
            for (int i = y; i < y + height; i++) FillRange(v, Width * i + x, width);
        }
    }
}
