/*
 * Stores the L2 window's settings in two places. Six child settings objects (font, tier colours,
 * ticket, general and L2 market data, child orders) live in the base class's GetValue/SetValue
 * store. Seven scalar options live in a currentData struct of type L2SettingsData. The constructor
 * builds every child first, then hands Init a getter for each child and L2SettingsData.NewItem as
 * the factory for scalar defaults. A full reset calls each child's own reset and copies a fresh
 * L2SettingsData into the scalars. A single-property reset routes a property name to whichever
 * child or scalar owns it.
 */
using Client.Global.Helper;
using Client.UI.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace Client.UI.Settings
{
    public class L2Settings : EditableBindableBase<L2SettingsData>
    {
        public L2Settings() : base()
        {
            WindowFontSettings = new FontSettings();
            _TierColor = new TierColor();
            TicketSettings = new TicketSettings();
            MktDataSettings = new L1MarketDataSettings();
            L2OrderInfoLocation = L2OrderInfoLocation.Top;
            L2MktDataSettings = new L1MarketDataSettings();
            // The L2 market-data set starts with a four-decimal price format, so "n4" shows 12.5
            // as 12.5000, while MktDataSettings keeps the defaults of its own constructor.
            L2MktDataSettings.PriceFormat = "n4";
            RaisePropertyChanged("PriceFormat");
            L2ChildOrderSettings = new ChildOrderSettings();

            // Each getter looks its child up by property name each time it is invoked rather than
            // capturing the object just built. A child later replaced through its setter is
            // therefore the one Init's consumers get back. The strings must stay equal to the
            // property names declared below.
            Init(new List<Func<IEditableObject>>()
            {
                () => GetValue<FontSettings>("WindowFontSettings"),
                () => GetValue<TierColor>("_TierColor"),
                () => GetValue<TicketSettings>("TicketSettings"),
                () => GetValue<L1MarketDataSettings>("MktDataSettings"),
                () => GetValue<L1MarketDataSettings>("L2MktDataSettings"),
                () => GetValue<ChildOrderSettings>("L2ChildOrderSettings")
            }, L2SettingsData.NewItem);
        }

        #region method
        /// <summary>
        /// Resets every child and every scalar option in turn.
        /// </summary>
        public void ResetDefaultValue()
        {
            _TierColor.SetDefaultValue();
            MktDataSettings.SetDefaultValue();
            // L2MktDataSettings gets an explicit data object instead of SetDefaultValue, keeping
            // its four-decimal price format. "###,##0" groups thousands and shows no decimals, so
            // 1234567 appears as 1,234,567 and 0 as 0.
            L2MktDataSettings.CurrentSettingsDataObject(new L1MarketDataSettingsData() { PriceFormat = "n4", QuantityFormat = "###,##0" });
            TicketSettings.SetDefaultValue();
            L2ChildOrderSettings.SetDefaultValue();
            // Replaces all scalar options with the values from L2SettingsData.NewItem, which turns
            // both arrow-key options off and the other flags on.
            CurrentSettingsDataObject(L2SettingsData.NewItem());
            // ResetShortcutKeys runs after TicketSettings.SetDefaultValue, so the fixed Alt
            // bindings it writes are what remain on TicketSettings's shortcut entries.
            ResetShortcutKeys();
            WindowFontSettings.SetDefaultValue();
        }
        /// <summary>
        /// Dispatches a single reset by property name. Each case reaches the object or field that
        /// owns the value, using that owner's own defaults.
        /// </summary>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            switch (PropertyName)
            {
                case "_TierColor":
                    _TierColor.SetDefaultValue();
                    break;
                // These two names reset only MktDataSettings, from
                // L1MarketDataSettingsData.NewItem; L2MktDataSettings is left as it is.
                case "PriceFormat":
                case "PriceTrendIndicator":
                    MktDataSettings.CurrentSettingsDataProperty(L1MarketDataSettingsData.NewItem(), PropertyName);
                    break;
                // Same four-decimal defaults as the full reset above, not
                // L1MarketDataSettingsData.NewItem.
                case "L2MktDataSettings":
                    L2MktDataSettings.CurrentSettingsDataObject(new L1MarketDataSettingsData() { PriceFormat = "n4", QuantityFormat = "###,##0" });
                    break;
                case "L2ChildOrderSettings":
                    L2ChildOrderSettings.SetDefaultValue();
                    break;
                // Scalar options kept in currentData are reset one field at a time from a fresh
                // L2SettingsData.
                case "OrderDataLocation":
                case "IsUpDownArrowKeysAllowed":
                case "IsLeftRightArrowKeysAllowed":
                case "IsConfirmationMessageboxAllowed":
                case "IsL2BorderLinesAllowed":
                case "CheckOpenOrders":
                    CurrentSettingsDataProperty(L2SettingsData.NewItem(), PropertyName);
                    break;
                case "WindowFontSettings":
                    WindowFontSettings.SetDefaultValue();
                    break;
                case "ShortcutsList":
                    ResetShortcutKeys();
                    break;
                // Every name not matched above is forwarded to TicketSettings, which resets that
                // property from TicketSettingsData.NewItem.
                default:
                    TicketSettings.CurrentSettingsDataProperty(TicketSettingsData.NewItem(), PropertyName);
                    break;
            }
        }
        /// <summary>
        /// Writes fixed Alt-key bindings to the ten shortcut entries on TicketSettings. Each
        /// entry's key, modifiers, display text and ShortCut label are set together. Nothing here
        /// derives the label from the key, so changing a binding means editing both the key and the
        /// "Alt + X" text.
        /// </summary>
        public void ResetShortcutKeys()
        {

            TicketSettings.BuyOrder.key = System.Windows.Input.Key.B;
            TicketSettings.BuyOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.BuyOrder.displayString = "Buy Order";
            TicketSettings.BuyOrder.ShortCut = "Alt + B";

            TicketSettings.SellOrder.key = System.Windows.Input.Key.S;
            TicketSettings.SellOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.SellOrder.displayString = "Sell Order";
            TicketSettings.SellOrder.ShortCut = "Alt + S";

            TicketSettings.ShortSellOrder.key = System.Windows.Input.Key.H;
            TicketSettings.ShortSellOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.ShortSellOrder.displayString = "Shortsell Order";
            TicketSettings.ShortSellOrder.ShortCut = "Alt + H";

            TicketSettings.ClearTicket.key = System.Windows.Input.Key.C;
            TicketSettings.ClearTicket.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.ClearTicket.displayString = "Clear Ticket";
            TicketSettings.ClearTicket.ShortCut = "Alt + C";

            TicketSettings.ModifyOrder.key = System.Windows.Input.Key.M;
            TicketSettings.ModifyOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.ModifyOrder.displayString = "Modify Order";
            TicketSettings.ModifyOrder.ShortCut = "Alt + M";

            TicketSettings.CancelAllOrder.key = System.Windows.Input.Key.J;
            TicketSettings.CancelAllOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.CancelAllOrder.displayString = "Cancel All Orders";
            TicketSettings.CancelAllOrder.ShortCut = "Alt + J";

            TicketSettings.CancelBuyOrder.key = System.Windows.Input.Key.K;
            TicketSettings.CancelBuyOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.CancelBuyOrder.displayString = "Cancel All Buy Orders";
            TicketSettings.CancelBuyOrder.ShortCut = "Alt + K";

            TicketSettings.CancelSellOrder.key = System.Windows.Input.Key.O;
            TicketSettings.CancelSellOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.CancelSellOrder.displayString = "Cancel All Sell Orders";
            TicketSettings.CancelSellOrder.ShortCut = "Alt + O";

            TicketSettings.CancelShortOrder.key = System.Windows.Input.Key.P;
            TicketSettings.CancelShortOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.CancelShortOrder.displayString = "Cancel All Short Orders";
            TicketSettings.CancelShortOrder.ShortCut = "Alt + P";

            TicketSettings.CancelLastOrder.key = System.Windows.Input.Key.L;
            TicketSettings.CancelLastOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            TicketSettings.CancelLastOrder.displayString = "Cancel Last Order";
            TicketSettings.CancelLastOrder.ShortCut = "Alt + L";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Child settings objects are kept in the base class's value store through GetValue and
        /// SetValue, not in currentData.
        /// </summary>
        public FontSettings WindowFontSettings { get => GetValue<FontSettings>(); set => SetValue(value); }
        /// <summary>
        /// Serialized to XML under the element name TierColor rather than the property name.
        /// </summary>
        [XmlElement("TierColor")]
        public TierColor _TierColor { get => GetValue<TierColor>(); set => SetValue(value); }
        public TicketSettings TicketSettings { get => GetValue<TicketSettings>(); set => SetValue(value); }
        public L1MarketDataSettings MktDataSettings { get => GetValue<L1MarketDataSettings>(); set => SetValue(value); }
        public L1MarketDataSettings L2MktDataSettings { get => GetValue<L1MarketDataSettings>(); set => SetValue(value); }
        public ChildOrderSettings L2ChildOrderSettings { get => GetValue<ChildOrderSettings>(); set => SetValue(value); }
        /// <summary>
        /// Unlike the children above, this value is a field of currentData, written through
        /// UpdateValue by reference.
        /// </summary>
        public L2OrderInfoLocation L2OrderInfoLocation { get => currentData.L2OrderInfoLocation; set => UpdateValue(ref currentData.L2OrderInfoLocation, value); }
        #endregion
        #region Methods

        /// <summary>
        /// Appends one conditional-format entry per string property of TierColor to the caller's
        /// collection; nothing is cleared first. Each entry is named after the property. Its
        /// background brush is parsed by BrushConverter from that property's value on _TierColor,
        /// for example "#FF0000" for red. The foreground is chosen by UIHelper from the same colour
        /// string. A value BrushConverter cannot parse makes the call throw.
        /// </summary>
        public void GetPredefinedFormats(FormatInfoCollection predefinedFormats)
        {
            foreach (PropertyDescriptor propertyDescriptor in TierColor.properties)
            {
                // Properties of other types are skipped and produce no format entry.
                if (propertyDescriptor.PropertyType == typeof(String))
                    predefinedFormats.Add(new FormatInfo
                    {
                        FormatName = propertyDescriptor.Name,
                        DisplayName = propertyDescriptor.Name,
                        Format = new Format
                        {
                            Background = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFromString((string)propertyDescriptor.GetValue(_TierColor)),
                            Foreground = UIHelper.UpdateForegroundColorAccordingToBackgroundColor((string)propertyDescriptor.GetValue(_TierColor)),
                        }
                    });
            }
        }

        #endregion
        #region GeneralSetting
        /// <summary>
        /// These options read and write fields of currentData directly. The values copied in by
        /// CurrentSettingsDataObject and CurrentSettingsDataProperty pass through these setters.
        /// </summary>
        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed { get => currentData.IsConfirmationMessageboxAllowed; set => UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value); }

        [Display(Name = "L2 Border Lines", Description = "Show L2 Border Lines")]
        public bool IsL2BorderLinesAllowed { get => currentData.IsL2BorderLinesAllowed; set => UpdateValue(ref currentData.IsL2BorderLinesAllowed, value); }

        [Display(Name = "Open Orders By Default", Description = "Check Open Orders")]
        public bool CheckOpenOrders { get => currentData.CheckOpenOrders; set => UpdateValue(ref currentData.CheckOpenOrders, value); }

        [Display(Name = "Order Placement", Description = "Show Orders on top or bottom or on price level")]
        public OrderDataLocation OrderDataLocation { get => currentData.OrderDataLocation; set => UpdateValue(ref currentData.OrderDataLocation, value); }

        [Display(Name = "Up/Down arrow keys to update Price", Description = "Reserve Up/Down arrow keys as shortcuts to Increase/Decrease Price")]
        public bool IsUpDownArrowKeysAllowed { get => currentData.IsUpDownArrowKeysAllowed; set => UpdateValue(ref currentData.IsUpDownArrowKeysAllowed, value); }

        [Display(Name = "Right/Left arrow keys to update Quantity", Description = "Reserve Right/Left arrow keys as shortcuts to Increase/Decrease Quantity")]
        public bool IsLeftRightArrowKeysAllowed { get => currentData.IsLeftRightArrowKeysAllowed; set => UpdateValue(ref currentData.IsLeftRightArrowKeysAllowed, value); }

        #endregion

        #region CurrentSettingsDataHandling
        /// <summary>
        /// Copies all seven scalar fields of SettingData through the property setters, so each
        /// write goes through UpdateValue. PropertyChanged is then raised again by name for each
        /// field. Child settings objects are not touched here.
        /// </summary>
        public void CurrentSettingsDataObject(L2SettingsData SettingData)
        {
            L2OrderInfoLocation = SettingData.L2OrderInfoLocation;
            RaisePropertyChanged("L2OrderInfoLocation");
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged("IsConfirmationMessageboxAllowed");
            IsL2BorderLinesAllowed = SettingData.IsL2BorderLinesAllowed;
            RaisePropertyChanged("IsL2BorderLinesAllowed");
            OrderDataLocation = SettingData.OrderDataLocation;
            RaisePropertyChanged("OrderDataLocation");
            CheckOpenOrders = SettingData.CheckOpenOrders;
            RaisePropertyChanged("CheckOpenOrders");
            IsUpDownArrowKeysAllowed = SettingData.IsUpDownArrowKeysAllowed;
            RaisePropertyChanged("IsUpDownArrowKeysAllowed");
            IsLeftRightArrowKeysAllowed = SettingData.IsLeftRightArrowKeysAllowed;
            RaisePropertyChanged("IsLeftRightArrowKeysAllowed");
        }
        /// <summary>
        /// Copies one scalar field by name. Names that are not one of the seven scalars fall to the
        /// default case and change nothing. ResetDefaultValueOfProperty calls this for the scalar
        /// names it routes here.
        /// </summary>
        public void CurrentSettingsDataProperty(L2SettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                case "L2OrderInfoLocation":
                    L2OrderInfoLocation = SettingData.L2OrderInfoLocation;
                    RaisePropertyChanged("L2OrderInfoLocation");
                    break;
                case "IsConfirmationMessageboxAllowed":
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged("IsConfirmationMessageboxAllowed");
                    break;
                case "IsL2BorderLinesAllowed":
                    IsL2BorderLinesAllowed = SettingData.IsL2BorderLinesAllowed;
                    RaisePropertyChanged("IsL2BorderLinesAllowed");
                    break;
                case "OrderDataLocation":
                    OrderDataLocation = SettingData.OrderDataLocation;
                    RaisePropertyChanged("OrderDataLocation");
                    break;
                case "CheckOpenOrders":
                    CheckOpenOrders = SettingData.CheckOpenOrders;
                    RaisePropertyChanged("CheckOpenOrders");
                    break;
                case "IsUpDownArrowKeysAllowed":
                    IsUpDownArrowKeysAllowed = SettingData.IsUpDownArrowKeysAllowed;
                    RaisePropertyChanged("IsUpDownArrowKeysAllowed");
                    break;
                case "IsLeftRightArrowKeysAllowed":
                    IsLeftRightArrowKeysAllowed = SettingData.IsLeftRightArrowKeysAllowed;
                    RaisePropertyChanged("IsLeftRightArrowKeysAllowed");
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
