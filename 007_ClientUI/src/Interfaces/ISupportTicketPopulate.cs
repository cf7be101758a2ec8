/*
 * Lets a ticket be populated from another window. It exposes the symbol, data, ticket type and
 * source window, settable populate flags and the ticket operation, and a ResetForTicketPopulate
 * method.
 */
using Client.UI.Data;

namespace Client.UI.Interfaces
{
    public interface ISupportTicketPopulate
    {
        string TicketSymbol { get; }
        bool IsPopulateTicket { get; set; }
        public bool ShowStrikePxMultipleOfHalfOnly { get; set; }
        public ENTicketType TicketType { get; }
        public ENTicketOperations TicketOperation { get; set; }
        public object TicketData { get; }
        public WindowSourceType WindowSourceType { get; }
        public void ResetForTicketPopulate();
    }
}
