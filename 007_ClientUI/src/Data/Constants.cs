namespace Client.UI.Data
{
    /// <summary>
    /// Fixed values of the UI: the option-chain sort choices (also the texts shown for them), the
    /// order statuses offered as filters, and the level II window's default sizes.
    /// </summary>
    public static class Constants
    {
        public const string StrikePxAsc = "Strike Px Asc";
        public const string StrikePxDesc = "Strike Px Desc";
        public const string ExpiryAsc = "Expiry Asc";
        public const string ExpiryDesc = "Expiry Desc";
        public const string StrikePxAscExpiryAsc = "Strike Px Asc, Expiry Asc";
        public const string StrikePxAscExpiryDesc = "Strike Px Asc, Expiry Desc";
        public const string StrikePxDescExpiryAsc = "Strike Px Desc, Expiry Asc";
        public const string StrikePxDescExpiryDesc = "Strike Px Desc, Expiry Desc";
        public const string ExpiryAscStrikePxAsc = "Expiry Asc, Strike Px Asc";
        public const string ExpiryAscStrikePxDesc = "Expiry Asc, Strike Px Desc";
        public const string ExpiryDescStrikePxAsc = "Expiry Desc, Strike Px Asc";
        public const string ExpiryDescStrikePxDesc = "Expiry Desc, Strike Px Desc";

        /// <summary>
        /// Name of the window permission that allows creating orders.
        /// </summary>
        public const string IsOrderCreationAllowed = nameof(IsOrderCreationAllowed);

        /// <summary>
        /// Status text to its display text.
        /// </summary>
        public static Dictionary<string, string> OrderStatusDescriptions => new[]
        {
            OrderStatus.OPEN, OrderStatus.ACTIVE, OrderStatus.FILLED, OrderStatus.CAND, OrderStatus.MANUALCAND, OrderStatus.REJECT, "Expired"
        }.ToDictionary(x => x, x => x);

        public static class LevelIIWindow
        {
            public const double Width = 420;
            public const double Height = 640;
            public const double TnsWindowWidth = 260;
            public const double BumpButtonWidth = 70;
        }
    }
}
