/*
 * Sets IsOn on a radio item, doing nothing when the item is null.
 */
namespace AlvoVel
{
    public static class RadioItemExtension
    {
        public static void TryOn(this RadioItem item, bool value)
        {
            if (item != null)
                item.IsOn = value;
        }
    }
}
