namespace Client.UI.Data
{
    /// <summary>
    /// How a ticket is hosted: standalone, linked or embedded; None is zero.
    /// </summary>
    public enum ENTicketType
    {
        None,
        Standalone,
        Linked,
        Embedded
    }
}
