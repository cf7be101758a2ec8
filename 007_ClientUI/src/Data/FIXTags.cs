namespace Client.UI.Data
{
    /// <summary>
    /// FIX tag numbers read from the server's extra parameters.
    /// </summary>
    public enum FIXTags
    {
        OrderQty = 38,
        QuoteReqID = 131
    }

    /// <summary>
    /// FIX Side values.
    /// </summary>
    public enum OESide
    {
        Buy = 1
    }

    /// <summary>
    /// FIX OrdType values.
    /// </summary>
    public enum OrderPriceType
    {
        Market = 1
    }
}
