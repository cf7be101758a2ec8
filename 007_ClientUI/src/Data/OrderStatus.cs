namespace Client.UI.Data
{
    /// <summary>
    /// Display strings for order status. CAND gives the ordinary "Cancelled" text and MANUALCAND
    /// the separate "Manual Cxl" text.
    /// </summary>
    public struct OrderStatus
    {
        public const string FILLED = "Filled";
        public const string CAND = "Cancelled";
        public const string REJECT = "Rejected";
        public const string OPEN = "Open";
        public const string ACTIVE = "Active";
        public const string MANUALCAND = "Manual Cxl";
    }
}
