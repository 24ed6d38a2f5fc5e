/*
 * Bit mask of part slots, one bit each from bit 0 to 18, with left/right unions so both sides can
 * be tested at once.
 */
namespace MIDERIX
{
    [System.Flags]
    public enum EPartsFlag
    { 
        None        = 0,

        TopOuter    = 1 << 0,
        TopInner    = 1 << 1,
        Bottom      = 1 << 2,
        Bag         = 1 << 3,
        Neck        = 1 << 4,
        Cap         = 1 << 5,
        LeftEye     = 1 << 6,
        RightEye    = 1 << 7,
        Mouth       = 1 << 8,
        LeftEar     = 1 << 9,
        RightEar    = 1 << 10,
        LeftGlove   = 1 << 11,
        RightGlove  = 1 << 12,
        LeftHand    = 1 << 13,
        RightHand   = 1 << 14,
        LeftSocks   = 1 << 15,
        RightSocks  = 1 << 16,
        LeftShoes   = 1 << 17,
        RightShoes  = 1 << 18,


        All         = ~0,

        /// <summary>
        /// Example: Eyes is 64 | 128 = 192, so a mask holding only LeftEye gives a nonzero AND with
        /// it.
        /// </summary>
        Eyes        = LeftEye | RightEye,
        Gloves      = LeftGlove | RightGlove,
        Hands       = LeftHand | RightHand,
        Socks       = LeftSocks | RightSocks,
        Shoes       = LeftShoes | RightShoes,
    }
}
