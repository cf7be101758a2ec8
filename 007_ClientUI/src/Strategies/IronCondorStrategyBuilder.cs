/*
 * Builds four-leg iron condor orders from option contracts, recognises such orders from their
 * legs, and searches an option chain for three strikes that complete one around a selected
 * contract. Build passes the Buy and Sell types to Buy or Sell. Each creates one ComplexOrder per
 * contract in ascending strike order, fills shared fields through SetCommonProperties, sets side
 * and price by whether the strike is a wing, then labels the first two legs Put and the last two
 * Call. CheckStrategy works the other way, matching four same-expiry legs against side, ratio,
 * put/call and strike-order patterns. GetChainDataForIronCondorStrategy does the chain search, and
 * the two Is...Enable methods run it on a worker thread.
 */
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Client.UI.Strategies
{
    // https://www.tastytrade.com/definitions/iron-condor
    public class IronCondorStrategyBuilder : OptionStrategyBuilder
    {
        /// <summary>
        /// Only the four iron condor types do anything; any other type leaves the collection
        /// untouched.
        /// </summary>
        public override void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            if (optionStrategyType == OptionStrategyType.BuyIronCondorCall || optionStrategyType == OptionStrategyType.BuyIronCondorPut)
                Buy(optionContractsList, ref optionLegsCollection);
            else if (optionStrategyType == OptionStrategyType.SellIronCondorCall || optionStrategyType == OptionStrategyType.SellIronCondorPut)
                Sell(optionContractsList, ref optionLegsCollection);
        }

        /// <summary>
        /// The caller must supply at least four contracts, because the labelling after the loop
        /// indexes positions 0 to 3; those positions are the new legs only when the collection
        /// starts empty.
        /// </summary>
        private void Buy(IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            foreach (var contractData in optionContractsList.OrderBy(x => x.StrikePrice))
            {
                var c = new ComplexOrder();
                c.LegInfo = new ComplexLegData();
                SetCommonProperties(c, contractData);
                c.LegInfo.Ratio = 1;

                // Strikes are compared with First() and Last() of the input list as passed, not of
                // the sorted sequence, so the wings are the two ends of the caller's order.
                if (contractData.StrikePrice == optionContractsList.First().StrikePrice ||
                    contractData.StrikePrice == optionContractsList.Last().StrikePrice)
                {
                    // Only the leg matching the first contract's strike gets the full set of edit
                    // permissions; the other wing can only change its strike.
                    if (contractData.StrikePrice == optionContractsList.First().StrikePrice)
                    {
                        c.LegInfo.AllowQuantityChange = true;
                        c.LegInfo.AllowExpiryChange = true;
                        c.LegInfo.AllowPutCallChange = true;
                        c.LegInfo.AllowRatioChange = false;
                        c.LegInfo.AllowStrikeChange = true;
                        c.LegInfo.AllowSideChange = true;
                    }
                    else
                    {
                        c.LegInfo.AllowStrikeChange = true;
                    }
                    // Wings use "1O" and are priced at the ask, and inner legs use "2O" at the
                    // bid; a missing quote becomes 0 through GetValueOrDefault.
                    c.LegInfo.SideOpenClose = "1O";
                    c.LegInfo.Price = (decimal)c.OptionL1Data.Ask.GetValueOrDefault();
                }
                else
                {
                    c.LegInfo.SideOpenClose = "2O";
                    c.LegInfo.Price = (decimal)c.OptionL1Data.Bid.GetValueOrDefault();
                    c.LegInfo.AllowStrikeChange = true;
                }

                optionLegsCollection.Add(c);
            }

            // Put or call is assigned by position rather than from each contract: the two
            // lowest-strike legs become puts and the two highest become calls, which is the layout
            // CheckStrategy expects.
            optionLegsCollection[0].LegInfo.PutOrCall = "Put";
            optionLegsCollection[1].LegInfo.PutOrCall = "Put";
            optionLegsCollection[2].LegInfo.PutOrCall = "Call";
            optionLegsCollection[3].LegInfo.PutOrCall = "Call";
        }

        /// <summary>
        /// Sell is the mirror of Buy: wings are "2O" at the bid and inner legs "1O" at the ask, and
        /// only the leg matching the first contract's strike may change quantity.
        /// </summary>
        private void Sell(IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            foreach (var contractData in optionContractsList.OrderBy(x => x.StrikePrice))
            {
                var c = new ComplexOrder();
                c.LegInfo = new ComplexLegData();
                SetCommonProperties(c, contractData);
                c.LegInfo.AllowRatioChange = false;
                c.LegInfo.Ratio = 1;
                c.LegInfo.AllowQuantityChange = false;

                if (contractData.StrikePrice == optionContractsList.First().StrikePrice ||
                    contractData.StrikePrice == optionContractsList.Last().StrikePrice)
                {
                    if (contractData.StrikePrice == optionContractsList.First().StrikePrice)
                    {
                        c.LegInfo.AllowQuantityChange = true;
                        c.LegInfo.AllowExpiryChange = true;
                        c.LegInfo.AllowPutCallChange = true;
                        // Unlike in Buy, this leg may also change its ratio.
                        c.LegInfo.AllowRatioChange = true;
                        c.LegInfo.AllowStrikeChange = true;
                        c.LegInfo.AllowSideChange = true;
                    }
                    else
                    {
                        c.LegInfo.AllowStrikeChange = true;
                    }
                    c.LegInfo.SideOpenClose = "2O";
                    c.LegInfo.Price = (decimal)c.OptionL1Data.Bid.GetValueOrDefault();
                }
                else
                {
                    c.LegInfo.SideOpenClose = "1O";
                    c.LegInfo.Price = (decimal)c.OptionL1Data.Ask.GetValueOrDefault();
                    c.LegInfo.AllowStrikeChange = true;
                }

                optionLegsCollection.Add(c);
            }

            optionLegsCollection[0].LegInfo.PutOrCall = "Put";
            optionLegsCollection[1].LegInfo.PutOrCall = "Put";
            optionLegsCollection[2].LegInfo.PutOrCall = "Call";
            optionLegsCollection[3].LegInfo.PutOrCall = "Call";
        }

        /// <summary>
        /// Returns null unless there are exactly four option legs, no equity leg, and all four legs
        /// share one expiry date.
        /// </summary>
        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            // GroupBy keeps first-seen order, so First() is the group for legs[0]'s date, and a
            // count of 4 means every leg shares it; dates D, D, D, E give 3 and fail.
            if (equityLeg != null || legs == null || legs.Count != 4 || legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() != 4)
                return null;

            var firstLeg = legs[0].LegInfo;
            var secondLeg = legs[1].LegInfo;
            var thirdLeg = legs[2].LegInfo;
            var fourthLeg = legs[3].LegInfo;

            // Both wing widths must match: strikes 90, 95, 105, 110 give 5 and 5 and pass, while
            // 90, 95, 105, 115 give 5 against 10 and return null.
            if (secondLeg.StrikePrice - firstLeg.StrikePrice != fourthLeg.StrikePrice - thirdLeg.StrikePrice)
                return null;

            // A bought lower put, a sold higher put, a sold lower call and a bought higher call,
            // each with ratio 1 and strictly rising strikes, give BuyIronCondorCall.
            if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) &&
                UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice > firstLeg.StrikePrice &&
                UIHelper.IsSellOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsCall(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice &&
                UIHelper.IsBuyOptionSide(fourthLeg.SideOpenClose) && fourthLeg.Ratio == 1 && UIHelper.IsCall(fourthLeg.PutOrCall) && fourthLeg.StrikePrice > thirdLeg.StrikePrice)
            {
                return OptionStrategyType.BuyIronCondorCall;
            }
            // Reversed sides, with the wings sold and the inner legs bought, give
            // SellIronCondorCall.
            if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) &&
                UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice > firstLeg.StrikePrice &&
                UIHelper.IsBuyOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsCall(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice &&
                UIHelper.IsSellOptionSide(fourthLeg.SideOpenClose) && fourthLeg.Ratio == 1 && UIHelper.IsCall(fourthLeg.PutOrCall) && fourthLeg.StrikePrice > thirdLeg.StrikePrice)
            {
                return OptionStrategyType.SellIronCondorCall;
            }

            if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) &&
                UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice > firstLeg.StrikePrice &&
                UIHelper.IsSellOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsCall(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice &&
                UIHelper.IsBuyOptionSide(fourthLeg.SideOpenClose) && fourthLeg.Ratio == 1 && UIHelper.IsCall(fourthLeg.PutOrCall) && fourthLeg.StrikePrice > thirdLeg.StrikePrice)
            {
                return OptionStrategyType.BuyIronCondorPut;
            }
            if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) &&
                UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice > firstLeg.StrikePrice &&
                UIHelper.IsBuyOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsCall(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice &&
                UIHelper.IsSellOptionSide(fourthLeg.SideOpenClose) && fourthLeg.Ratio == 1 && UIHelper.IsCall(fourthLeg.PutOrCall) && fourthLeg.StrikePrice > thirdLeg.StrikePrice)
            {
                return OptionStrategyType.SellIronCondorPut;
            }

            // Any other mix of sides, ratios, put/call labels or strike order is not treated as an
            // iron condor.
            return null;
        }

        /// <summary>
        /// Returns three chain rows that form equal-width wings with the selected strike in its
        /// expiry. It returns an empty sequence if either input is null, the selection is at the
        /// money, or no match is found.
        /// </summary>
        public static IEnumerable<OptionChainData> GetChainDataForIronCondorStrategy(ObservableCollectionExtended<OptionChainData> dataSourceFull, OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly, OptionStrategyType strategyType)
        {
            if (selectedContract == null || dataSourceFull == null || selectedContract.OptionChainData.IsATM)
                return Enumerable.Empty<OptionChainData>();

            // With the flag on, only strikes that are whole multiples of 0.5 are kept; 100.5 stays
            // and 100.25 is dropped.
            var source = showStrikePxMultipleOfHalfOnly ? dataSourceFull.Where(x => x.StrikePrice % 0.5m == decimal.Zero).ToList() : dataSourceFull.ToList();

            var expiry = selectedContract.OptionChainData.Expiry;
            var selectedStrikePrice = selectedContract.OptionChainData.StrikePrice;

            if (source.Count == 0)
                return Enumerable.Empty<OptionChainData>();

            // left holds lower strikes nearest first and right holds higher strikes nearest first,
            // both limited to the selected contract's expiry date.
            var left = source.Where(x => x.Expiry.Date == expiry.Date && x.StrikePrice < selectedStrikePrice).OrderByDescending(x => x.StrikePrice).ToList();
            var right = source.Where(x => x.Expiry.Date == expiry.Date && x.StrikePrice > selectedStrikePrice).OrderBy(x => x.StrikePrice).ToList();

            // For the put variants the selected strike is the second leg: one lower strike is the
            // outer put, and two higher strikes are the call pair.
            if (strategyType == OptionStrategyType.BuyIronCondorPut || strategyType == OptionStrategyType.SellIronCondorPut)
            {
                if (left.Count < 1 || right.Count < 2)
                    return Enumerable.Empty<OptionChainData>();

                // Tries outer puts from nearest outward, then each inner call, looking for an
                // outer call that far above it. For selected 100, left [95, 90] and right [105,
                // 110, 115], the width is 5, center 105 pairs with 110, and 95, 105, 110 is
                // returned.
                for (int i = 0; i < left.Count; i++)
                {
                    var leftMostStrikePx = left[i];

                    for (int j = 0; j < right.Count; j++)
                    {
                        var center = right[j];
                        // The highest right strike has nothing above it, so it cannot be a center.
                        if (j + 1 == right.Count)
                            break;

                        for (int k = j + 1; k < right.Count; k++)
                        {
                            var rightMost = right[k];
                            if (rightMost.StrikePrice - center.StrikePrice == selectedStrikePrice - leftMostStrikePx.StrikePrice)
                                return new List<OptionChainData> { leftMostStrikePx, center, rightMost };
                            // right is ascending, so once the gap exceeds the target width, later
                            // k values only widen it.
                            if (rightMost.StrikePrice - center.StrikePrice > selectedStrikePrice - leftMostStrikePx.StrikePrice)
                                break; // no point iterating further
                        }
                    }
                }
            }
            else if (strategyType == OptionStrategyType.BuyIronCondorCall || strategyType == OptionStrategyType.SellIronCondorCall)
            {
                // For the call variants the selected strike is the third leg: one higher strike is
                // the outer call, and two lower strikes form the put pair.
                if (left.Count < 2 || right.Count < 1)
                    return Enumerable.Empty<OptionChainData>();

                
                // The same search, mirrored. For selected 100, right [105] and left [95, 90], the
                // width is 5, center 95 pairs with leftMost 90, and 90, 95, 105 is returned.
                for (int i = 0; i < right.Count; ++i)
                {
                    var rightMostStrikePx = right[i];

                    for (int j = 0; j < left.Count; j++)
                    {
                        var center = left[j];
                        if (j + 1 == left.Count)
                            break;

                        for (int k = j + 1; k < left.Count; k++)
                        {
                            var leftMost = left[k];
                            // The result is listed lowest strike first, as in the put branch.
                            if (center.StrikePrice - leftMost.StrikePrice == rightMostStrikePx.StrikePrice - selectedStrikePrice )
                                return new List<OptionChainData> { leftMost, center, rightMostStrikePx };
                            // left is descending, so the gap only grows as k increases.
                            if (center.StrikePrice - leftMost.StrikePrice > rightMostStrikePx.StrikePrice - selectedStrikePrice)
                                break; // no point iterating further
                        }
                    }
                }
            }

            // Also reached for strategy types that are not iron condors.
            return Enumerable.Empty<OptionChainData>();
        }

        /// <summary>
        /// Runs the put-variant search on the thread pool and reports true only when it found three
        /// strikes. Buy and Sell take the same branch, so BuyIronCondorPut stands for both.
        /// </summary>
        public static Task<bool> IsPutIronCondorEnable(ObservableCollectionExtended<OptionChainData> dataSourceFull, OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly)
        {
            return Task.Run(() => GetChainDataForIronCondorStrategy(dataSourceFull, selectedContract, showStrikePxMultipleOfHalfOnly, OptionStrategyType.BuyIronCondorPut).Count() == 3);
        }

        /// <summary>
        /// Call-variant counterpart of IsPutIronCondorEnable, searching with the selected strike as
        /// the third leg.
        /// </summary>
        public static Task<bool> IsCallIronCondorEnable(ObservableCollectionExtended<OptionChainData> dataSourceFull, OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly)
        {
            return Task.Run(() => GetChainDataForIronCondorStrategy(dataSourceFull, selectedContract, showStrikePxMultipleOfHalfOnly, OptionStrategyType.BuyIronCondorCall).Count() == 3);
        }
    }
}
