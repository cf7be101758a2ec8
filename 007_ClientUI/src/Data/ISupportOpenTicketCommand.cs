namespace Client.UI.Data
{
    /// <summary>
    /// Supplies the details a view model provides for opening a ticket.
    /// </summary>
    public interface ISupportOpenTicketCommand
    {
        OpenTicketCommandDetails OpenTicketCommandDetails { get; }
    }
}
