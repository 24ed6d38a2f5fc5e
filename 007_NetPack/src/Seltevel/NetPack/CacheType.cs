/*
 * Names five cache kinds, each stored in a single byte.
 */
namespace Seltevel.NetPack
{
    /// <summary>
    /// Implicit values run from Union as 0 to Sticker as 4.
    /// </summary>
    public enum CacheType : byte
    {
        Union,
        Jewel,
        Coin,
        Paper,
        Sticker,
    }
}
