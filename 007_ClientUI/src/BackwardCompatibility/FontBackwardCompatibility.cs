/*
 * Treats a font size of zero as unset and substitutes 12; any other value, negative ones included,
 * is returned unchanged.
 */
namespace Client.UI.BackwardCompatibility
{
    public static class FontBackwardCompatibility
    {
        public static int FontSizeBackwardCompatibility(int FontSize)
        {
            if (FontSize == 0)
            {
                return 12;
            }
            else
            {
                return FontSize;
            }
        }
    }
}
