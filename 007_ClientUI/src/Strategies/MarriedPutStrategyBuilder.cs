/*
 * Builds and recognises a married put: one option leg per supplied contract, forced to put with
 * ratio 1, plus an equity leg with ratio 100. Build creates the legs with SetCommonProperties and
 * sets each one to buy at the ask. For SellMarriedPut it then moves the first option leg and the
 * stock leg to the sell side at the bid. CheckStrategy accepts exactly one option leg together
 * with an equity leg on the matching side.
 */
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Client.UI.Strategies
{
    public class MarriedPutStrategyBuilder : OptionStrategyBuilderWithStockLeg
    {
        public override void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection, ref ComplexLegData equityLeg, ref L1Quote l1Quote)
        {
            foreach (var contractData in optionContractsList)
            {
                var c = new ComplexOrder();
                c.LegInfo = new ComplexLegData();
                SetCommonProperties(c, contractData);
                // The leg is labelled "Put" whatever the contract's own put/call letter is.
                c.LegInfo.PutOrCall = "Put";
                c.LegInfo.Ratio = 1;
                c.LegInfo.Price = (decimal)c.OptionL1Data.Ask.GetValueOrDefault();
                c.LegInfo.SideOpenClose = "1O";

                c.LegInfo.AllowQuantityChange = true;
                c.LegInfo.AllowExpiryChange = true;
                c.LegInfo.AllowRatioChange = false;
                c.LegInfo.AllowStrikeChange = true;
                c.LegInfo.AllowSideChange = true;

                optionLegsCollection.Add(c);
            }

            // The equity leg replaces whatever the caller passed in; it starts on side "1" at the
            // stock quote's ask.
            equityLeg = new ComplexLegData()
            {
                IsEquityLeg = true,
                Side = "1",
                Ratio = 100,
                PutOrCall = "Put",
                AllowRatioChange = false,
                AllowQuantityChange = false,
                Price = (decimal)l1Quote.Ask
            };

            // Stock quantity follows the first option leg: a leg quantity of 2 gives 2 × 100 = 200
            // shares. Index 0 requires at least one leg in the collection.
            equityLeg.Quantity = optionLegsCollection[0].LegInfo.Quantity * equityLeg.Ratio;

            // Only the first option leg is switched; any further legs keep the buy side and ask
            // price.
            if (optionStrategyType == OptionStrategyType.SellMarriedPut)
            {
                optionLegsCollection[0].LegInfo.SideOpenClose = "2O";
                optionLegsCollection[0].LegInfo.Price = (decimal)optionLegsCollection[0].OptionL1Data.Bid.GetValueOrDefault();
                equityLeg.Side = "2";
                equityLeg.Price = (decimal)l1Quote.Bid;
            }
        }

        /// <summary>
        /// Returns null unless there is exactly one option leg and an equity leg. A buy option with
        /// buy stock gives BuyMarriedPut, both on the sell side give SellMarriedPut, and mixed
        /// sides give null.
        /// </summary>
        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            if (legs == null || legs.Count != 1 || equityLeg == null)
                return null;

            var leg = legs.First().LegInfo;
            if (UIHelper.IsBuyOptionSide(leg.SideOpenClose) && UIHelper.IsBuyEquitySide(equityLeg.Side) && leg.Ratio == 1 && equityLeg.Ratio == 100 && UIHelper.IsPut(leg.PutOrCall))
                return OptionStrategyType.BuyMarriedPut;
            if (UIHelper.IsSellOptionSide(leg.SideOpenClose) && UIHelper.IsSellEquitySide(equityLeg.Side) && leg.Ratio == 1 && equityLeg.Ratio == 100 && UIHelper.IsPut(leg.PutOrCall))
                return OptionStrategyType.SellMarriedPut;

            return null;
        }
    }
}
