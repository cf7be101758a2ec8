namespace Client.UI.Data
{
    /// <summary>
    /// Names the equity, option and complex ticket windows; None is the default.
    /// </summary>
    public enum ENWindowName
    {
        None,
        TicketWindow,
        OptionTicketWindow,
        ComplexOrderTicketWindow,
    }
}
