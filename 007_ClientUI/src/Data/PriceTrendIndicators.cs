namespace Client.UI.Data
{
    /// <summary>
    /// How a price trend is shown: as an arrow, as colors or as both, which is the default.
    /// </summary>
    public enum PriceTrendIndicators
    {
        Both=0,
        Arrow=1,
        Colors = 2
    }
}
