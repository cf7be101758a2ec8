/*
 * Builds and recognises the two-leg straddle: a call and a put at one strike and one expiry,
 * either both bought or both sold. Build turns two chosen contracts into two ComplexOrder legs and
 * appends them to the caller's collection. The strategy type decides which contract goes first,
 * the side string, and whether each price comes from the ask or the bid. CheckStrategy runs the
 * reverse test on existing legs and returns the matching type, or null.
 */
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Client.UI.Strategies
{
    public class StraddleStrategyBuilder : OptionStrategyBuilder
    {
        public override void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContracts, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            // Needs at least two contracts, because indexes 0 and 1 are read below; fewer than two
            // throws.
            List<OptionSymbolData> contractsList = optionContracts.ToList();
            var firstOptionChainSymbolData = contractsList.ToList()[0] ;
            var secondOptionChainSymbolData = contractsList.ToList()[1];

            //Leg1
            var newOptionOrderLeg1 = new ComplexOrder();
            newOptionOrderLeg1.LegInfo = new ComplexLegData();
            // For the Call types, leg 1 takes the first contract and is labelled Call. For the Put
            // types, leg 1 takes the second contract and is labelled Put. For example,
            // BuyStraddlePut gives leg 1 as the second contract (Put) and leg 2 as the first
            // contract (Call).
            if(optionStrategyType == OptionStrategyType.SellStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddleCall)
            {
                SetCommonProperties(newOptionOrderLeg1, firstOptionChainSymbolData);
            }
            else
            {
                SetCommonProperties(newOptionOrderLeg1, secondOptionChainSymbolData);
            }
            newOptionOrderLeg1.LegInfo.PutOrCall = optionStrategyType == OptionStrategyType.SellStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddleCall ? "Call" : "Put";
            newOptionOrderLeg1.LegInfo.Ratio = 1;
            newOptionOrderLeg1.LegInfo.SideOpenClose = optionStrategyType == OptionStrategyType.BuyStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddlePut ? "1O" : "2O";
            // Buy types get side "1O" and the ask; sell types get "2O" and the bid. A missing
            // quote becomes 0 through GetValueOrDefault. OptionL1Data is read only after
            // SetCommonProperties has run on this leg.
            newOptionOrderLeg1.LegInfo.Price = optionStrategyType == OptionStrategyType.BuyStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddlePut ? (decimal)newOptionOrderLeg1.OptionL1Data.Ask.GetValueOrDefault() : (decimal)newOptionOrderLeg1.OptionL1Data.Bid.GetValueOrDefault();

            // Only leg 1 gets the full set of permission flags, and its ratio stays locked at 1.
            newOptionOrderLeg1.LegInfo.AllowQuantityChange = true;
            newOptionOrderLeg1.LegInfo.AllowExpiryChange = true;
            newOptionOrderLeg1.LegInfo.AllowRatioChange = false;
            newOptionOrderLeg1.LegInfo.AllowStrikeChange = true;
            newOptionOrderLeg1.LegInfo.AllowSideChange = true;

            optionLegsCollection.Add(newOptionOrderLeg1);

            //Leg2
            var newOptionOrderLeg2 = new ComplexOrder();
            newOptionOrderLeg2.LegInfo = new ComplexLegData();
            if(optionStrategyType == OptionStrategyType.SellStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddleCall)
            {
                SetCommonProperties(newOptionOrderLeg2, secondOptionChainSymbolData);
            }
            else
            {
                SetCommonProperties(newOptionOrderLeg2, firstOptionChainSymbolData);
            }
            newOptionOrderLeg2.LegInfo.PutOrCall = optionStrategyType == OptionStrategyType.SellStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddleCall ? "Put" : "Call";
            newOptionOrderLeg2.LegInfo.Ratio = 1;
            newOptionOrderLeg2.LegInfo.SideOpenClose = optionStrategyType == OptionStrategyType.BuyStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddlePut ? "1O" : "2O";
            newOptionOrderLeg2.LegInfo.Price = optionStrategyType == OptionStrategyType.BuyStraddleCall || optionStrategyType == OptionStrategyType.BuyStraddlePut ? (decimal)newOptionOrderLeg2.OptionL1Data.Ask.GetValueOrDefault() : (decimal)newOptionOrderLeg2.OptionL1Data.Bid.GetValueOrDefault();
            // Leg 2 sets only this flag; its other Allow flags keep whatever a new ComplexLegData
            // starts with.
            newOptionOrderLeg2.LegInfo.AllowStrikeChange = false;

            optionLegsCollection.Add(newOptionOrderLeg2);
        }

        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            // Returns null for an equity leg, a null list, or any count other than two. Both legs
            // must also fall in the first expiry-date group, which means they share one expiry
            // date, with the time of day ignored.
            if (equityLeg != null || legs == null || legs.Count != 2 ||
                legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() != 2)
                return null;

            var leg1 = legs.First().LegInfo;
            var leg2 = legs.Last().LegInfo;

            // Leg order decides the type: call then put gives the Call variants, put then call
            // gives the Put variants, and the strikes must be equal. For example, leg 1 sell call
            // 100 with leg 2 sell put 100 returns SellStraddleCall. A buy paired with a sell, or
            // any ratio other than 1, returns null.
            if (UIHelper.IsBuyOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsCall(leg1.PutOrCall) &&
                UIHelper.IsBuyOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsPut(leg2.PutOrCall) &&
                leg2.StrikePrice == leg1.StrikePrice)
            {
                return OptionStrategyType.BuyStraddleCall;
            }
            else if (UIHelper.IsSellOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsCall(leg1.PutOrCall) &&
                UIHelper.IsSellOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsPut(leg2.PutOrCall) &&
                leg2.StrikePrice == leg1.StrikePrice)
            {
                return OptionStrategyType.SellStraddleCall;
            }
            else if (UIHelper.IsBuyOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsPut(leg1.PutOrCall) &&
                UIHelper.IsBuyOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsCall(leg2.PutOrCall) &&
                leg2.StrikePrice == leg1.StrikePrice)
            {
                return OptionStrategyType.BuyStraddlePut;
            }
            else if (UIHelper.IsSellOptionSide(leg1.SideOpenClose) && leg1.Ratio == 1 && UIHelper.IsPut(leg1.PutOrCall) &&
                UIHelper.IsSellOptionSide(leg2.SideOpenClose) && leg2.Ratio == 1 && UIHelper.IsCall(leg2.PutOrCall) &&
                leg2.StrikePrice == leg1.StrikePrice)
            {
                return OptionStrategyType.SellStraddlePut;
            }
            else
                return null;
        }
    }
}
