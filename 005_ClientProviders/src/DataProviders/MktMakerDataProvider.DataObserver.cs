using System.Dynamic;
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using DynamicData;

namespace Client.Providers.DataProviders
{
    public partial class MktMakerDataProvider
    {
        /// <summary>
        /// Applies one market-maker message to the state, one row per MarketMakerId; a later
        /// message from the same maker updates its row in place. Messages without a
        /// MarketMakerId are ignored.
        /// </summary>
        private void DataObserver(ExpandoObject x, ChangeAwareCache<MarketMakerQuoteData, string> state)
        {
            var marketMakerId = x?.GetValueOrDefault<string>("MarketMakerId");
            if (string.IsNullOrEmpty(marketMakerId))
            {
                return;
            }

            var existing = state.Lookup(marketMakerId);
            var quote = existing.HasValue ? existing.Value : new MarketMakerQuoteData();
            quote.UpdateMarketDataWith(x);
            state.AddOrUpdate(quote, marketMakerId);
        }
    }
}
