/*
 * A record that combines one trade-and-sales entry with the bid and ask of a level-1 quote. The
 * two-argument constructor copies six display fields from the trade data and only Bid and Ask from
 * the quote. The parameterless constructor leaves every property null.
 */
using System;
using Client.MktLibBO.BusinessObjects;

namespace Client.UI.Data
{
    public record TradeAndSaleDTO
    {
        public TradeAndSaleDTO() { }
        /// <summary>
        /// Both arguments are read directly, so neither may be null.
        /// </summary>
        public TradeAndSaleDTO(TradeAndSalesData tradeAndSalesData, L1QuoteData quoteData)
        {
            Ask = quoteData.Ask;
            Bid = quoteData.Bid;
            ChangeTrend = tradeAndSalesData.ChangeTrend;
            DisplayLast = tradeAndSalesData.DisplayLast;
            DisplayLastSize = tradeAndSalesData.DisplayLastSize;
            DisplayTradeCondition = tradeAndSalesData.DisplayTradeCondition;
            DisplayTradeExchange = tradeAndSalesData.DisplayTradeExchange;
            DisplayTradeTime = tradeAndSalesData.DisplayTradeTime;
        }

        /// <summary>
        /// Every value member is nullable, so missing data stays null rather than becoming zero.
        /// </summary>
        public DataTrend? ChangeTrend { get; set; }
        public string DisplayTradeCondition { get; set; }
        public string DisplayTradeExchange { get; set; }
        public long? DisplayLastSize { get; set; }
        public double? DisplayLast { get; set; }
        public TimeSpan? DisplayTradeTime { get; set; }
        public double? Bid { get; set; }
        public double? Ask { get; set; }
    }
}
