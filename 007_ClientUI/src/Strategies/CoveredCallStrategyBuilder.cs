/*
 * Builds a covered call from option contracts plus a 100-share equity leg, and recognises that
 * pair among existing legs. Build first creates every option leg in the form used for
 * BuyCoveredCall, then adds the equity leg. For SellCoveredCall it then flips the first option leg
 * and the equity leg to the opposite side and quote price.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Data;

namespace Client.UI.Strategies
{
    public class CoveredCallStrategyBuilder : OptionStrategyBuilderWithStockLeg
    {
        public override void Build(OptionStrategyType optionStrategyType,
            IEnumerable<OptionSymbolData> optionContractsList,
            ref ObservableCollection<ComplexOrder> optionLegsCollection,
            ref ComplexLegData equityLeg, ref L1Quote l1Quote)
        {
            foreach (var optionContract in optionContractsList)
            {
                var callLeg = new ComplexOrder
                {
                    LegInfo = new ComplexLegData()
                };
                SetCommonProperties(callLeg, optionContract);

                callLeg.LegInfo.PutOrCall = "Call";

                callLeg.LegInfo.Ratio = 1;
                callLeg.LegInfo.Price = (decimal)callLeg.OptionL1Data.Bid.GetValueOrDefault();

                // Every option leg starts as "2O" at the bid. Put/call and ratio are locked so the
                // leg keeps matching CheckStrategy.
                callLeg.LegInfo.SideOpenClose = "2O";

                callLeg.LegInfo.AllowQuantityChange = true;
                callLeg.LegInfo.AllowExpiryChange = true;
                callLeg.LegInfo.AllowPutCallChange = false;
                callLeg.LegInfo.AllowRatioChange = false;
                callLeg.LegInfo.AllowStrikeChange = true;
                callLeg.LegInfo.AllowSideChange = true;

                optionLegsCollection.Add(callLeg);
            }

            equityLeg = new ComplexLegData
            {
                IsEquityLeg = true,
                Side = "1",
                Ratio = 100,
                PutOrCall = "Call",
                AllowRatioChange = false,
                AllowQuantityChange = false,
                Price = (decimal)l1Quote.Ask
            };

            // Equity quantity is the first collection leg's quantity times the ratio, so 3
            // contracts give 300 shares. This needs the collection to hold at least one leg, and
            // the quantity is not recomputed when sides flip below.
            equityLeg.Quantity = optionLegsCollection[0].LegInfo.Quantity * (decimal)equityLeg.Ratio;

            // Only the first option leg and the equity leg are flipped; any further option legs
            // keep "2O" at the bid.
            if (optionStrategyType == OptionStrategyType.SellCoveredCall)
            {
                optionLegsCollection[0].LegInfo.SideOpenClose = "1O";
                optionLegsCollection[0].LegInfo.Price =
                    (decimal)optionLegsCollection[0].OptionL1Data.Ask.GetValueOrDefault();

                equityLeg.Side = "2";
                equityLeg.Price = (decimal)l1Quote.Bid;
            }
        }

        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            // Needs exactly one option leg plus an equity leg. A call leg opposite in side to a
            // 100-ratio equity leg matches; a sell-side call with bought shares gives
            // BuyCoveredCall.
            if (legs == null || legs.Count != 1 || equityLeg == null) return null;
            var l1 = legs.First().LegInfo;
            
            if (UIHelper.IsSellOptionSide(l1.SideOpenClose) && l1.Ratio == 1 && UIHelper.IsCall(l1.PutOrCall) &&
                UIHelper.IsBuyEquitySide(equityLeg.Side) && equityLeg.Ratio == 100)
            {
                return OptionStrategyType.BuyCoveredCall;
            }

            if (UIHelper.IsBuyOptionSide(l1.SideOpenClose) && l1.Ratio == 1 && UIHelper.IsCall(l1.PutOrCall) &&
                UIHelper.IsSellEquitySide(equityLeg.Side) && equityLeg.Ratio == 100)
            {
                return OptionStrategyType.SellCoveredCall;
            }

            return null;
        }
    }
}
