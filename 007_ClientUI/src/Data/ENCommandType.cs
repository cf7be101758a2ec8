namespace Client.UI.Data
{
    /// <summary>
    /// Commands for sending, replacing or populating equity, option and complex orders; None is the
    /// zero default.
    /// </summary>
    public enum ENCommandType
    {
        None,
        SendOrder,
        SendOptionOrder,
        SendComplexOrder,
        PopulateOptionOrderEntry,
        PopulateComplexOrderEntry,
        PopulateOptionOrComplexTicketWindow,
        ReplaceOptionOrder,
        ReplaceComplexOrder,
        ReplaceOrder,
    }
}
