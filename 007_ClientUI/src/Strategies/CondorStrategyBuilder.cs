/*
 * Builds four-leg condors from chosen contracts, recognises condors among existing legs, and
 * searches an option chain for the three strikes that complete a condor around a selected
 * contract. Build routes buy and sell types to Buy or Sell, which differ only in which legs get
 * which side code and quote price. GetChainDataForCondorStrategy looks for strikes with equal
 * outer widths, the same rule CheckStrategy enforces. The two Is...Enable methods run that search
 * off the calling thread to report whether a condor can be offered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using DynamicData.Binding;

namespace Client.UI.Strategies
{
    public class CondorStrategyBuilder : OptionStrategyBuilder
    {
        public override void Build(OptionStrategyType optionStrategyType,
            IEnumerable<OptionSymbolData> optionContractsList,
            ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            // Any type other than the four condor types adds no legs.
            if (optionStrategyType == OptionStrategyType.BuyCondorPut ||
                optionStrategyType == OptionStrategyType.BuyCondorCall)
            {
                Buy(optionContractsList, ref optionLegsCollection);
                return;
            }

            if (optionStrategyType == OptionStrategyType.SellCondorPut ||
                optionStrategyType == OptionStrategyType.SellCondorCall)
            {
                Sell(optionContractsList, ref optionLegsCollection);
            }
        }

        private void Buy(IEnumerable<OptionSymbolData> optionContractsList,
            ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            // Each contract becomes one ratio-1 leg. The contract's own flag sets put or call: 'P'
            // gives Put and any other value gives Call.
            foreach (var optionContract in optionContractsList)
            {
                var complexOrder = new ComplexOrder
                {
                    LegInfo = new ComplexLegData()
                };
                SetCommonProperties(complexOrder, optionContract);

                complexOrder.LegInfo.Ratio = 1;
                complexOrder.LegInfo.PutOrCall = optionContract.PutOrCall == 'P' ? "Put" : "Call";

                // Outer legs are found by comparing strike values with the first and last
                // contracts. With strikes 90, 95, 105, 110, the 90 and 110 legs get "1O" at the
                // ask, and 95 and 105 get "2O" at the bid. Any contract that shares an outer
                // strike is treated as outer too.
                if (optionContract.StrikePrice == optionContractsList.First().StrikePrice ||
                    optionContract.StrikePrice == optionContractsList.Last().StrikePrice)
                {
                    // Only the leg at the first strike gets the full set of edit permissions, with
                    // the ratio locked. The other legs only allow strike changes.
                    if (optionContract.StrikePrice == optionContractsList.First().StrikePrice)
                    {
                        complexOrder.LegInfo.AllowQuantityChange = true;
                        complexOrder.LegInfo.AllowExpiryChange = true;
                        complexOrder.LegInfo.AllowPutCallChange = true;
                        complexOrder.LegInfo.AllowRatioChange = false;
                        complexOrder.LegInfo.AllowStrikeChange = true;
                        complexOrder.LegInfo.AllowSideChange = true;
                    }
                    else
                    {
                        complexOrder.LegInfo.AllowStrikeChange = true;
                    }

                    complexOrder.LegInfo.SideOpenClose = "1O";
                    complexOrder.LegInfo.Price = (decimal)complexOrder.OptionL1Data.Ask.GetValueOrDefault();
                }
                else
                {
                    complexOrder.LegInfo.SideOpenClose = "2O";
                    complexOrder.LegInfo.Price = (decimal)complexOrder.OptionL1Data.Bid.GetValueOrDefault();
                    complexOrder.LegInfo.AllowStrikeChange = true;
                }

                optionLegsCollection.Add(complexOrder);
            }
        }

        private void Sell(IEnumerable<OptionSymbolData> optionContractsList,
            ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            // Mirrors Buy with codes and prices swapped: outer strikes get "2O" at the bid and
            // inner strikes get "1O" at the ask.
            foreach (var optionContract in optionContractsList)
            {
                var complexOrder = new ComplexOrder
                {
                    LegInfo = new ComplexLegData()
                };
                SetCommonProperties(complexOrder, optionContract);

                complexOrder.LegInfo.Ratio = 1;
                complexOrder.LegInfo.PutOrCall = optionContract.PutOrCall == 'P' ? "Put" : "Call";

                if (optionContract.StrikePrice == optionContractsList.First().StrikePrice ||
                    optionContract.StrikePrice == optionContractsList.Last().StrikePrice)
                {
                    if (optionContract.StrikePrice == optionContractsList.First().StrikePrice)
                    {
                        complexOrder.LegInfo.AllowQuantityChange = true;
                        complexOrder.LegInfo.AllowExpiryChange = true;
                        complexOrder.LegInfo.AllowPutCallChange = true;
                        complexOrder.LegInfo.AllowRatioChange = false;
                        complexOrder.LegInfo.AllowStrikeChange = true;
                        complexOrder.LegInfo.AllowSideChange = true;
                    }
                    else
                    {
                        complexOrder.LegInfo.AllowStrikeChange = true;
                    }

                    complexOrder.LegInfo.SideOpenClose = "2O";
                    complexOrder.LegInfo.Price = (decimal)complexOrder.OptionL1Data.Bid.GetValueOrDefault();
                }
                else
                {
                    complexOrder.LegInfo.SideOpenClose = "1O";
                    complexOrder.LegInfo.Price = (decimal)complexOrder.OptionL1Data.Ask.GetValueOrDefault();
                    complexOrder.LegInfo.AllowStrikeChange = true;
                }

                optionLegsCollection.Add(complexOrder);
            }
        }

        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            // Returns null if there is an equity leg, if the count is not four, or if expiry dates
            // are mixed. The first date group must hold all four legs.
            if (equityLeg != null || legs == null || legs.Count != 4 ||
                legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() !=
                4) return null;
            var l1 = legs[0].LegInfo;
            var l2 = legs[1].LegInfo;
            var l3 = legs[2].LegInfo;
            var l4 = legs[3].LegInfo;

            // The two outer widths must match. Strikes 90, 95, 105, 110 pass with 5 and 5, while
            // 90, 95, 105, 115 return null before any side checks.
            if (l2.StrikePrice - l1.StrikePrice != l4.StrikePrice - l3.StrikePrice) return null;

            // Each of the four patterns needs strictly rising strikes and ratio 1 on every leg.
            // They differ only in put or call, and in whether the outer legs are buys and the
            // inner legs sells (Buy types) or the reverse (Sell types).
            if ((UIHelper.IsBuyOptionSide(l1.SideOpenClose)) && l1.Ratio == 1 && UIHelper.IsCall(l1.PutOrCall) &&
                (UIHelper.IsSellOptionSide(l2.SideOpenClose)) && l2.Ratio == 1 && UIHelper.IsCall(l2.PutOrCall) &&
                l2.StrikePrice > l1.StrikePrice && UIHelper.IsSellOptionSide(l3.SideOpenClose) && l3.Ratio == 1 &&
                UIHelper.IsCall(l3.PutOrCall) &&
                l3.StrikePrice > l2.StrikePrice && UIHelper.IsBuyOptionSide(l4.SideOpenClose) && l4.Ratio == 1 &&
                UIHelper.IsCall(l4.PutOrCall) &&
                l4.StrikePrice > l3.StrikePrice)
            {
                return OptionStrategyType.BuyCondorCall;
            }

            if ((UIHelper.IsSellOptionSide(l1.SideOpenClose)) && l1.Ratio == 1 && UIHelper.IsCall(l1.PutOrCall) &&
                UIHelper.IsBuyOptionSide(l2.SideOpenClose) && l2.Ratio == 1 && UIHelper.IsCall(l2.PutOrCall) &&
                l2.StrikePrice > l1.StrikePrice && UIHelper.IsBuyOptionSide(l3.SideOpenClose) && l3.Ratio == 1 &&
                UIHelper.IsCall(l3.PutOrCall) &&
                l3.StrikePrice > l2.StrikePrice && UIHelper.IsSellOptionSide(l4.SideOpenClose) && l4.Ratio == 1 &&
                UIHelper.IsCall(l4.PutOrCall) &&
                l4.StrikePrice > l3.StrikePrice)
            {
                return OptionStrategyType.SellCondorCall;
            }

            if ((UIHelper.IsBuyOptionSide(l1.SideOpenClose)) && l1.Ratio == 1 && UIHelper.IsPut(l1.PutOrCall) &&
                (UIHelper.IsSellOptionSide(l2.SideOpenClose)) && l2.Ratio == 1 && UIHelper.IsPut(l2.PutOrCall) &&
                l2.StrikePrice > l1.StrikePrice && UIHelper.IsSellOptionSide(l3.SideOpenClose) && l3.Ratio == 1 &&
                UIHelper.IsPut(l3.PutOrCall) &&
                l3.StrikePrice > l2.StrikePrice && UIHelper.IsBuyOptionSide(l4.SideOpenClose) && l4.Ratio == 1 &&
                UIHelper.IsPut(l4.PutOrCall) &&
                l4.StrikePrice > l3.StrikePrice)
            {
                return OptionStrategyType.BuyCondorPut;
            }

            if ((UIHelper.IsSellOptionSide(l1.SideOpenClose)) && l1.Ratio == 1 && UIHelper.IsPut(l1.PutOrCall) &&
                UIHelper.IsBuyOptionSide(l2.SideOpenClose) && l2.Ratio == 1 && UIHelper.IsPut(l2.PutOrCall) &&
                l2.StrikePrice > l1.StrikePrice && UIHelper.IsBuyOptionSide(l3.SideOpenClose) && l3.Ratio == 1 &&
                UIHelper.IsPut(l3.PutOrCall) &&
                l3.StrikePrice > l2.StrikePrice && UIHelper.IsSellOptionSide(l4.SideOpenClose) && l4.Ratio == 1 &&
                UIHelper.IsPut(l4.PutOrCall) &&
                l4.StrikePrice > l3.StrikePrice)
            {
                return OptionStrategyType.SellCondorPut;
            }

            return null;
        }

        /// <summary>
        /// Returns three chain rows that, together with the selected contract, form a condor with
        /// equal outer widths. Returns an empty sequence when the selection is missing or ATM, the
        /// chain is missing or empty after filtering, or no match exists.
        /// </summary>
        public static IEnumerable<OptionChainData> GetChainDataForCondorStrategy(
            ObservableCollectionExtended<OptionChainData> dataSourceFull,
            OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly,
            OptionStrategyType strategyType)
        {
            if (selectedContract == null || dataSourceFull == null ||
                selectedContract.OptionChainData.IsATM)
            {
                return Enumerable.Empty<OptionChainData>();
            }

            // With the flag set, only strikes that are multiples of 0.5 are kept, so 100.5 stays
            // and 100.25 is dropped.
            var data = showStrikePxMultipleOfHalfOnly
                ? dataSourceFull.Where(x => x.StrikePrice % 0.5m == 0).ToList()
                : dataSourceFull.ToList();
            var expiry = selectedContract.OptionChainData.Expiry;
            var selectedStrikePrice = selectedContract.OptionChainData.StrikePrice;

            if (data.Count == 0) return Enumerable.Empty<OptionChainData>();

            // Strikes below the selection on the same expiry date, nearest first.
            var putHalfStrikes = data
                .Where(x => x.Expiry.Date == expiry.Date &&
                            x.StrikePrice < selectedStrikePrice)
                .OrderByDescending(x => x.StrikePrice).ToList();
            // Strikes above the selection on the same expiry date, nearest first.
            var callHalfStrikes = data
                .Where(x =>
                    x.Expiry.Date == expiry.Date && x.StrikePrice > selectedStrikePrice)
                .OrderBy(x => x.StrikePrice).ToList();

            // In the put case the selection is the second strike. For each lower strike P, the
            // width S minus P must be matched by two higher strikes C1 < C2. With S = 100 and
            // strikes 95, 105, 110, the width is 5, 110 minus 105 is 5, and the result is 95, 105,
            // 110.
            if (strategyType == OptionStrategyType.BuyCondorPut || strategyType == OptionStrategyType.SellCondorPut)
            {
                if (putHalfStrikes.Count < 1 || callHalfStrikes.Count < 2) return Enumerable.Empty<OptionChainData>();
                foreach (var putHalfStrike in putHalfStrikes)
                {
                    for (var callHalfIndex = 0; callHalfIndex < callHalfStrikes.Count; callHalfIndex++)
                    {
                        var callHalfStrike1 = callHalfStrikes[callHalfIndex];
                        // When the last upper strike is reached it has no partner, so the search
                        // moves on to the next lower strike.
                        if (callHalfIndex + 1 == callHalfStrikes.Count) break;
                        for (var callHalfIndex2 = callHalfIndex + 1;
                            callHalfIndex2 < callHalfStrikes.Count;
                            callHalfIndex2++)
                        {
                            var callHalfStrike2 = callHalfStrikes[callHalfIndex2];
                            if (callHalfStrike2.StrikePrice - callHalfStrike1.StrikePrice ==
                                selectedStrikePrice - putHalfStrike.StrikePrice)
                            {
                                return new List<OptionChainData>()
                                    { putHalfStrike, callHalfStrike1, callHalfStrike2 };
                            }

                            // Upper strikes ascend, so later partners only widen the gap; once it
                            // passes the target, the inner loop stops.
                            if (callHalfStrike2.StrikePrice - callHalfStrike1.StrikePrice >
                                selectedStrikePrice - putHalfStrike.StrikePrice)
                                break;
                        }
                    }
                }
            }
            else if (strategyType == OptionStrategyType.BuyCondorCall || strategyType == OptionStrategyType.SellCondorCall)
            {
                // In the call case the selection is the third strike. For each higher strike C,
                // the width C minus S must be matched by two lower strikes P2 < P1. With S = 100,
                // C = 105 and lower strikes 95 and 90, the result comes back in ascending order as
                // 90, 95, 105.
                if (putHalfStrikes.Count < 2 || callHalfStrikes.Count < 1) return Enumerable.Empty<OptionChainData>();
                foreach (var callHalfStrike in callHalfStrikes)
                {
                    for (var putHalfIndex = 0; putHalfIndex < putHalfStrikes.Count; putHalfIndex++)
                    {
                        var putHalfStrike1 = putHalfStrikes[putHalfIndex];
                        // The lowest remaining strike has no lower partner, so the search moves on
                        // to the next upper strike.
                        if (putHalfIndex + 1 == putHalfStrikes.Count) break;
                        for (var putHalfIndex2 = putHalfIndex + 1;
                            putHalfIndex2 < putHalfStrikes.Count;
                            putHalfIndex2++)
                        {
                            var putHalfStrike2 = putHalfStrikes[putHalfIndex2];
                            if (putHalfStrike1.StrikePrice - putHalfStrike2.StrikePrice ==
                                callHalfStrike.StrikePrice - selectedStrikePrice)
                            {
                                return new List<OptionChainData>()
                                    { putHalfStrike2, putHalfStrike1, callHalfStrike };
                            }

                            // Lower strikes fall as the index rises, so the gap only grows and the
                            // inner loop can stop once it passes the target.
                            if (putHalfStrike1.StrikePrice - putHalfStrike2.StrikePrice >
                                callHalfStrike.StrikePrice - selectedStrikePrice)
                                break;
                        }
                    }
                }
            }

            return Enumerable.Empty<OptionChainData>();
        }

        /// <summary>
        /// Runs the put search on the thread pool and reports true only when three rows come back.
        /// Buy and Sell put types share one search branch, so the answer covers both.
        /// </summary>
        public static System.Threading.Tasks.Task<bool> IsPutCondorEnable(
            ObservableCollectionExtended<OptionChainData> dataSourceFull,
            OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly)
        {
            return System.Threading.Tasks.Task.Run(() => GetChainDataForCondorStrategy(dataSourceFull,
                selectedContract, showStrikePxMultipleOfHalfOnly, OptionStrategyType.BuyCondorPut).Count() == 3);
        }

        /// <summary>
        /// Works like the put check, using the call search branch.
        /// </summary>
        public static System.Threading.Tasks.Task<bool> IsCallCondorEnable(
            ObservableCollectionExtended<OptionChainData> dataSourceFull,
            OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly)
        {
            return System.Threading.Tasks.Task.Run(
                () => GetChainDataForCondorStrategy(dataSourceFull, selectedContract, showStrikePxMultipleOfHalfOnly,
                    OptionStrategyType.BuyCondorCall).Count() == 3);
        }
    }
}
