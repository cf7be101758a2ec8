/*
 * Holds one leg of a complex ticket as bindable properties kept in BindableBase's value storage,
 * so every set raises PropertyChanged for the grid. LoadFromObject copies a ComplexLeg record into
 * these properties, converting its numeric fields and composing the side and open/close texts. The
 * constructor creates the three choice lists, and other code fills them later for the leg's
 * contract.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Client.Global.StaticStores;
using Client.LibBO.Transactional;
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    /// <summary>
    /// One leg of a complex (option-strategy) ticket. The Allow* flags say which cells the user
    /// may change; the All* lists are the choices offered for the leg's contract.
    /// </summary>
    public class ComplexLegData : BindableBase
    {
        /// <summary>
        /// Built once when the type is first used and shared by every instance.
        /// </summary>
        public static readonly PropertyDescriptorCollection properties = PropertyDescriptorStore.GetPropertyDescriptorCollection(typeof(ComplexLegData));

        public string Symbol { get => GetValue<string>(); set => SetValue(value); }
        public string OSISymbol { get => GetValue<string>(); set => SetValue(value); }
        public string OptionSymbol { get => GetValue<string>(); set => SetValue(value); }
        public string OptionDesc { get => GetValue<string>(); set => SetValue(value); }
        public string Side { get => GetValue<string>(); set => SetValue(value); }
        public string SideOpenClose { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// Only one character of the record's position effect is kept here; the full text goes into
        /// SideOpenClose.
        /// </summary>
        public char OpenClose { get => GetValue<char>(); set => SetValue(value); }
        public string PutOrCall { get => GetValue<string>(); set => SetValue(value); }
        public decimal StrikePrice { get => GetValue<decimal>(); set => SetValue(value); }
        public DateTime ExpiryDate { get => GetValue<DateTime>(); set => SetValue(value); }
        public int Ratio { get => GetValue<int>(); set => SetValue(value); }
        public decimal Quantity { get => GetValue<decimal>(); set => SetValue(value); }
        public decimal Price { get => GetValue<decimal>(); set => SetValue(value); }
        public int DTCC { get => GetValue<int>(); set => SetValue(value); }
        public string EquityDestination { get => GetValue<string>(); set => SetValue(value); }
        public bool IsEquityLeg { get => GetValue<bool>(); set => SetValue(value); }
        public bool IsContractAvailable { get => GetValue<bool>(); set => SetValue(value); }
        public bool AllowStrikeChange { get => GetValue<bool>(); set => SetValue(value); }
        public bool AllowExpiryChange { get => GetValue<bool>(); set => SetValue(value); }
        public bool AllowQuantityChange { get => GetValue<bool>(); set => SetValue(value); }
        public bool AllowRatioChange { get => GetValue<bool>(); set => SetValue(value); }
        public bool AllowSideChange { get => GetValue<bool>(); set => SetValue(value); }
        public bool AllowPutCallChange { get => GetValue<bool>(); set => SetValue(value); }
        public ObservableCollection<decimal> AllStrikes { get => GetValue<ObservableCollection<decimal>>(); set => SetValue(value); }
        public ObservableCollection<DateTime> AllExpiries { get => GetValue<ObservableCollection<DateTime>>(); set => SetValue(value); }
        public ObservableCollection<string> AllPutAndCalls { get => GetValue<ObservableCollection<string>>(); set => SetValue(value); }

        /// <summary>
        /// Empty lists are created up front, so bindings to the strike, expiry and put/call choices
        /// never see null before the choices arrive.
        /// </summary>
        public ComplexLegData()
        {
            AllStrikes = new ObservableCollection<decimal>();
            AllExpiries = new ObservableCollection<DateTime>();
            AllPutAndCalls = new ObservableCollection<string>();
        }

        /// <summary>
        /// Fills the leg from an order's leg record. An equity leg has a CFI code starting with
        /// "E"; an option leg keeps its contract symbol as OSISymbol and its underlying as Symbol.
        /// PutOrCall stays the record's code ("0" put, "1" call).
        /// </summary>
        public void LoadFromObject(object obj)
        {
            // Any other object, null included, leaves the leg's current values untouched.
            if (obj is not ComplexLeg leg)
                return;

            // A null CFI code gives null from the conditional call, which is not true, so such a
            // leg is treated as an option leg.
            IsEquityLeg = leg.LegCFICode?.StartsWith("E") == true;
            Symbol = IsEquityLeg ? leg.Symbol : leg.UnderlyingSymbol;
            OSISymbol = IsEquityLeg ? null : leg.Symbol;
            // OptionSymbol takes the underlying symbol for both kinds of leg, so an equity leg's
            // Symbol and OptionSymbol can differ.
            OptionSymbol = leg.UnderlyingSymbol;
            Side = leg.LegSide;
            // A null or empty position effect leaves OpenClose as '\0'.
            OpenClose = string.IsNullOrEmpty(leg.PositionEffect) ? default : leg.PositionEffect[0];
            // Plain concatenation: side "1" with effect "O" gives "1O", and a null effect leaves
            // just the side.
            SideOpenClose = leg.LegSide + leg.PositionEffect;
            PutOrCall = leg.PutOrCall.ToString();
            StrikePrice = (decimal)leg.StrikePrice;
            ExpiryDate = leg.MaturityDate;
            Ratio = (int)leg.LegRatio;
            Quantity = (decimal)leg.LegQuantity;
            Price = (decimal)leg.LegPrice;
            DTCC = leg.DTCC;
            // The destination is kept only for equity legs; option legs get null.
            EquityDestination = IsEquityLeg ? leg.LegDestination : null;
            // Every successful load marks the contract available, whatever its value was before.
            IsContractAvailable = true;
        }
    }
}
