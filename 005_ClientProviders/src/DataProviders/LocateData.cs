namespace Client.Providers.DataProviders
{
    /// <summary>
    /// The locate attached to a position row: the symbol whose quantity may be borrowed.
    /// </summary>
    public class LocateData
    {
        public LocateData(string qtyToBorrowSymbol)
        {
            QtyToBorrowSymbol = qtyToBorrowSymbol;
        }

        public string QtyToBorrowSymbol { get; }
    }
}
