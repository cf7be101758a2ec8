namespace Client.UI.Data
{
    /// <summary>
    /// Kind of instrument or order leg an item refers to; None is zero.
    /// </summary>
    public enum ENEntityType
    {
        None,
        General,
        Equity,
        Option,
        Complex,
        OptionLeg,
        StockLeg
    }
}
