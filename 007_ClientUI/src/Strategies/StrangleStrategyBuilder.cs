/*
 * Builds and recognises the strangle: a call and a put at different strikes with one expiry,
 * either both bought or both sold. Build makes one leg per supplied contract in input order. It
 * then sets the sides of the first two legs from the strategy type and prices every leg from its
 * side. CheckStrategy tests two existing legs and returns the strangle type that fits, or null.
 */
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System;

namespace Client.UI.Strategies
{
    public class StrangleStrategyBuilder : OptionStrategyBuilder
    {
        public override void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            foreach (var optionContract in optionContractsList)
            {
                var newOptionOrder = new ComplexOrder();
                newOptionOrder.LegInfo = new ComplexLegData();
                SetCommonProperties(newOptionOrder, optionContract);
                // The contract's type character maps 'P' to "Put"; any other character becomes
                // "Call".
                newOptionOrder.LegInfo.PutOrCall = optionContract.PutOrCall == 'P' ? "Put" : "Call";
                newOptionOrder.LegInfo.Ratio = 1;
                newOptionOrder.LegInfo.AllowStrikeChange = true;
                optionLegsCollection.Add(newOptionOrder);
            }

            // Indexes 0 and 1 are positions in the whole collection, so at least two legs must be
            // present, and the collection is taken to hold no earlier legs.
            optionLegsCollection[0].LegInfo.AllowQuantityChange = true;
            optionLegsCollection[0].LegInfo.AllowExpiryChange = true;
            optionLegsCollection[0].LegInfo.AllowRatioChange = false;
            optionLegsCollection[0].LegInfo.AllowStrikeChange = true;
            optionLegsCollection[0].LegInfo.AllowSideChange = true;               

            // Buy types set both legs to "1O" and sell types set both to "2O"; any other type
            // leaves the sides as they were.
            switch (optionStrategyType)
            {
                case OptionStrategyType.BuyStrangleCall:
                case OptionStrategyType.BuyStranglePut:
                    optionLegsCollection[0].LegInfo.SideOpenClose = "1O";
                    optionLegsCollection[1].LegInfo.SideOpenClose = "1O";
                    break;
                case OptionStrategyType.SellStrangleCall:
                case OptionStrategyType.SellStranglePut:
                    optionLegsCollection[0].LegInfo.SideOpenClose = "2O";
                    optionLegsCollection[1].LegInfo.SideOpenClose = "2O";
                    break;
                         
            }

			// Legs with side "1O" take the ask and legs with "2O" take the bid, with 0 when the
			// quote is missing. Any other side keeps its existing price, which includes legs past
			// the second.
			optionLegsCollection.ForEach(c => c.LegInfo.Price = c.LegInfo.SideOpenClose == "1O" ?
		                                                 (decimal)c.OptionL1Data.Ask.GetValueOrDefault() : c.LegInfo.SideOpenClose == "2O" ?
		                                                 (decimal)c.OptionL1Data.Bid.GetValueOrDefault() : c.LegInfo.Price);
        }

        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            // Same gate as the straddle check: no equity leg, exactly two legs, and one shared
            // expiry date.
            if (equityLeg != null || legs == null || legs.Count != 2 || legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() != 2)
                return null;

            var leg1 = legs.First().LegInfo;
            var leg2 = legs.Last().LegInfo;

            // Call-first pairs need the put strike below the call strike; put-first pairs need the
            // call strike above the put strike. For example, leg 1 buy put 90 with leg 2 buy call
            // 110 gives BuyStranglePut. Equal strikes give null.
            if (UIHelper.IsBuyOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsCall(leg1.PutOrCall) &&
                UIHelper.IsBuyOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsPut(leg2.PutOrCall) &&
                leg2.StrikePrice < leg1.StrikePrice)
            {
                return OptionStrategyType.BuyStrangleCall;
            }
            else if (UIHelper.IsSellOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsCall(leg1.PutOrCall) &&
                UIHelper.IsSellOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsPut(leg2.PutOrCall) &&
                leg2.StrikePrice < leg1.StrikePrice)
            {
                return OptionStrategyType.SellStrangleCall;
            }
            else if (UIHelper.IsBuyOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsPut(leg1.PutOrCall) &&
                    UIHelper.IsBuyOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsCall(leg2.PutOrCall) &&
                    leg2.StrikePrice > leg1.StrikePrice)
            {
                return OptionStrategyType.BuyStranglePut;
            }
            else if (UIHelper.IsSellOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsPut(leg1.PutOrCall) &&
                    UIHelper.IsSellOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsCall(leg2.PutOrCall) &&
                    leg2.StrikePrice > leg1.StrikePrice)
            {
                return OptionStrategyType.SellStranglePut;
            }
            else
                return null; 
        }
    }
}
