/*
 * L2HBAlignment values and order info placements, both using explicit, non-contiguous numbers.
 */
namespace Client.UI.Data
{
    public enum L2HBAlignment
    {
        Left = 0,
        Right = 1,
        None = 9,
    }
    public enum L2OrderInfoLocation
    {
        Top = 0,
        BetweenL1AndL2 = 2,
        BetweenL2AndEntry = 4,
    }
}
