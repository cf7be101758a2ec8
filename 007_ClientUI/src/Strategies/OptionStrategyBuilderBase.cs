/*
 * Shared base for the strategy builders: every builder gets CheckStrategy, and SetCommonProperties
 * fills a new leg from a contract. It copies the contract's symbols, expiry and strike, sets the
 * ticket's default quantity, builds a readable description and attaches L1 option quote data. Two
 * abstract subclasses differ in their Build signature: one builds option legs only, the other also
 * produces a stock leg from a stock quote.
 */
using Client.MktLibBO.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Client.UI.Data;
using Client.UI.Managers;
using Client.Providers.Utilities;
using Client.Global.Extensions;

namespace Client.UI.Strategies
{
    public abstract class OptionStrategyBuilderBase
    {
        public abstract OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null);
        protected L1QuoteData RegisterSymbolForL1OptionMarketData(string activSymbol, string osiSymbol)
        {
            // A request is made when either symbol is present; only when both are null or empty is
            // null returned without a request.
            if (!string.IsNullOrEmpty(activSymbol) || !string.IsNullOrEmpty(osiSymbol))
                return Helper.GetOptionL1QuoteDataFromProvider<L1QuoteData>(activSymbol, osiSymbol, StaticData.Instance.MarketDataAggrementsAccepted);

            return null;
        }
        /// <summary>
        /// complexOrder.LegInfo must already exist, as each builder creates it just before this
        /// call; the quantity comes from the ticket's quantity increment setting.
        /// </summary>
        protected void SetCommonProperties(ComplexOrder complexOrder, OptionSymbolData contractData)
        {
            var contractsDescription = CreateDescription(contractData.OptionSymbol, contractData.Expiry, contractData.StrikePrice, contractData.PutOrCall);

            complexOrder.LegInfo.Symbol = contractData.Symbol;
            complexOrder.LegInfo.OSISymbol = contractData.OSISymbol;
            complexOrder.LegInfo.OptionSymbol = contractData.OptionSymbol;
            complexOrder.LegInfo.ExpiryDate = contractData.Expiry;
            complexOrder.LegInfo.StrikePrice = contractData.StrikePrice;
            complexOrder.LegInfo.OptionDesc = contractsDescription;
            complexOrder.LegInfo.Quantity = Managers.Settings.Instance.ComplexOrderTicketSettings.TicketSettings.QtyIncrement;
            complexOrder.OptionL1Data = RegisterSymbolForL1OptionMarketData(contractData.Symbol, contractData.OSISymbol);
        }

        /// <summary>
        /// The put/call letter 'P' becomes "PUT" and 'C' becomes "CALL"; any other letter leaves
        /// that part empty after the trailing space.
        /// </summary>
        private string CreateDescription(string optSymbol, DateTime expiry, decimal strikePx, char putOrCall)
        {
            return $"{optSymbol} {expiry:MMM d, yyy} {strikePx.ToStrikePriceFormat(false)} {(putOrCall == 'P' ? "PUT" : putOrCall == 'C' ? "CALL" : "")}";
        }
    }
    public abstract class OptionStrategyBuilder : OptionStrategyBuilderBase
    {
        public abstract void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection);
    }

    public abstract class OptionStrategyBuilderWithStockLeg : OptionStrategyBuilderBase
    {
        public abstract void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection, ref ComplexLegData equityLeg, ref L1Quote l1Quote);
    }
}
