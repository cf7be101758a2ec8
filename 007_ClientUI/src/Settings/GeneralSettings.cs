/*
 * Holds the client's general settings: two font settings, ticket settings, sixteen Alt+Control
 * shortcuts that open windows, and plain values such as time zone, percent-away, cents-away and
 * max-share limits. Nested objects are stored through the base class's GetValue/SetValue. Plain
 * values live in fields of a GeneralSettingsData reached through currentData and are written with
 * UpdateValue. The constructor builds every nested object first and then passes Init a list of
 * getters for them, plus a factory for fresh data. Resetting takes two routes: nested objects
 * reset their own contents in place, and plain values are copied from a new GeneralSettingsData,
 * either all together or one by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using DevExpress.Xpf.Grid;
using Client.Global.Helper;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Security.Cryptography;
using Client.UI.BackwardCompatibility;

namespace Client.UI.Settings
{
    /// <summary>
    /// Bindable settings object whose nested members are exposed to the base class as
    /// IEditableObject getters, and whose scalar members are thin wrappers over the fields of the
    /// current GeneralSettingsData.
    /// </summary>
    public class GeneralSettings : EditableBindableBase<GeneralSettingsData>
    {
        /// <summary>
        /// Builds every nested settings object before calling Init, so each getter handed to Init
        /// finds a stored value whenever it is invoked.
        /// </summary>
        public GeneralSettings()
        {
            // The two font objects are separate instances. Resetting or editing one never touches
            // the other.
            this.WindowFontSettings = new FontSettings();
            this.PopupFontSettings = new FontSettings();

            // TicketSettings is created here and later reset with its own SetDefaultValue, not
            // through GeneralSettingsData.
            this.TicketSettings = new TicketSettings();
                        
            // Default shortcuts all use Alt+Control with a distinct letter: B, O, D, P, H, E, F,
            // L, W, C, T, S, A, Q, X and J. ResetShortcutKeys repeats these exact values, so a
            // change here must also be made there. Each assignment goes through the property
            // setter, so for the five setters that convert text, the displayString literal passes
            // through TextBackwardCompatibility before it is stored.
            this.OpenOrderWindow = new MyKeyGestures()
            { key = Key.B, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Equity Orders Window", ShortCut = "Alt,Control + B" };
            this.OpenOrderOptionTradeWindow = new MyKeyGestures()
            { key = Key.O, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Option Orders Window", ShortCut = "Alt,Control + O" };
            this.OpenHistoricalOrdersWindow = new MyKeyGestures()
            { key = Key.D, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Historical Orders Window", ShortCut = "Alt,Control + D" };
            this.OpenPositionWindow = new MyKeyGestures()
            { key = Key.P, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Equity Positions Window", ShortCut = "Alt,Control + P" };
            this.OpenOptionPositionWindow = new MyKeyGestures()
            { key = Key.H, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Option Positions Window", ShortCut = "Alt,Control + H" };
            this.OpenOrderTicket = new MyKeyGestures()
            { key = Key.E, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Equity Ticket Window", ShortCut = "Alt,Control + E" };
            this.OpenOptionTicket = new MyKeyGestures()
            { key = Key.F, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Option Ticket Window", ShortCut = "Alt,Control + F" };
            this.OpenLevel2Window = new MyKeyGestures()
            { key = Key.L, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Level-II Window", ShortCut = "Alt,Control + L" };
            this.OpenMarketWatch = new MyKeyGestures()
            { key = Key.W, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Market Watch Window", ShortCut = "Alt,Control + W" };
            this.OpenChartsWindow = new MyKeyGestures()
            { key = Key.C, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Charts Window", ShortCut = "Alt,Control + C" };
            this.OpenTimeSeries = new MyKeyGestures()
            { key = Key.T, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Time Series Window", ShortCut = "Alt,Control + T" };
            this.OpenSettings = new MyKeyGestures()
            { key = Key.S, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Settings Window", ShortCut = "Alt,Control + S" };
            this.OpenLocateWindow = new MyKeyGestures()
            { key = Key.A, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Locate Window", ShortCut = "Alt,Control + A" };
            this.OpenBuyingPower = new MyKeyGestures()
            { key = Key.Q, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Buying Power Window", ShortCut = "Alt,Control + Q" };
            this.OpenOptionsMarketWatch = new MyKeyGestures()
            { key = Key.X, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Option Chain Window", ShortCut = "Alt,Control + X" };
            this.OpenPortfolioSummary = new MyKeyGestures()
            { key = Key.J, modifiers = ModifierKeys.Alt | ModifierKeys.Control, displayString = "Open Portfolio Summary Window", ShortCut = "Alt,Control + J" };

            // Each lambda calls GetValue by name when it is invoked, not when the list is built.
            // If a property is later replaced through its setter, the getter returns the new
            // object rather than the one created above. The nineteen entries are the ticket
            // settings, both font settings and the sixteen gestures. The string keys must match
            // the property names for the lookup to find them. The last argument lets the base
            // create a fresh GeneralSettingsData on demand.
            this.Init(
                  new List<Func<IEditableObject>>() {
                  () => GetValue<TicketSettings>("TicketSettings"),
                  () => GetValue<FontSettings>("WindowFontSettings"),
                  () => GetValue<FontSettings>("PopupFontSettings"),
                  () => GetValue<MyKeyGestures>("OpenOrderWindow"),
                  () => GetValue<MyKeyGestures>("OpenOrderOptionTradeWindow"),
                  () => GetValue<MyKeyGestures>("OpenHistoricalOrdersWindow"),
                  () => GetValue<MyKeyGestures>("OpenPositionWindow"),
                  () => GetValue<MyKeyGestures>("OpenOptionPositionWindow"),
                  () => GetValue<MyKeyGestures>("OpenOrderTicket"),
                  () => GetValue<MyKeyGestures>("OpenOptionTicket"),
                  () => GetValue<MyKeyGestures>("OpenLevel2Window"),
                  () => GetValue<MyKeyGestures>("OpenMarketWatch"),
                  () => GetValue<MyKeyGestures>("OpenChartsWindow"),
                  () => GetValue<MyKeyGestures>("OpenTimeSeries"),
                  () => GetValue<MyKeyGestures>("OpenSettings"),
                  () => GetValue<MyKeyGestures>("OpenLocateWindow"),
                  () => GetValue<MyKeyGestures>("OpenBuyingPower"),
                  () => GetValue<MyKeyGestures>("OpenOptionsMarketWatch"),
                  () => GetValue<MyKeyGestures>("OpenPortfolioSummary") },
                  () => GeneralSettingsData.NewItem());

        }

        /// <summary>
        /// Restores every default. Fonts, shortcuts and ticket settings reset their existing
        /// objects in place. The scalar values are then copied from a new
        /// GeneralSettingsData.NewItem(), so what NewItem initialises decides those defaults.
        /// </summary>
        public void ResetDefaultValue()
        {
            this.PopupFontSettings.SetDefaultValue();
            this.WindowFontSettings.SetDefaultValue();
            this.ResetShortcutKeys();
            this.TicketSettings.SetDefaultValue();
            // Copies the twelve scalar values and raises a change for each one. The nested objects
            // reset above are not touched by this copy.
            this.CurrentSettingsDataObject(GeneralSettingsData.NewItem());
        }

        /// <summary>
        /// Resets one setting chosen by name. The comparison is an exact, case-sensitive string
        /// switch.
        /// </summary>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            switch (PropertyName)
            {

                // Font entries reset the existing FontSettings object rather than replacing it, so
                // bindings to that instance keep working.
                case "WindowFontSettings":
                    this.WindowFontSettings.SetDefaultValue();
                    break;
                case "PopupFontSettings":
                    this.PopupFontSettings.SetDefaultValue();
                    break;
                // "ShortcutsList" is not a property of this class. It is a group key that resets
                // all sixteen gestures together; there is no per-shortcut reset here.
                case "ShortcutsList":
                    this.ResetShortcutKeys();
                    break;

                // Any other name is passed on with a fresh defaults object.
                // CurrentSettingsDataProperty copies just the matching field, and a name with no
                // matching case there changes nothing.
                default:
                    this.CurrentSettingsDataProperty(GeneralSettingsData.NewItem(), PropertyName);
                    break;

            }
            // The explicit return has no effect; the method would end here anyway.
            return;
        }

        /// <summary>
        /// Puts key, modifiers, display text and shortcut text back to the constructor's values by
        /// mutating the existing gesture objects. The property setters are never called, so
        /// SetValue is not invoked. The display text is also assigned directly, without the
        /// TextBackwardCompatibility conversion that some setters apply. Holders of these gesture
        /// instances, including the Init getters, see the new values on the same objects.
        /// </summary>
        public void ResetShortcutKeys()
        {
            this.OpenOrderWindow.key = Key.B;
            this.OpenOrderWindow.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenOrderWindow.displayString = "Open Equity Orders Window";
            this.OpenOrderWindow.ShortCut = "Alt,Control + B";
            this.OpenOrderOptionTradeWindow.key = Key.O;
            this.OpenOrderOptionTradeWindow.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenOrderOptionTradeWindow.displayString = "Open Option Orders Window";
            this.OpenOrderOptionTradeWindow.ShortCut = "Alt,Control + O";
            this.OpenHistoricalOrdersWindow.key = Key.D;
            this.OpenHistoricalOrdersWindow.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenHistoricalOrdersWindow.displayString = "Open Historical Orders Window";
            this.OpenHistoricalOrdersWindow.ShortCut = "Alt,Control + D";
            this.OpenPositionWindow.key = Key.P;
            this.OpenPositionWindow.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenPositionWindow.displayString = "Open Equity Positions Window";
            this.OpenPositionWindow.ShortCut = "Alt,Control + P";
            this.OpenOptionPositionWindow.key = Key.H;
            this.OpenOptionPositionWindow.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenOptionPositionWindow.displayString = "Open Option Positions Window";
            this.OpenOptionPositionWindow.ShortCut = "Alt,Control + H";
            this.OpenOrderTicket.key = Key.E;
            this.OpenOrderTicket.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenOrderTicket.displayString = "Open Equity Ticket Window";
            this.OpenOrderTicket.ShortCut = "Alt,Control + E";
            this.OpenOptionTicket.key = Key.F;
            this.OpenOptionTicket.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenOptionTicket.displayString = "Open Option Ticket Window";
            this.OpenOptionTicket.ShortCut = "Alt,Control + F";
            this.OpenLevel2Window.key = Key.L;
            this.OpenLevel2Window.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenLevel2Window.displayString = "Open Level-II Window";
            this.OpenLevel2Window.ShortCut = "Alt,Control + L";
            this.OpenMarketWatch.key = Key.W;
            this.OpenMarketWatch.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenMarketWatch.displayString = "Open Market Watch Window";
            this.OpenMarketWatch.ShortCut = "Alt,Control + W";
            this.OpenChartsWindow.key = Key.C;
            this.OpenChartsWindow.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenChartsWindow.displayString = "Open Charts Window";
            this.OpenChartsWindow.ShortCut = "Alt,Control + C";
            this.OpenTimeSeries.key = Key.T;
            this.OpenTimeSeries.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenTimeSeries.displayString = "Open Time Series Window";
            this.OpenTimeSeries.ShortCut = "Alt,Control + T";
            this.OpenSettings.key = Key.S;
            this.OpenSettings.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenSettings.displayString = "Open Settings Window";
            this.OpenSettings.ShortCut = "Alt,Control + S";
            this.OpenLocateWindow.key = Key.A;
            this.OpenLocateWindow.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenLocateWindow.displayString = "Open Locate Window";
            this.OpenLocateWindow.ShortCut = "Alt,Control + A";
            this.OpenBuyingPower.key = Key.Q;
            this.OpenBuyingPower.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenBuyingPower.displayString = "Open Buying Power Window";
            this.OpenBuyingPower.ShortCut = "Alt,Control + Q";
            this.OpenOptionsMarketWatch.key = Key.X;
            this.OpenOptionsMarketWatch.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenOptionsMarketWatch.displayString = "Open Option Chain Window";
            this.OpenOptionsMarketWatch.ShortCut = "Alt,Control + X";
            this.OpenPortfolioSummary.key = Key.J;
            this.OpenPortfolioSummary.modifiers = ModifierKeys.Alt | ModifierKeys.Control;
            this.OpenPortfolioSummary.displayString = "Open Portfolio Summary Window";
            this.OpenPortfolioSummary.ShortCut = "Alt,Control + J";
        }

        /// <summary>
        /// Window and popup fonts are stored through GetValue/SetValue under their property names,
        /// which are the same names the Init getters use.
        /// </summary>
        public FontSettings WindowFontSettings
        {
            get { return GetValue<FontSettings>(); }
            set { SetValue<FontSettings>(value); }
        }
        public FontSettings PopupFontSettings
        {
            get { return GetValue<FontSettings>(); }
            set { SetValue<FontSettings>(value); }
        }

        /// <summary>
        /// Before storing, this setter rewrites value.displayString through
        /// TextBackwardCompatibility. It mutates the caller's object, since MyKeyGestures is a
        /// class whose fields are assigned in place elsewhere. A null value throws here before
        /// SetValue is reached. The same conversion appears in the setters for
        /// OpenOrderOptionTradeWindow, OpenPositionWindow, OpenOrderTicket and
        /// OpenOptionsMarketWatch.
        /// </summary>
        public MyKeyGestures OpenOrderWindow { get { return GetValue<MyKeyGestures>(); } set { value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString); SetValue(value); } }
        public MyKeyGestures OpenOrderOptionTradeWindow { get { return GetValue<MyKeyGestures>(); } set { value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString); SetValue(value); } }
        public MyKeyGestures OpenPositionWindow { get { return GetValue<MyKeyGestures>(); } set { value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString); SetValue(value); } }
        /// <summary>
        /// This setter and the other plain ones store the gesture as given, with no display-text
        /// conversion.
        /// </summary>
        public MyKeyGestures OpenOptionPositionWindow { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenOrderTicket { get { return GetValue<MyKeyGestures>(); } set { value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString); SetValue(value); } }
        public MyKeyGestures OpenHistoricalOrdersWindow { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenOptionTicket { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenLevel2Window { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenMarketWatch { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenChartsWindow { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenTimeSeries { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenSettings { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenLocateWindow { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenBuyingPower { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }
        public MyKeyGestures OpenOptionsMarketWatch { get { return GetValue<MyKeyGestures>(); } set { value.displayString = ShortcutTextBackwardCompatibility.TextBackwardCompatibility(value.displayString); SetValue(value); } }
        public MyKeyGestures OpenPortfolioSummary { get { return GetValue<MyKeyGestures>(); } set { SetValue(value); } }

        /// <summary>
        /// Scalar settings from here on read and write fields of currentData directly, passing the
        /// field by reference to UpdateValue. They hold no separate backing state in this class.
        /// </summary>
        [Display(Name = "Time Zone", Description = "Time Zone")]
        public string TimeZone { get { return currentData.TimeZone; } set { UpdateValue(ref currentData.TimeZone, value); } }

        /// <summary>
        /// Stored like the font settings; the Init getter looks it up by the name "TicketSettings".
        /// </summary>
        public TicketSettings TicketSettings
        {
            get { return GetValue<TicketSettings>(); }
            set { SetValue<TicketSettings>(value); }
        }

        /// <summary>
        /// Scalar flag that is copied from GeneralSettingsData by both copy methods below.
        /// </summary>
        [Display(Name = "Allow Duplicate Order", Description = "Set if duplicate orders are allowed to be created.")]
        public bool AllowDuplicateOrder { get { return currentData.AllowDuplicateOrder; } set { UpdateValue(ref currentData.AllowDuplicateOrder, value); } }

        /// <summary>
        /// PercentageAway and its flag AllowPercentageAway are separate values. Setting the amount
        /// does not change the flag, and this class applies no range check to the amount.
        /// </summary>
        [Display(Name = "Price % Away", Description = "Set Price % away.")]
        public decimal PercentageAway { get { return currentData.PercentageAway; } set { UpdateValue(ref currentData.PercentageAway, value); } }

        /// <summary>
        /// On/off flag that pairs with PercentageAway above. The two are reset independently by
        /// name.
        /// </summary>
        [Display(Name = "", Description = "Set if price % away needs to be checked.")]
        public bool AllowPercentageAway { get { return currentData.AllowPercentageAway; } set { UpdateValue(ref currentData.AllowPercentageAway, value); } }

        /// <summary>
        /// Decimal amount paired with AllowCentsAway. It is stored as given, with no check here.
        /// </summary>
        [Display(Name = "Cents Away", Description = "Set cents away.")]
        public decimal CentsAway { get { return currentData.CentsAway; } set { UpdateValue(ref currentData.CentsAway, value); } }

        /// <summary>
        /// On/off flag paired with CentsAway.
        /// </summary>
        [Display(Name = "", Description = "Set if cents away needs to be checked.")]
        public bool AllowCentsAway { get { return currentData.AllowCentsAway; } set { UpdateValue(ref currentData.AllowCentsAway, value); } }

        /// <summary>
        /// Held as a long and paired with the AllowMaxShares flag. Neither is validated in this
        /// class.
        /// </summary>
        [Display(Name = "Max Shares", Description = "Set the maximum shares.")]
        public long MaxShares { get { return currentData.MaxShares; } set { UpdateValue(ref currentData.MaxShares, value); } }

        /// <summary>
        /// On/off flag paired with MaxShares.
        /// </summary>
        [Display(Name = "", Description = "Set if max shares needs to be checked.")]
        public bool AllowMaxShares { get { return currentData.AllowMaxShares; } set { UpdateValue(ref currentData.AllowMaxShares, value); } }

        /// <summary>
        /// Boolean that, per its Display text, selects between error and warning presentation.
        /// </summary>
        [Display(Name = "Message Type", Description = "Shown as error message or warning message")]
        public bool IsErrorMsg { get { return currentData.IsErrorMsg; } set { UpdateValue(ref currentData.IsErrorMsg, value); } }
              

        /// <summary>
        /// Scalar flag that is reset with the other plain values from GeneralSettingsData.
        /// </summary>
        [Display(Name = "Allow Long Sales To Bypass Locate Requirement", Description = "Set if long sales are allowed to bypass locate requirement.")]
        public bool AllowLongSalesBypassLocateReq { get { return currentData.AllowLongSalesBypassLocateReq; } set { UpdateValue(ref currentData.AllowLongSalesBypassLocateReq, value); } }

        /// <summary>
        /// Stored as a free string, so this class does not limit which indicator values are
        /// accepted.
        /// </summary>
        [Display(Name = "Price Change Indicator", Description = "Set the default Price Change Indicator")]
        public string PriceTrendIndicator { get { return currentData.PriceTrendIndicator; } set { UpdateValue(ref currentData.PriceTrendIndicator, value); } }

        /// <summary>
        /// Unlike its neighbours this property has no Display attribute, but both copy methods
        /// still handle it.
        /// </summary>
        public bool MoveAllWindowsAtOnce { get { return currentData.MoveAllWindowsAtOnce; } set { UpdateValue(ref currentData.MoveAllWindowsAtOnce, value); } }

        /// <summary>
        /// Copies all twelve scalar values from SettingData into the current data through the
        /// property setters. Each assignment is followed by an explicit RaisePropertyChanged with
        /// the literal name, so a notification is raised for every field whether or not the value
        /// changed. Fonts, ticket settings and shortcuts are not copied here. A null SettingData
        /// throws at the first read.
        /// </summary>
        public void CurrentSettingsDataObject(GeneralSettingsData SettingData)
        {
            // The literal names passed to RaisePropertyChanged must match the property names, or
            // bound views will not refresh.
            this.AllowDuplicateOrder = SettingData.AllowDuplicateOrder;
            RaisePropertyChanged("AllowDuplicateOrder");
            this.PercentageAway = SettingData.PercentageAway;
            RaisePropertyChanged("PercentageAway");
            this.CentsAway = SettingData.CentsAway;
            RaisePropertyChanged("CentsAway");
            this.MaxShares = SettingData.MaxShares;
            RaisePropertyChanged("MaxShares");
            this.IsErrorMsg = SettingData.IsErrorMsg;
            RaisePropertyChanged("IsErrorMsg");
            this.AllowPercentageAway = SettingData.AllowPercentageAway;
            RaisePropertyChanged("AllowPercentageAway");
            this.AllowCentsAway = SettingData.AllowCentsAway;
            RaisePropertyChanged("AllowCentsAway");
            this.AllowMaxShares = SettingData.AllowMaxShares;
            RaisePropertyChanged("AllowMaxShares");
            this.AllowLongSalesBypassLocateReq = SettingData.AllowLongSalesBypassLocateReq;
            RaisePropertyChanged("AllowLongSalesBypassLocateReq");
            // TimeZone and PriceTrendIndicator are reference-typed, so these assignments copy the
            // string reference from SettingData.
            this.TimeZone = SettingData.TimeZone;
            RaisePropertyChanged("TimeZone");
            this.PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged("PriceTrendIndicator");
            this.MoveAllWindowsAtOnce = SettingData.MoveAllWindowsAtOnce;
            RaisePropertyChanged("MoveAllWindowsAtOnce");
        }

        /// <summary>
        /// Copies only the field named by PropertyName from SettingData, then raises its change.
        /// The switch covers the same twelve names as CurrentSettingsDataObject and has no default
        /// case, so any other name, such as a font, ticket or shortcut property, leaves every value
        /// unchanged.
        /// </summary>
        public void CurrentSettingsDataProperty(GeneralSettingsData SettingData, string PropertyName)
        {
            // Each case's string must equal the property name exactly. ResetDefaultValueOfProperty
            // forwards its unmatched names here unchanged.
            switch (PropertyName)
            {
                case "AllowDuplicateOrder":
                    this.AllowDuplicateOrder = SettingData.AllowDuplicateOrder;
                    RaisePropertyChanged("AllowDuplicateOrder");
                    break;
                case "PercentageAway":
                    this.PercentageAway = SettingData.PercentageAway;
                    RaisePropertyChanged("PercentageAway");
                    break;
                case "CentsAway":
                    this.CentsAway = SettingData.CentsAway;
                    RaisePropertyChanged("CentsAway");
                    break;
                case "MaxShares":
                    this.MaxShares = SettingData.MaxShares;
                    RaisePropertyChanged("MaxShares");
                    break;
                case "IsErrorMsg":
                    this.IsErrorMsg = SettingData.IsErrorMsg;
                    RaisePropertyChanged("IsErrorMsg");
                    break;
                case "AllowPercentageAway":
                    this.AllowPercentageAway = SettingData.AllowPercentageAway;
                    RaisePropertyChanged("AllowPercentageAway");
                    break;
                case "AllowCentsAway":
                    this.AllowCentsAway = SettingData.AllowCentsAway;
                    RaisePropertyChanged("AllowCentsAway");
                    break;
                case "AllowMaxShares":
                    this.AllowMaxShares = SettingData.AllowMaxShares;
                    RaisePropertyChanged("AllowMaxShares");
                    break;
                case "AllowLongSalesBypassLocateReq":
                    this.AllowLongSalesBypassLocateReq = SettingData.AllowLongSalesBypassLocateReq;
                    RaisePropertyChanged("AllowLongSalesBypassLocateReq");
                    break;
                case "TimeZone":
                    this.TimeZone = SettingData.TimeZone;
                    RaisePropertyChanged("TimeZone");
                    break;
                case "PriceTrendIndicator":
                    this.PriceTrendIndicator = SettingData.PriceTrendIndicator;
                    RaisePropertyChanged("PriceTrendIndicator");
                    break;
                // The last case mirrors the last copy in CurrentSettingsDataObject. A new scalar
                // property needs a case here and a copy there to be resettable.
                case "MoveAllWindowsAtOnce":
                    this.MoveAllWindowsAtOnce = SettingData.MoveAllWindowsAtOnce;
                    RaisePropertyChanged("MoveAllWindowsAtOnce");
                    break;
            }
        }
    }
}
