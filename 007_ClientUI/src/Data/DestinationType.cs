namespace Client.UI.Data
{
    /// <summary>
    /// Asset class of an order destination; Equity is the default zero value.
    /// </summary>
    public enum DestinationType
    {
        Equity,
        Option,
        Complex,
        Fractional
    }
}
