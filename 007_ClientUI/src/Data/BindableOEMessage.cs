/*
 * Holds the order-entry fields a ticket edits, each stored through BindableBase so that bound
 * controls are told of changes. A message is filled from an order row, from another message, or
 * from the order fields saved with a global hot key. The last two, and Clone, copy through the
 * shared property descriptor collection. ReturnHBAttributeCloneObject is built on Clone, so it
 * gives a separate message object rather than the saved one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Client.Global.StaticStores;
using Client.LibBO.Transactional;
using Client.UI.Settings;
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    /// <summary>
    /// Order-entry message bound to the tickets. The validators copy every property into the
    /// dictionary that goes to the order server, in declaration order, so Account comes before
    /// Destination and the quantities before MaxFloor.
    /// </summary>
    public class BindableOEMessage : BindableBase, ICloneable
    {
        /// <summary>
        /// Built once for the type and shared by every instance; the overload that copies another
        /// message walks it field by field.
        /// </summary>
        public static readonly PropertyDescriptorCollection properties = PropertyDescriptorStore.GetPropertyDescriptorCollection(typeof(BindableOEMessage));

        /// <summary>
        /// BindableBase keeps each value under its property name and raises PropertyChanged only
        /// when a new value differs. A property that was never set reads as its type's default, 0
        /// here.
        /// </summary>
        public int MessageTag { get => GetValue<int>(); set => SetValue(value); }
        public int SubMessageTag { get => GetValue<int>(); set => SetValue(value); }
        public long QOrderID { get => GetValue<long>(); set => SetValue(value); }
        public string Account { get => GetValue<string>(); set => SetValue(value); }
        public string ClientID { get => GetValue<string>(); set => SetValue(value); }
        public string BoothID { get => GetValue<string>(); set => SetValue(value); }
        public string Symbol { get => GetValue<string>(); set => SetValue(value); }
        public string UnderlyingSymbol { get => GetValue<string>(); set => SetValue(value); }
        public string OptionSymbol { get => GetValue<string>(); set => SetValue(value); }
        public string Side { get => GetValue<string>(); set => SetValue(value); }
        public long OrderQty { get => GetValue<long>(); set => SetValue(value); }
        /// <summary>
        /// Decimal, unlike OrderQty, so it can carry a fraction. For 10.5, truncating gives 10, so
        /// IsFractional is true; for 10 it is false.
        /// </summary>
        public decimal CompleteQty { get => GetValue<decimal>(); set => SetValue(value); }
        public long MaxFloor { get => GetValue<long>(); set => SetValue(value); }
        /// <summary>
        /// Nullable, so a new message starts with no price, while LoadFromOrder always stores a
        /// value.
        /// </summary>
        public decimal? Price { get => GetValue<decimal?>(); set => SetValue(value); }
        public decimal StopPx { get => GetValue<decimal>(); set => SetValue(value); }
        public string OrdType { get => GetValue<string>(); set => SetValue(value); }
        public string TimeInForce { get => GetValue<string>(); set => SetValue(value); }
        public DateTime? ExpireTime { get => GetValue<DateTime?>(); set => SetValue(value); }
        public string Destination { get => GetValue<string>(); set => SetValue(value); }
        public string DestinationDesc { get => GetValue<string>(); set => SetValue(value); }
        public string CommType { get => GetValue<string>(); set => SetValue(value); }
        public string ExecInst { get => GetValue<string>(); set => SetValue(value); }
        public string ExecBroker { get => GetValue<string>(); set => SetValue(value); }
        public string Text { get => GetValue<string>(); set => SetValue(value); }
        public string StatusDesc { get => GetValue<string>(); set => SetValue(value); }
        public string OriginatingUserDesc { get => GetValue<string>(); set => SetValue(value); }
        public string CustomerOrFirm { get => GetValue<string>(); set => SetValue(value); }
        public string CoveredOrUncovered { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// LoadFromOrder takes the order's code as a character code, not as its digits.
        /// </summary>
        public char OpenClose { get => GetValue<char>(); set => SetValue(value); }
        public string PutOrCall { get => GetValue<string>(); set => SetValue(value); }
        public decimal StrikePrice { get => GetValue<decimal>(); set => SetValue(value); }
        /// <summary>
        /// Not nullable: it stays at DateTime's default until LoadFromOrder can build it from the
        /// maturity fields.
        /// </summary>
        public DateTime ExpiryDate { get => GetValue<DateTime>(); set => SetValue(value); }
        public string MaturityMonthYear { get => GetValue<string>(); set => SetValue(value); }
        public int MaturityDay { get => GetValue<int>(); set => SetValue(value); }
        public string Selvatro { get => GetValue<string>(); set => SetValue(value); }
        public string ClearingFirm { get => GetValue<string>(); set => SetValue(value); }
        public string OptionsFields { get => GetValue<string>(); set => SetValue(value); }
        public string ComplexOrderFields { get => GetValue<string>(); set => SetValue(value); }
        public string OrderExtraFields { get => GetValue<string>(); set => SetValue(value); }
        public string QuoteReqID { get => GetValue<string>(); set => SetValue(value); }
        public int Synchronous { get => GetValue<int>(); set => SetValue(value); }
        public bool IsOptionTrade { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsComplexTrade { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>
        /// The "tag=value|" fields of an away trade; set only when the ticket reports one.
        /// </summary>
        public string IsFillFields { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// True for any non-empty IsFillFields text; null and empty both give false.
        /// </summary>
        public bool IsAwayTrade => !string.IsNullOrEmpty(IsFillFields);

        /// <summary>
        /// A quantity with a fractional part, as on Order.
        /// </summary>
        public bool IsFractional => CompleteQty != decimal.Truncate(CompleteQty);

        /// <summary>
        /// Null when the source order has no legs list.
        /// </summary>
        public List<ComplexLegData> ComplexLegs { get => GetValue<List<ComplexLegData>>(); set => SetValue(value); }

        /// <summary>
        /// Copies an order row into the message, converting the row's numeric codes to the
        /// message's text and char fields.
        /// </summary>
        public void LoadFromOrder(Order order)
        {
            // Each call overwrites the fields set below. MessageTag, SubMessageTag, ClearingFirm,
            // QuoteReqID, Synchronous and IsFillFields are not touched and keep their earlier
            // values.
            QOrderID = order.QOrderID;
            Account = order.Account;
            ClientID = order.ClientID;
            BoothID = order.BoothID;
            Symbol = order.Symbol;
            // Also taken from the order's Symbol, so the two start out equal.
            UnderlyingSymbol = order.Symbol;
            OptionSymbol = order.OptionSymbol;
            Side = order.Side;
            OrderQty = order.OrderQty;
            CompleteQty = order.CompleteQty;
            MaxFloor = order.MaxFloor;
            // The cast always yields a value, so Price is never null after an order is loaded.
            Price = (decimal)order.Price;
            StopPx = order.StopPx;
            OrdType = order.OrdType;
            TimeInForce = order.TimeInForce;
            // An unset expiry on the order, its type's default value, becomes null here, so the
            // message carries none.
            ExpireTime = order.ExpireTime == default ? null : order.ExpireTime;
            Destination = order.Destination;
            DestinationDesc = order.DestinationDesc;
            CommType = order.CommType;
            ExecInst = order.ExecInst;
            ExecBroker = order.ExecBroker;
            Text = order.Text;
            StatusDesc = order.StatusDesc;
            OriginatingUserDesc = order.OriginatingUserDesc;
            CustomerOrFirm = order.CustomerOrFirm.ToString();
            CoveredOrUncovered = order.CoveredOrUncovered.ToString();
            OpenClose = (char)order.OpenClose;
            PutOrCall = order.PutOrCall.ToString();
            StrikePrice = (decimal)order.StrikePrice;
            MaturityMonthYear = order.MaturityMonthYear;
            // ExpiryDate is set only when MaturityDay is positive and the month text parses;
            // otherwise it keeps its earlier value. For example, the month text for March parses
            // to the 1st, and day 15 adds 14 days to give the 15th.
            MaturityDay = order.MaturityDay;
            // MaturityMonthYearDesc is "yyyy-MM"; with the day it gives the expiry.
            if (order.MaturityDay > 0 && DateTime.TryParseExact(order.MaturityMonthYearDesc, "yyyy-MM", CultureInfo.InvariantCulture, DateTimeStyles.None, out var month))
                ExpiryDate = month.AddDays(order.MaturityDay - 1);
            Selvatro = order.Selvatro;
            OptionsFields = order.OptionsFields;
            ComplexOrderFields = order.ComplexOrderFields;
            OrderExtraFields = order.OrderExtraFields;
            IsOptionTrade = order.IsOptionTrade;
            IsComplexTrade = order.IsComplexTrade;
            // Each leg becomes a new ComplexLegData filled by its own LoadFromObject, so the
            // message gets a new list; a null legs list stays null.
            ComplexLegs = order.ComplexLegs?.Select(leg =>
            {
                var legData = new ComplexLegData();
                legData.LoadFromObject(leg);
                return legData;
            }).ToList();
        }

        /// <summary>
        /// Copies every settable field of another message into this one.
        /// </summary>
        public void LoadFromOrder(BindableOEMessage message)
        {
            foreach (PropertyDescriptor property in properties)
            {
                // Read-only descriptors are skipped. IsAwayTrade and IsFractional have no setter,
                // and they follow from IsFillFields and CompleteQty once those are copied.
                if (!property.IsReadOnly)
                    property.SetValue(this, property.GetValue(message));
            }
        }

        /// <summary>
        /// Takes the order fields stored with a global hot key; a hot key without them leaves the
        /// message as it is.
        /// </summary>
        public void LoadFromHotKey(HotKeyGesture hotKeyGesture)
        {
            // Once OEData is present, every settable field is overwritten from it, even with the
            // nulls or zeros it holds.
            if (hotKeyGesture?.OEData != null)
                LoadFromOrder(hotKeyGesture.OEData);
        }

        public object Clone()
        {
            // A fresh message starts at defaults, and the copy then replaces every settable value.
            var clone = new BindableOEMessage();
            clone.LoadFromOrder(this);
            return clone;
        }

        /// <summary>
        /// A copy of the hot-button attributes, so edits and live prices stay off the saved ones.
        /// </summary>
        public BindableOEMessage ReturnHBAttributeCloneObject() => (BindableOEMessage)Clone();
    }
}
