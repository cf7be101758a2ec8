namespace Client.UI.Data
{
    /// <summary>
    /// An equity side offered on the complex ticket; the constants are the FIX side codes.
    /// </summary>
    public class OrderSide
    {
        public const string Buy = "1";
        public const string Sell = "2";
        public const string Short = "5";

        public string SideName { get; set; }
        public string SideValue { get; set; }
    }
}
