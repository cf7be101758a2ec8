/*
 * Builds, recognises and finds the legs of a four-leg iron butterfly option order. Build turns
 * option contracts into ComplexOrder legs, sets which fields the user may edit, assigns side codes
 * by strategy type and prices each leg from its quote. CheckStrategy works the other way: it
 * matches an existing four-leg list against the buy and sell, call and put layouts and returns the
 * strategy type or null. GetStrategyLegs searches an option chain for a strike pair equally spaced
 * around a selected contract, and IsIronButterflyStrategyEnable runs that search on the thread
 * pool to report whether such a pair exists.
 */
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;
using DynamicData.Binding;
using System.Collections.ObjectModel;

namespace Client.UI.Strategies;

public class IronButterflyStrategyBuilder : OptionStrategyBuilder
{
    public override void Build(
        OptionStrategyType optionStrategyType,
        IEnumerable<OptionSymbolData> optionContractsList,
        ref ObservableCollection<ComplexOrder> optionLegsCollection)
    {
        // Each contract becomes one leg with ratio 1, and any char other than 'P' is treated as a
        // call.
        foreach (var c in optionContractsList)
        {
            var leg = new ComplexOrder { LegInfo = new ComplexLegData() };
            SetCommonProperties(leg, c);

            leg.LegInfo.PutOrCall = c.PutOrCall == 'P' ? "Put" : "Call";
            leg.LegInfo.Ratio = 1;
            leg.LegInfo.AllowStrikeChange = true;
            optionLegsCollection.Add(leg);
        }

        // Indexing starts at 0 of the whole collection, so it must hold at least four legs after
        // the loop or the indexer throws. Only the first leg gets the extra edit permissions, and
        // its ratio stays locked.
        optionLegsCollection[0].LegInfo.AllowQuantityChange =
        optionLegsCollection[0].LegInfo.AllowExpiryChange =
        optionLegsCollection[0].LegInfo.AllowPutCallChange =
        optionLegsCollection[0].LegInfo.AllowStrikeChange =
        optionLegsCollection[0].LegInfo.AllowSideChange = true;
        optionLegsCollection[0].LegInfo.AllowRatioChange = false;

        // Outer legs 0 and 3 share one side code and inner legs 1 and 2 get the other. Any other
        // strategy type leaves the codes unchanged.
        if(optionStrategyType is OptionStrategyType.BuyIronButterflyCall or OptionStrategyType.BuyIronButterflyPut)
        {
            optionLegsCollection[0].LegInfo.SideOpenClose = "1O";
            optionLegsCollection[1].LegInfo.SideOpenClose = "2O";
            optionLegsCollection[2].LegInfo.SideOpenClose = "2O";
            optionLegsCollection[3].LegInfo.SideOpenClose = "1O";
        }
        else if (optionStrategyType is OptionStrategyType.SellIronButterflyCall or OptionStrategyType.SellIronButterflyPut)
        {
            optionLegsCollection[0].LegInfo.SideOpenClose = "2O";
            optionLegsCollection[1].LegInfo.SideOpenClose = "1O";
            optionLegsCollection[2].LegInfo.SideOpenClose = "1O";
            optionLegsCollection[3].LegInfo.SideOpenClose = "2O";
        }

        // Legs coded "1O" take the ask and legs coded "2O" take the bid, and a missing quote gives
        // 0 through GetValueOrDefault. Any other code keeps the existing price.
        optionLegsCollection.ForEach(c => c.LegInfo.Price = c.LegInfo.SideOpenClose == "1O" ? (decimal)c.OptionL1Data.Ask.GetValueOrDefault() :
            c.LegInfo.SideOpenClose == "2O" ? (decimal)c.OptionL1Data.Bid.GetValueOrDefault() : c.LegInfo.Price);
    }

    public override OptionStrategyType? CheckStrategy(
        List<ComplexOrder> legs,
        ComplexLegData? equityLeg = null)
    {
        // Checking that the first expiry-date group holds 4 legs requires all four legs to share
        // one expiry date. Passing an equity leg always rejects the list.
        if (equityLeg != null || legs == null || legs.Count != 4 ||
            legs.GroupBy(x => x.LegInfo.ExpiryDate.Date).First().Count() != 4)
        {
            return null;
        }

        var firstLeg = legs[0].LegInfo;
        var secondLeg = legs[1].LegInfo;
        var thirdLeg = legs[2].LegInfo;
        var forthLeg = legs[3].LegInfo;

        // Both wings must have the same width. Strikes 95, 100, 100, 105 give 5 and 5 and pass,
        // while 95, 100, 100, 110 give 5 and 10 and are rejected.
        if (secondLeg.StrikePrice - firstLeg.StrikePrice !=
            forthLeg.StrikePrice - thirdLeg.StrikePrice)
        {
            return null;
        }

        // Every branch needs ratio 1 on each leg, legs 1 and 2 at the same body strike, leg 0
        // below that strike and leg 3 above it. Buy types have outer legs on the buy side and
        // inner legs on the sell side, and Sell types swap this. Call types put the calls first
        // and Put types put the puts first.
        if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) &&
            firstLeg.Ratio == 1 &&
            UIHelper.IsCall(firstLeg.PutOrCall) &&
            UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) &&
            secondLeg.Ratio == 1 &&
            UIHelper.IsCall(secondLeg.PutOrCall) &&
            secondLeg.StrikePrice > firstLeg.StrikePrice &&
            UIHelper.IsSellOptionSide(thirdLeg.SideOpenClose) &&
            thirdLeg.Ratio == 1 &&
            UIHelper.IsPut(thirdLeg.PutOrCall) &&
            thirdLeg.StrikePrice == secondLeg.StrikePrice &&
            forthLeg.Ratio == 1 &&
            UIHelper.IsPut(forthLeg.PutOrCall) &&
            forthLeg.StrikePrice > thirdLeg.StrikePrice &&
            UIHelper.IsBuyOptionSide(forthLeg.SideOpenClose))
        {
            return OptionStrategyType.BuyIronButterflyCall;
        }
        else if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) &&
            firstLeg.Ratio == 1 &&
            UIHelper.IsCall(firstLeg.PutOrCall) &&
            UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) &&
            secondLeg.Ratio == 1 &&
            UIHelper.IsCall(secondLeg.PutOrCall) &&
            secondLeg.StrikePrice > firstLeg.StrikePrice &&
            UIHelper.IsBuyOptionSide(thirdLeg.SideOpenClose) &&
            thirdLeg.Ratio == 1 &&
            UIHelper.IsPut(thirdLeg.PutOrCall) &&
            thirdLeg.StrikePrice == secondLeg.StrikePrice &&
            UIHelper.IsSellOptionSide(forthLeg.SideOpenClose) &&
            forthLeg.Ratio == 1 &&
            UIHelper.IsPut(forthLeg.PutOrCall) &&
            forthLeg.StrikePrice > thirdLeg.StrikePrice)
        {
            return OptionStrategyType.SellIronButterflyCall;
        }
        else if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) &&
            firstLeg.Ratio == 1 &&
            UIHelper.IsPut(firstLeg.PutOrCall) &&
            UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) &&
            secondLeg.Ratio == 1 &&
            UIHelper.IsPut(secondLeg.PutOrCall) &&
            secondLeg.StrikePrice > firstLeg.StrikePrice &&
            UIHelper.IsSellOptionSide(thirdLeg.SideOpenClose) &&
            thirdLeg.Ratio == 1 &&
            UIHelper.IsCall(thirdLeg.PutOrCall) &&
            thirdLeg.StrikePrice == secondLeg.StrikePrice &&
            forthLeg.Ratio == 1 &&
            UIHelper.IsCall(forthLeg.PutOrCall) &&
            forthLeg.StrikePrice > thirdLeg.StrikePrice &&
            UIHelper.IsBuyOptionSide(forthLeg.SideOpenClose))
        {
            return OptionStrategyType.BuyIronButterflyPut;
        }
        else if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) &&
            firstLeg.Ratio == 1 &&
            UIHelper.IsPut(firstLeg.PutOrCall) &&
            UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) &&
            secondLeg.Ratio == 1 &&
            UIHelper.IsPut(secondLeg.PutOrCall) &&
            secondLeg.StrikePrice > firstLeg.StrikePrice &&
            UIHelper.IsBuyOptionSide(thirdLeg.SideOpenClose) &&
            thirdLeg.Ratio == 1 &&
            UIHelper.IsCall(thirdLeg.PutOrCall) &&
            thirdLeg.StrikePrice == secondLeg.StrikePrice &&
            forthLeg.Ratio == 1 &&
            UIHelper.IsCall(forthLeg.PutOrCall) &&
            forthLeg.StrikePrice > thirdLeg.StrikePrice &&
            UIHelper.IsSellOptionSide(forthLeg.SideOpenClose))
        {
            return OptionStrategyType.SellIronButterflyPut;
        }

        // Any other mix of sides, types or strikes is not recognised.
        return null;
    }

    public static IEnumerable<OptionChainData> GetStrategyLegs(
        ObservableCollectionExtended<OptionChainData> dataSourceFull,
        OptionMktData? selectedContract,
        bool showStrikePxMultipleOfHalfOnly)
    {
        // A selected contract that is at the money yields no legs.
        if (selectedContract == null || dataSourceFull == null || selectedContract.OptionChainData.IsATM) return Enumerable.Empty<OptionChainData>();

        // With the filter on, only strikes divisible by 0.5 are candidates: 100.5 stays and 100.25
        // is dropped.
        var contracts =
                showStrikePxMultipleOfHalfOnly
                    ? dataSourceFull.Where(x => x.StrikePrice % 0.5M == 0).ToList()
                    : dataSourceFull.ToList();
        var expiry = selectedContract.OptionChainData.Expiry;
        var initStrikePx = selectedContract.OptionChainData.StrikePrice;


        if (contracts.Count == 0) return Enumerable.Empty<OptionChainData>();

        // Lower strikes are sorted nearest first, as are the higher strikes below, and both lists
        // are limited to the selected contract's expiry date.
        var sellCalls =
            contracts.
                Where(x => x.Expiry.Date == expiry.Date && x.StrikePrice < selectedContract.OptionChainData.StrikePrice).
                OrderByDescending(x => x.StrikePrice).ToList();

        var buyPuts =
            contracts.
                Where(x => x.Expiry.Date == expiry.Date && x.StrikePrice > selectedContract.OptionChainData.StrikePrice).
                OrderBy(x => x.StrikePrice).ToList();

        if (sellCalls.Count < 1 || buyPuts.Count < 1) return Enumerable.Empty<OptionChainData>();

        // Returns the first equidistant pair, lower strike first. With 100 selected, lower strikes
        // 99 and 98, and higher strikes 102 and 105, the 99 strike matches neither, so 98 pairs
        // with 102 because both are 2 away.
        foreach (var call in sellCalls)
        {
            foreach (var put in buyPuts)
            {
                if (put.StrikePrice - initStrikePx == initStrikePx - call.StrikePrice)
                {
                    return new List<OptionChainData>
                    {
                        call,
                        put
                    };
                }
            }
        }

        return Enumerable.Empty<OptionChainData>();
    }

    /// <summary>
    /// The search runs on a thread-pool thread. The result is true only when a pair was found,
    /// since GetStrategyLegs returns either two items or none.
    /// </summary>
    public static Task<bool> IsIronButterflyStrategyEnable(
        ObservableCollectionExtended<OptionChainData> dataSourceFull,
        OptionMktData? selectedContract,
        bool showStrikePxMultipleOfHalfOnly)
        => Task.Run(() => GetStrategyLegs(
            dataSourceFull,
            selectedContract,
            showStrikePxMultipleOfHalfOnly).Count() == 2);
}
