namespace Client.UI.Data
{
    /// <summary>
    /// Ticket tabs of the options market watch: the strategy (complex) ticket first, then the
    /// single-option ticket.
    /// </summary>
    public enum ENOptionTicketPackageType
    {
        OPST = 0,
        OPT = 1
    }
}
