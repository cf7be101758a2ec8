namespace Client.UI.Data
{
    /// <summary>
    /// Where order data appears: at the bottom, at the top or by price level.
    /// </summary>
    public enum OrderDataLocation
    {
        Bottom,
        Top,
        PriceLevel,
    }
}
