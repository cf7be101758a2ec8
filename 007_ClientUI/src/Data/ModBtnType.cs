namespace Client.UI.Data
{
    /// <summary>
    /// String constants naming what a modify button changes: quantity, price or nothing.
    /// </summary>
    public struct ModBtnType
    {
        public const string Qty = "Qty";
        public const string Price = "Price";
        public const string None = "None";
    }
}
