/*
 * Builds and recognises a two-leg vertical put spread. Build makes one leg per contract in the
 * given order, copying each contract's put/call letter, and gives the first leg the full edit
 * permissions. It sets opposite sides on the two legs for the buy or sell variant, then prices
 * buys at the ask and sells at the bid. CheckStrategy accepts two same-expiry put legs with
 * opposite sides, where the second strike is below the first.
 */
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Client.UI.Strategies
{
    public class PutSpreadStrategyBuilder : OptionStrategyBuilder
    {
        public override void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            foreach (var contractData in optionContractsList)
            {
                var c = new ComplexOrder();
                c.LegInfo = new ComplexLegData();
                SetCommonProperties(c, contractData);
                // Any letter other than 'P' is labelled "Call".
                c.LegInfo.PutOrCall = contractData.PutOrCall == 'P' ? "Put" : "Call";
                c.LegInfo.Ratio = 1;

                c.LegInfo.AllowStrikeChange = true;

                optionLegsCollection.Add(c);
            }
                
            // Indexes 0 and 1 require at least two legs; position 0 is the first contract in the
            // caller's order.
            optionLegsCollection[0].LegInfo.AllowQuantityChange = true;
            optionLegsCollection[0].LegInfo.AllowExpiryChange = true;
            optionLegsCollection[0].LegInfo.AllowPutCallChange = true;
            optionLegsCollection[0].LegInfo.AllowRatioChange = false;
            optionLegsCollection[0].LegInfo.AllowStrikeChange = true;
            optionLegsCollection[0].LegInfo.AllowSideChange = true;

            // For any other strategy type the sides stay unset, and the pricing step below leaves
            // those prices as they were.
            if (optionStrategyType == OptionStrategyType.BuyVerticalPut)
            {
                optionLegsCollection[0].LegInfo.SideOpenClose = "1O";
                optionLegsCollection[1].LegInfo.SideOpenClose = "2O";
            }
            else if (optionStrategyType == OptionStrategyType.SellVerticalPut)
            {
                optionLegsCollection[0].LegInfo.SideOpenClose = "2O";
                optionLegsCollection[1].LegInfo.SideOpenClose = "1O";
            }

            // "1O" legs take the ask and "2O" legs the bid, with a missing quote becoming 0; legs
            // with any other side keep their current price.
            optionLegsCollection.ForEach(c => c.LegInfo.Price = c.LegInfo.SideOpenClose == "1O" ? (decimal)c.OptionL1Data.Ask.GetValueOrDefault() : (c.LegInfo.SideOpenClose == "2O" ? (decimal)c.OptionL1Data.Bid.GetValueOrDefault() : c.LegInfo.Price));
        }

        /// <summary>
        /// Returns null unless there are exactly two legs, no equity leg, and both legs share one
        /// expiry date.
        /// </summary>
        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            if ( equityLeg != null || legs == null || legs.Count != 2 || legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() != 2)
                return null;

            var firstLeg = legs.First().LegInfo;
            var secondLeg = legs.Last().LegInfo;

            // A bought put followed by a sold put at a lower strike, for example buying 100 and
            // selling 95, is BuyVerticalPut.
            if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) &&
                UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice < firstLeg.StrikePrice)
            {
                return OptionStrategyType.BuyVerticalPut;
            }
            // The same strikes with the sides swapped, a sold higher put and a bought lower put,
            // give SellVerticalPut.
            if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) &&
                UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice < firstLeg.StrikePrice)
            {
                return OptionStrategyType.SellVerticalPut;
            }

            return null;
        }
    }
}
