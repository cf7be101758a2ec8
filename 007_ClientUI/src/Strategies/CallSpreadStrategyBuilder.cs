/*
 * Turns two option contracts into a two-leg call spread and recognises such a spread among
 * existing legs. Build makes legs from the first two contracts in the order given, choosing side
 * codes and quote prices from the strategy type. CheckStrategy accepts only two same-expiry call
 * legs whose second strike is above the first, so callers must pass contracts in rising strike
 * order for the two methods to agree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;

namespace Client.UI.Strategies
{
    public class CallSpreadStrategyBuilder : OptionStrategyBuilder
    {
        public override void Build(OptionStrategyType optionStrategyType,
            IEnumerable<OptionSymbolData> optionContracts,
            ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            var optionContractsList = optionContracts.ToList();

            #region BuyLeg

            // Needs at least two contracts: index 0 becomes the first leg and index 1 the second,
            // so the caller decides which strike is which.
            var optionContract = optionContractsList.ToList()[0];

            var buyLeg = new ComplexOrder
            {
                LegInfo = new ComplexLegData()
            };

            SetCommonProperties(buyLeg, optionContract);

            buyLeg.LegInfo.PutOrCall = "Call";
            buyLeg.LegInfo.Ratio = 1;
            // For BuyVerticalCall the first leg gets "1O" and the ask price; for any other type it
            // gets "2O" and the bid. The second leg always takes the opposite pair.
            buyLeg.LegInfo.SideOpenClose = optionStrategyType == OptionStrategyType.BuyVerticalCall ? "1O" : "2O";
            buyLeg.LegInfo.Price = (decimal)(optionStrategyType == OptionStrategyType.BuyVerticalCall
                ? buyLeg.OptionL1Data.Ask.GetValueOrDefault()
                : buyLeg.OptionL1Data.Bid.GetValueOrDefault());

            buyLeg.LegInfo.AllowQuantityChange = true;
            buyLeg.LegInfo.AllowExpiryChange = true;
            buyLeg.LegInfo.AllowPutCallChange = true;
            // The first leg carries the edit permissions for the spread: everything except the
            // ratio, which stays at 1 so CheckStrategy keeps matching.
            buyLeg.LegInfo.AllowRatioChange = false;
            buyLeg.LegInfo.AllowStrikeChange = true;
            buyLeg.LegInfo.AllowSideChange = true;

            optionLegsCollection.Add(buyLeg);

            #endregion

            #region SellLeg

            optionContract = optionContractsList.ToList()[1];

            var sellLeg = new ComplexOrder
            {
                LegInfo = new ComplexLegData()
            };

            SetCommonProperties(sellLeg, optionContract);

            sellLeg.LegInfo.PutOrCall = "Call";
            sellLeg.LegInfo.Ratio = 1;
            sellLeg.LegInfo.SideOpenClose = optionStrategyType == OptionStrategyType.BuyVerticalCall ? "2O" : "1O";
            sellLeg.LegInfo.Price = (decimal)(optionStrategyType == OptionStrategyType.BuyVerticalCall
                ? sellLeg.OptionL1Data.Bid.GetValueOrDefault()
                : sellLeg.OptionL1Data.Ask.GetValueOrDefault());

            // On the second leg, strike editing is the only permission set here.
            sellLeg.LegInfo.AllowStrikeChange = true;

            optionLegsCollection.Add(sellLeg);

            #endregion
        }

        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            // Returns null if there is an equity leg, if the count is not two, or if the expiry
            // dates differ. Grouping by date and counting the first group gives 2 only when both
            // dates match.
            if (equityLeg != null || legs == null || legs.Count != 2 ||
                legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() !=
                2) return null;
            var l1 = legs.First().LegInfo;
            var l2 = legs.Last().LegInfo;

            // Order matters: buy 100 call then sell 105 call gives BuyVerticalCall, and sell 100
            // then buy 105 gives SellVerticalCall. A strike that does not rise returns null.
            if ((UIHelper.IsBuyOptionSide(l1.SideOpenClose)) && l1.Ratio == 1 && UIHelper.IsCall(l1.PutOrCall) &&
                (UIHelper.IsSellOptionSide(l2.SideOpenClose)) && l2.Ratio == 1 && UIHelper.IsCall(l2.PutOrCall) &&
                l2.StrikePrice > l1.StrikePrice)
            {
                return OptionStrategyType.BuyVerticalCall;
            }

            if ((UIHelper.IsSellOptionSide(l1.SideOpenClose)) && l1.Ratio == 1 && UIHelper.IsCall(l1.PutOrCall) &&
                UIHelper.IsBuyOptionSide(l2.SideOpenClose) && l2.Ratio == 1 && UIHelper.IsCall(l2.PutOrCall) &&
                l2.StrikePrice > l1.StrikePrice)
            {
                return OptionStrategyType.SellVerticalCall;
            }

            return null;
        }
    }
}
