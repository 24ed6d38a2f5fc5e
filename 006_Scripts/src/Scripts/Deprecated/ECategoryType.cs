/*
 * Item category codes; None and Skin share value 0, so they compare equal and cannot be told
 * apart.
 */
namespace MIDERIX
{
    public enum ECategoryType
    {
        None        = 0,
        Skin        = 0,
        Cap         = 1,
        Glasses     = 2,
        Mask        = 3,
        Accessory   = 4,
        Outer       = 5,
        Top         = 6,
        Bottom      = 7,
        Set         = 8,
        Gloves      = 9,
        Socks       = 10,
        Shoes       = 11,
    }
}
