/*
 * Builds and recognises two-leg calendar spreads: the same strike and option type at a near
 * expiry, with the opposite side at a far expiry. Build expects four contracts in the order near
 * call, near put, far call, far put, picks the call or put pair from the strategy type, and adds a
 * near leg and a far leg. The far leg is held in a field and subscribed to its quote changes. The
 * strategy type stored by Build tells the handler whether to follow the ask or the bid.
 * CheckStrategy maps two existing legs back to one of the four calendar types.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Client.UI.Data;
using Client.MktLibBO.BusinessObjects;

namespace Client.UI.Strategies
{
    public class CalendarStrategyBuilder : OptionStrategyBuilder
    {
        private OptionStrategyType _optionStrategyType;

        /// <summary>
        /// With fewer than four contracts the indexing throws. All four contracts are read even
        /// though only the call pair or the put pair is used.
        /// </summary>
        public override void Build(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContracts, ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            _optionStrategyType = optionStrategyType;
            var two_options_list = optionContracts.ToList();
            var near_call = two_options_list[0];
            var near_put = two_options_list[1];
            var far_call = two_options_list[2];
            var far_put = two_options_list[3];
            var complexOrderFirstLeg = new ComplexOrder();
            complexOrderFirstLeg.LegInfo = new ComplexLegData();

            if (optionStrategyType == OptionStrategyType.SellCalendarCall || optionStrategyType == OptionStrategyType.BuyCalendarCall)
                SetCommonProperties(complexOrderFirstLeg, near_call);
            else
                SetCommonProperties(complexOrderFirstLeg, near_put);
            complexOrderFirstLeg.LegInfo.PutOrCall = optionStrategyType == OptionStrategyType.SellCalendarCall || optionStrategyType == OptionStrategyType.BuyCalendarCall ? "Call" : "Put";
            complexOrderFirstLeg.LegInfo.Ratio = 1;
            // The two legs always take opposite side codes. A buy calendar gives the near leg "2O"
            // priced at the bid and the far leg "1O" priced at the ask; a sell calendar does the
            // reverse.
            complexOrderFirstLeg.LegInfo.SideOpenClose = optionStrategyType == OptionStrategyType.BuyCalendarCall || optionStrategyType == OptionStrategyType.BuyCalendarPut ? "2O" : "1O";
            complexOrderFirstLeg.LegInfo.Price = optionStrategyType == OptionStrategyType.BuyCalendarCall || optionStrategyType == OptionStrategyType.BuyCalendarPut ? (decimal)complexOrderFirstLeg.OptionL1Data.Bid.GetValueOrDefault() : (decimal)complexOrderFirstLeg.OptionL1Data.Ask.GetValueOrDefault();
            // Only the near leg carries the editing permissions for quantity, expiry, type and
            // side; the far leg may change its expiry but not its strike.
            complexOrderFirstLeg.LegInfo.AllowQuantityChange = true;
            complexOrderFirstLeg.LegInfo.AllowExpiryChange = true;
            complexOrderFirstLeg.LegInfo.AllowPutCallChange = true;
            complexOrderFirstLeg.LegInfo.AllowRatioChange = false;
            complexOrderFirstLeg.LegInfo.AllowStrikeChange = true;
            complexOrderFirstLeg.LegInfo.AllowSideChange = true;

            optionLegsCollection.Add(complexOrderFirstLeg);

            // The far leg is the ComplexOrder held in the field, not a new object: each Build on
            // this builder gives it a fresh LegInfo and adds that same instance.
            complexOrderSecondLeg.LegInfo = new ComplexLegData();

            if (optionStrategyType == OptionStrategyType.SellCalendarCall || optionStrategyType == OptionStrategyType.BuyCalendarCall)
                SetCommonProperties(complexOrderSecondLeg, far_call);
            else
                SetCommonProperties(complexOrderSecondLeg, far_put);
            // The subscription is made before the side and price are set, so the handler can later
            // replace the starting price with the first new quote on the side that prices this
            // leg.
            complexOrderSecondLeg.OptionL1Data.PropertyChanged += optionL1Data_PropertyChanged;
            complexOrderSecondLeg.LegInfo.PutOrCall = optionStrategyType == OptionStrategyType.SellCalendarCall || optionStrategyType == OptionStrategyType.BuyCalendarCall ? "Call" : "Put";
            complexOrderSecondLeg.LegInfo.Ratio = 1;
            complexOrderSecondLeg.LegInfo.SideOpenClose = optionStrategyType == OptionStrategyType.SellCalendarCall || optionStrategyType == OptionStrategyType.SellCalendarPut ? "2O" : "1O";
            complexOrderSecondLeg.LegInfo.Price = optionStrategyType == OptionStrategyType.BuyCalendarCall || optionStrategyType == OptionStrategyType.BuyCalendarPut ? (decimal)complexOrderSecondLeg.OptionL1Data.Ask.GetValueOrDefault() : (decimal)complexOrderSecondLeg.OptionL1Data.Bid.GetValueOrDefault();
            complexOrderSecondLeg.LegInfo.AllowStrikeChange = false;
            complexOrderSecondLeg.LegInfo.AllowExpiryChange = true;

            optionLegsCollection.Add(complexOrderSecondLeg);
        }

        private ComplexOrder complexOrderSecondLeg = new ComplexOrder();

        /// <summary>
        /// For a buy calendar, the first Ask change moves the far leg's price to the new ask; for a
        /// sell calendar, the first Bid change moves it to the new bid. The handler unsubscribes
        /// itself before setting the price, so later quote changes leave the price alone. Changes
        /// on the other side, or to other properties, leave the subscription in place.
        /// </summary>
        void optionL1Data_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(L1QuoteData.Ask):
                    if (_optionStrategyType == OptionStrategyType.BuyCalendarCall || _optionStrategyType == OptionStrategyType.BuyCalendarPut)
                    {
                        complexOrderSecondLeg.OptionL1Data.PropertyChanged -= optionL1Data_PropertyChanged;
                        complexOrderSecondLeg.LegInfo.Price = (decimal)complexOrderSecondLeg.OptionL1Data.Ask.GetValueOrDefault();
                    }
                    break;
                case nameof(L1QuoteData.Bid):
                    if (_optionStrategyType == OptionStrategyType.SellCalendarCall || _optionStrategyType == OptionStrategyType.SellCalendarPut)
                    {
                        complexOrderSecondLeg.OptionL1Data.PropertyChanged -= optionL1Data_PropertyChanged;
                        complexOrderSecondLeg.LegInfo.Price = (decimal)complexOrderSecondLeg.OptionL1Data.Bid.GetValueOrDefault();
                    }
                    break;
            }
        }
        /// <summary>
        /// Needs exactly two option legs and no equity leg, both of the same type, each with ratio
        /// 1, with equal strikes and the second leg expiring on a later date. Selling the near leg
        /// and buying the far leg gives a buy calendar; buying near and selling far gives a sell
        /// calendar.
        /// </summary>
        public override OptionStrategyType? CheckStrategy(List<ComplexOrder> legs, ComplexLegData? equityLeg = null)
        {
            if (equityLeg != null || legs == null || legs.Count != 2) return null;
            if (legs[0].LegInfo.ExpiryDate.Date == legs[1].LegInfo.ExpiryDate) return null;
            var firstLeg = legs.First().LegInfo;
            var secondLeg = legs.Last().LegInfo;
            if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsCall(firstLeg.PutOrCall))
            {
                if (UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsCall(secondLeg.PutOrCall) && secondLeg.StrikePrice == firstLeg.StrikePrice)
                {
                    if (secondLeg.ExpiryDate.Date > firstLeg.ExpiryDate.Date)
                        return OptionStrategyType.BuyCalendarCall;
                }
            }
            if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsCall(firstLeg.PutOrCall))
            {
                if (UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsCall(secondLeg.PutOrCall) && secondLeg.StrikePrice == firstLeg.StrikePrice)
                {
                    if (secondLeg.ExpiryDate.Date > firstLeg.ExpiryDate.Date)
                        return OptionStrategyType.SellCalendarCall;
                }
            }
            if (UIHelper.IsSellOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall))
            {
                if (UIHelper.IsBuyOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice == firstLeg.StrikePrice)
                {
                    if (secondLeg.ExpiryDate.Date > firstLeg.ExpiryDate.Date)
                        return OptionStrategyType.BuyCalendarPut;
                }
            }
            if (UIHelper.IsBuyOptionSide(firstLeg.SideOpenClose) && firstLeg.Ratio == 1 && UIHelper.IsPut(firstLeg.PutOrCall))
            {
                if (UIHelper.IsSellOptionSide(secondLeg.SideOpenClose) && secondLeg.Ratio == 1 && UIHelper.IsPut(secondLeg.PutOrCall) && secondLeg.StrikePrice == firstLeg.StrikePrice)
                {
                    if (secondLeg.ExpiryDate.Date > firstLeg.ExpiryDate.Date)
                        return OptionStrategyType.SellCalendarPut;
                }
            }
            return null;
        }
    }
}
