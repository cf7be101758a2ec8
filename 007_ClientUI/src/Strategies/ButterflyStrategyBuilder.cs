/*
 * Builds the legs of three-strike butterfly option orders and recognises them again. Build sends
 * each strategy type to one of three loops. Each loop turns every contract into a ComplexOrder
 * leg, and the leg's ratio, side code, starting price and edit permissions depend on whether its
 * strike matches the first or last contract (a wing) or not (the body). CheckStrategy reads a list
 * of existing legs back into one of the four butterfly types, or null.
 * GetChainDataForButterflyStrategy looks in an option chain for two strikes equally spaced around
 * a selected contract, and IsButterflyStrategyEnable runs that search off the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DynamicData.Binding;
using Client.UI.Data;
using Client.UI.Managers;
using Client.MktLibBO.BusinessObjects;

namespace Client.UI.Strategies
{
    public class ButterflyStrategyBuilder : OptionStrategyBuilder
    {
        /// <summary>
        /// Buy puts and buy calls share one builder, while the sell put and sell call variants go
        /// to separate methods. Any other strategy type adds nothing to the collection.
        /// </summary>
        public override void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            if (optionStrategyType == OptionStrategyType.BuyButterflyPut || optionStrategyType == OptionStrategyType.BuyButterflyCall)
                Buy(optionContractsList, ref optionLegsCollection);
            else if (optionStrategyType == OptionStrategyType.SellButterflyPut)
                Sell(optionContractsList, ref optionLegsCollection);
            else if (optionStrategyType == OptionStrategyType.SellButterflyCall)
                SellCall(optionContractsList, ref optionLegsCollection);
        }

        /// <summary>
        /// Legs are added in the order the contracts are enumerated. A contract is a wing when its
        /// strike equals the first or last contract's strike, and the body otherwise: for strikes
        /// 95, 100, 105 the 95 and 105 legs get ratio 1 and the 100 leg gets ratio 2. First and
        /// Last enumerate the sequence again on every pass, so it must yield the same items each
        /// time.
        /// </summary>
        private void Buy(IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            foreach (var contract in optionContractsList)
            {
                var order = new ComplexOrder();
                order.LegInfo = new ComplexLegData();
                SetCommonProperties(order, contract);
                order.LegInfo.Ratio = 1;
                order.LegInfo.PutOrCall = contract.PutOrCall == 'P' ? "Put" : "Call";
                if (contract.StrikePrice == optionContractsList.First().StrikePrice || contract.StrikePrice == optionContractsList.Last().StrikePrice)
                {
                    // Only the wing at the first contract's strike gets the full set of edit
                    // permissions; the other wing may only change its strike.
                    if (contract.StrikePrice == optionContractsList.First().StrikePrice)
                    {
                        order.LegInfo.AllowQuantityChange = true;
                        order.LegInfo.AllowExpiryChange = true;
                        order.LegInfo.AllowPutCallChange = true;
                        order.LegInfo.AllowRatioChange = false;
                        order.LegInfo.AllowStrikeChange = true;
                        order.LegInfo.AllowSideChange = true;
                        order.LegInfo.SideOpenClose = "1O";
                    }
                    else
                    {
                        order.LegInfo.AllowStrikeChange = true;
                        order.LegInfo.SideOpenClose = "1O";
                    }
                    // In the buy variant the wings start at the ask with side code "1O", while the
                    // body starts at the bid with "2O". A missing quote gives a price of zero.
                    order.LegInfo.Price = (decimal)order.OptionL1Data.Ask.GetValueOrDefault();
                }
                else
                {
                    order.LegInfo.Ratio = 2;
                    // Only the body's quantity is set here, as its ratio times the ticket's
                    // quantity increment: with an increment of 100 the body gets 200.
                    order.LegInfo.Quantity = order.LegInfo.Ratio * Managers.Settings.Instance.ComplexOrderTicketSettings.TicketSettings.QtyIncrement;
                    order.LegInfo.SideOpenClose = "2O";
                    order.LegInfo.AllowStrikeChange = true;
                    order.LegInfo.Price = (decimal)order.OptionL1Data.Bid.GetValueOrDefault();
                }
                optionLegsCollection.Add(order);
            }
        }
        /// <summary>
        /// Mirrors Buy with the sides swapped: the wings get "2O" and the body gets "1O".
        /// </summary>
        private void Sell(IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            foreach (var contract in optionContractsList)
            {
                var order = new ComplexOrder();
                order.LegInfo = new ComplexLegData();
                SetCommonProperties(order, contract);
                order.LegInfo.Ratio = 1;
                order.LegInfo.PutOrCall = contract.PutOrCall == 'P' ? "Put" : "Call";
                // In a sell put butterfly the wings start at the bid. The body is priced at the
                // ask below, as in the call variant.
                order.LegInfo.Price = (decimal)order.OptionL1Data.Bid.GetValueOrDefault();

                if (contract.StrikePrice == optionContractsList.First().StrikePrice || contract.StrikePrice == optionContractsList.Last().StrikePrice)
                {
                    if (contract.StrikePrice == optionContractsList.First().StrikePrice)
                    {
                        order.LegInfo.AllowQuantityChange = true;
                        order.LegInfo.AllowExpiryChange = true;
                        order.LegInfo.AllowPutCallChange = true;
                        order.LegInfo.AllowRatioChange = false;
                        order.LegInfo.AllowStrikeChange = true;
                        order.LegInfo.AllowSideChange = true;
                        order.LegInfo.SideOpenClose = "2O";
                    }
                    else
                    {
                        order.LegInfo.SideOpenClose = "2O";
                        order.LegInfo.AllowStrikeChange = true;
                        order.LegInfo.SideOpenClose = "2O";
                    }
                }
                else
                {
                    order.LegInfo.SideOpenClose = "1O";
                    order.LegInfo.Price = (decimal)order.OptionL1Data.Ask.GetValueOrDefault();
                    order.LegInfo.Ratio = 2;
                    order.LegInfo.Quantity = order.LegInfo.Ratio * Managers.Settings.Instance.ComplexOrderTicketSettings.TicketSettings.QtyIncrement;
                    order.LegInfo.AllowStrikeChange = true;
                    order.LegInfo.SideOpenClose = "1O";
                }
                optionLegsCollection.Add(order);
            }
        }
        /// <summary>
        /// Same leg layout as Sell, but the ratio, side code and price are set inside each branch
        /// instead of being defaulted first. The wings get ratio 1, "2O" and the bid, and the body
        /// gets ratio 2, "1O" and the ask.
        /// </summary>
        private void SellCall(IEnumerable<OptionSymbolData> optionContractsList, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            foreach (var contract in optionContractsList)
            {
                var order = new ComplexOrder();
                order.LegInfo = new ComplexLegData();
                SetCommonProperties(order, contract);
                order.LegInfo.PutOrCall = contract.PutOrCall == 'P' ? "Put" : "Call";
                if (contract.StrikePrice == optionContractsList.First().StrikePrice || contract.StrikePrice == optionContractsList.Last().StrikePrice)
                {
                    if (contract.StrikePrice == optionContractsList.First().StrikePrice)
                    {
                        order.LegInfo.AllowQuantityChange = true;
                        order.LegInfo.AllowExpiryChange = true;
                        order.LegInfo.AllowPutCallChange = true;
                        order.LegInfo.AllowRatioChange = false;
                        order.LegInfo.AllowStrikeChange = true;
                        order.LegInfo.AllowSideChange = true;
                    }
                    else
                    {
                        order.LegInfo.AllowStrikeChange = true;
                    }
                    order.LegInfo.SideOpenClose = "2O";
                    order.LegInfo.Ratio = 1;
                    order.LegInfo.Price = (decimal)order.OptionL1Data.Bid.GetValueOrDefault();
                }
                else
                {
                    order.LegInfo.SideOpenClose = "1O";
                    order.LegInfo.Ratio = 2;
                    order.LegInfo.Quantity = order.LegInfo.Ratio * Managers.Settings.Instance.ComplexOrderTicketSettings.TicketSettings.QtyIncrement;
                    order.LegInfo.Price = (decimal)order.OptionL1Data.Ask.GetValueOrDefault();
                    order.LegInfo.AllowStrikeChange = true;
                }
                optionLegsCollection.Add(order);
            }

        }
        /// <summary>
        /// Recognises a butterfly only from exactly three option legs with no equity leg. All three
        /// must share one expiry date and come in ascending strike order with equal spacing. The
        /// wings must have ratio 1 and the body ratio 2, and the legs must be all calls or all
        /// puts. Buy wings around a sell body give a buy butterfly, and sell wings around a buy
        /// body give a sell butterfly. Anything else yields null.
        /// </summary>
        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            if (equityLeg != null || legs == null || legs.Count != 3) return null;
            // The first group holds all three legs only when every leg shares one expiry date.
            if (legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() != 3) return null;
            var firstLeg = legs[0].LegInfo;
            var secondLeg = legs[1].LegInfo;
            var thirdLeg = legs[2].LegInfo;
            // Equal spacing: strikes 95, 100, 105 pass (5 and 5), while 95, 100, 110 fail (5 and
            // 10).
            if (secondLeg.StrikePrice - firstLeg.StrikePrice != thirdLeg.StrikePrice - secondLeg.StrikePrice) return null;
            if(UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsCall(firstLeg.PutOrCall) && firstLeg.StrikePrice < secondLeg.StrikePrice)
            {
                if (UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 2 && UIHelper.IsCall(secondLeg.PutOrCall))
                {
                    if (UIHelper.IsBuyOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsCall(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice)
                        return OptionStrategyType.BuyButterflyCall;     
                }
            }
            if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsCall(firstLeg.PutOrCall) && firstLeg.StrikePrice < secondLeg.StrikePrice)
            {
                if (UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 2 && UIHelper.IsCall(secondLeg.PutOrCall))
                {
                    if (UIHelper.IsSellOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsCall(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice)
                        return OptionStrategyType.SellButterflyCall;
                }
            }
            if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) && firstLeg.StrikePrice < secondLeg.StrikePrice)
            {
                if (UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 2 && UIHelper.IsPut(secondLeg.PutOrCall))
                {
                    if (UIHelper.IsBuyOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsPut(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice)
                        return OptionStrategyType.BuyButterflyPut;
                }
            }
            if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall) && firstLeg.StrikePrice < secondLeg.StrikePrice)
            {
                if (UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 2 && UIHelper.IsPut(secondLeg.PutOrCall))
                {
                    if (UIHelper.IsSellOptionSide(thirdLeg.SideOpenClose) && thirdLeg.Ratio == 1 && UIHelper.IsPut(thirdLeg.PutOrCall) && thirdLeg.StrikePrice > secondLeg.StrikePrice)
                        return OptionStrategyType.SellButterflyPut;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the lower and upper strikes, in that order, that sit equally far from the
        /// selected contract on its expiry date. It returns an empty sequence when the selection is
        /// at the money, when either input is null, or when no such pair exists.
        /// </summary>
        public static IEnumerable<OptionChainData> GetChainDataForButterflyStrategy(ObservableCollectionExtended<OptionChainData> dataSourceFull, OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly)
        {
            if (selectedContract == null || dataSourceFull == null || selectedContract.OptionChainData.IsATM)
                return Enumerable.Empty<OptionChainData>();

            // With the flag set, only strikes that are whole multiples of 0.5 remain: 12.5 stays
            // and 12.25 is dropped.
            var dataSourceFilter = showStrikePxMultipleOfHalfOnly ? dataSourceFull.Where(x => x.StrikePrice % 0.5m == 0).ToList() : dataSourceFull.ToList();

            var expiry = selectedContract.OptionChainData.Expiry;
            var strikePrice = selectedContract.OptionChainData.StrikePrice;
            if (dataSourceFilter.Count == 0)
            {
                return Enumerable.Empty<OptionChainData>();
            }
            // Lower strikes and higher strikes are both ordered nearest first, so the first
            // matching pair found is the narrowest symmetric pair.
            var minus = dataSourceFilter.Where(x => x.Expiry.Date == expiry.Date && x.StrikePrice < selectedContract.OptionChainData.StrikePrice)
                                    .OrderByDescending(x => x.StrikePrice)
                                    .ToList();
            var plus = dataSourceFilter.Where(x => x.Expiry.Date == expiry.Date && x.StrikePrice > selectedContract.OptionChainData.StrikePrice)
                                    .OrderBy(x => x.StrikePrice).ToList();
            if (minus.Count < 1 || plus.Count < 1)
                return Enumerable.Empty<OptionChainData>();

            foreach (var m in minus)
            {
                foreach (var p in plus)
                {
                    if (p.StrikePrice - strikePrice == strikePrice - m.StrikePrice)
                        return new List<OptionChainData>() { m, p };
                    // Higher strikes are sorted ascending, so once the upper distance exceeds the
                    // lower one no later upper strike can match, and the next lower strike is
                    // tried. For example, with 100 selected and 97.5 as the lower strike, 101
                    // (distance 1) is passed over and 102.5 (distance 2.5) matches, so 97.5 and
                    // 102.5 are returned.
                    if (p.StrikePrice - strikePrice > strikePrice - m.StrikePrice)
                        break;
                }
            }
            return Enumerable.Empty<OptionChainData>();
        }

        /// <summary>
        /// Runs the chain search on the thread pool and reports true only when it found both wings.
        /// </summary>
        public static Task<bool> IsButterflyStrategyEnable(ObservableCollectionExtended<OptionChainData> dataSourceFull, OptionMktData selectedContract, bool showStrikePxMultipleOfHalfOnly)
        {
            return Task.Run(() => GetChainDataForButterflyStrategy(dataSourceFull, selectedContract, showStrikePxMultipleOfHalfOnly).Count() == 2);
        }
    }
}
