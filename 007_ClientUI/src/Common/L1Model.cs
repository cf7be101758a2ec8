namespace Client.Common.Data.RealTime
{
    /// <summary>
    /// The level I row's fields by name, as the column arrangement knows them.
    /// </summary>
    public class L1Model
    {
        public string Symbol { get; set; }
        public string TradingStatus { get; set; }
        public decimal DisplayLast { get; set; }
        public decimal Changes { get; set; }
        public long BidQuantity { get; set; }
        public decimal Bid { get; set; }
        public decimal Ask { get; set; }
        public long AskQuantity { get; set; }
        public long Volume { get; set; }
        public decimal DisplayLow { get; set; }
        public decimal DisplayHigh { get; set; }
        public long DisplayCumulativeVolume { get; set; }
        public decimal Close { get; set; }
    }
}
