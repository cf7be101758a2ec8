/*
 * Holds the user-editable settings for an options market watch window: seven keyboard shortcuts,
 * nested font, level-one market data and flyout settings objects, and a set of flat display values
 * that are read and written through a data record held by the generic base class. The constructor
 * seeds the shortcuts and nested objects, then hands the base class accessors for the nested
 * editable objects along with a factory for default data. Resetting works at two levels:
 * ResetDefaultValue restores everything it covers at once, while ResetDefaultValueOfProperty sends
 * one name either to a nested object or, through CurrentSettingsDataProperty, to a single flat
 * field copied from a fresh default record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Windows.Forms;
using System.Windows.Input;
using Client.Global.Helper;
using System.Text.Json.Serialization;
using Client.Providers;
using Entity.Attributes;

namespace Client.UI.Settings
{
    /// <summary>
    /// Nested settings and shortcuts live in the base class's value store through
    /// GetValue/SetValue, while flat display values live as fields of the base class's currentData
    /// record of type OptionsMarketWatchSettingsData.
    /// </summary>
    public class OptionsMarketWatchSettings : EditableBindableBase<OptionsMarketWatchSettingsData>

    {
        /// <summary>
        /// Each gesture's key, modifier, display text and shortcut label are set here and set again
        /// by ResetShortcutKeys, so a default changed in one place must be changed in the other or
        /// a reset will give a different binding from a fresh instance.
        /// </summary>
        public OptionsMarketWatchSettings()
        {
            DetachComplexTicket = new MyKeyGestures() { key = Key.N, modifiers = ModifierKeys.Alt, displayString = "Detach Complex Ticket", ShortCut = "Alt + N" };
            AddBuyPutLegToComplexTicket = new MyKeyGestures() { key = Key.X, modifiers = ModifierKeys.Alt, displayString = "Add Buy Leg to Complex for Put", ShortCut = "Alt + X" };
            AddSellPutLegToComplexTicket = new MyKeyGestures() { key = Key.D, modifiers = ModifierKeys.Alt, displayString = "Add Sell Leg to Complex for Put", ShortCut = "Alt + D" };
            AddBuyCallLegToComplexTicket = new MyKeyGestures() { key = Key.Y, modifiers = ModifierKeys.Alt, displayString = "Add Buy Leg to Complex for Call", ShortCut = "Alt + Y" };
            AddSellCallLegToComplexTicket = new MyKeyGestures() { key = Key.U, modifiers = ModifierKeys.Alt, displayString = "Add Sell Leg to Complex for Call", ShortCut = "Alt + U" };
            PopulatePutOptionTicket = new MyKeyGestures() { key = Key.P, modifiers = ModifierKeys.Alt, displayString = "Populate Option Ticket for Put", ShortCut = "Alt + P" };
            PopulateCallOptionTicket = new MyKeyGestures() { key = Key.C, modifiers = ModifierKeys.Alt, displayString = "Populate Option Ticket for Call", ShortCut = "Alt + C" };
            MktDataSettings = new L1MarketDataSettings();
            FlyoutControlSettings = new FlyoutControlSettings();
            WindowFontSettings = new FontSettings();

            // Each lambda looks its object up by property name only when it is invoked, so a
            // nested object later replaced through a property setter is the one returned, not the
            // instance built above. The second argument is passed as a method group, so a fresh
            // default record is produced on each call rather than one shared instance.
            Init(new List<Func<System.ComponentModel.IEditableObject>>()
            {
                () => GetValue<FontSettings>(nameof(WindowFontSettings)),
                () => GetValue<MyKeyGestures>(nameof(PopulatePutOptionTicket)),
                () => GetValue<MyKeyGestures>(nameof(PopulateCallOptionTicket)),
                () => GetValue<MyKeyGestures>(nameof(DetachComplexTicket)),
                () => GetValue<MyKeyGestures>(nameof(AddBuyPutLegToComplexTicket)),
                () => GetValue<MyKeyGestures>(nameof(AddSellPutLegToComplexTicket)),
                () => GetValue<MyKeyGestures>(nameof(AddBuyCallLegToComplexTicket)),
                () => GetValue<MyKeyGestures>(nameof(AddSellCallLegToComplexTicket)),
                () => GetValue<L1MarketDataSettings>(nameof(MktDataSettings)),
                () => GetValue<FlyoutControlSettings>(nameof(FlyoutControlSettings)),
            }, OptionsMarketWatchSettingsData.NewItem);
        }
        /// <summary>
        /// Order matters only in that the shortcut, market data and font objects are reset in place
        /// before the flat fields are copied from a new default record; FlyoutControlSettings is
        /// not touched by this method.
        /// </summary>
        public void ResetDefaultValue()
        {
            ResetShortcutKeys();
            MktDataSettings.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(OptionsMarketWatchSettingsData.NewItem());
        }
        /// <summary>
        /// Names are matched exactly and case-sensitively. "ShortcutsList" is not a property of
        /// this class but is the key that restores all seven gestures together. Any other name goes
        /// to CurrentSettingsDataProperty with a fresh default record, so passing
        /// "DefaultExpiryRange" copies just that one field; a name with no case there, such as
        /// "FlyoutControlSettings" or "SortCriteria", leaves everything unchanged.
        /// </summary>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            switch (PropertyName)
            {
                case "MktDataSettings":
                    MktDataSettings.SetDefaultValue();
                    break;
                case "WindowFontSettings":
                    WindowFontSettings.SetDefaultValue();
                    break;
                case "ShortcutsList":
                    ResetShortcutKeys();
                    break;
                default:
                    CurrentSettingsDataProperty(OptionsMarketWatchSettingsData.NewItem(), PropertyName);
                    break;

            }
        }
        /// <summary>
        /// The existing gesture objects are updated field by field instead of being replaced, so
        /// the property setters and SetValue are never called, and any code holding a reference to
        /// a gesture sees the restored values on that same object.
        /// </summary>
        public void ResetShortcutKeys()
        {
            DetachComplexTicket.key = Key.N;
            DetachComplexTicket.modifiers = ModifierKeys.Alt;
            DetachComplexTicket.displayString = "Detach Complex Ticket";
            DetachComplexTicket.ShortCut = "Alt + N";

            AddBuyPutLegToComplexTicket.key = Key.X;
            AddBuyPutLegToComplexTicket.modifiers = ModifierKeys.Alt;
            AddBuyPutLegToComplexTicket.displayString = "Add Buy Leg to Complex for Put";
            AddBuyPutLegToComplexTicket.ShortCut = "Alt + X";

            AddSellPutLegToComplexTicket.key = Key.D;
            AddSellPutLegToComplexTicket.modifiers = ModifierKeys.Alt;
            AddSellPutLegToComplexTicket.displayString = "Add Sell Leg to Complex for Put";
            AddSellPutLegToComplexTicket.ShortCut = "Alt + D";

            AddBuyCallLegToComplexTicket.key = Key.Y;
            AddBuyCallLegToComplexTicket.modifiers = ModifierKeys.Alt;
            AddBuyCallLegToComplexTicket.displayString = "Add Buy Leg to Complex for Call";
            AddBuyCallLegToComplexTicket.ShortCut = "Alt + Y";

            AddSellCallLegToComplexTicket.key = Key.U;
            AddSellCallLegToComplexTicket.modifiers = ModifierKeys.Alt;
            AddSellCallLegToComplexTicket.displayString = "Add Sell Leg to Complex for Call";
            AddSellCallLegToComplexTicket.ShortCut = "Alt + U";

            PopulatePutOptionTicket.key = Key.P;
            PopulatePutOptionTicket.modifiers = ModifierKeys.Alt;
            PopulatePutOptionTicket.displayString = "Populate Option Ticket for Put";
            PopulatePutOptionTicket.ShortCut = "Alt + P";

            PopulateCallOptionTicket.key = Key.C;
            PopulateCallOptionTicket.modifiers = ModifierKeys.Alt;
            PopulateCallOptionTicket.displayString = "Populate Option Ticket for Call";
            PopulateCallOptionTicket.ShortCut = "Alt + C";
        }

        #region Properties


        /// <summary>
        /// As with the other nested settings below, the getter and setter pass no key, yet the
        /// constructor reads the same value with nameof(WindowFontSettings), so the property name
        /// acts as the storage key and renaming a property means updating those lookups too.
        /// </summary>
        public FontSettings WindowFontSettings
        {
            get => GetValue<FontSettings>(); set => SetValue(value);
        }
        public L1MarketDataSettings MktDataSettings { get => GetValue<L1MarketDataSettings>(); set => SetValue(value); }

        public FlyoutControlSettings FlyoutControlSettings { get => GetValue<FlyoutControlSettings>(); set => SetValue(value); }

        public MyKeyGestures DetachComplexTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures AddBuyPutLegToComplexTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures AddSellPutLegToComplexTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures AddBuyCallLegToComplexTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures AddSellCallLegToComplexTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures PopulatePutOptionTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures PopulateCallOptionTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }

        #endregion

        #region DisplaySettingsData

        /// <summary>
        /// Each flat property below reads its field straight from currentData and writes it through
        /// UpdateValue by reference, so the record held by the base class is changed in place and
        /// no separate backing field exists.
        /// </summary>
        [Display(Name = "Implied Volatility Format", Description = "Choose required format for Implied Volatility fields.")]
        public bool IsPercentageImpliedVolatility { get => currentData.IsPercentageImpliedVolatility; set { UpdateValue(ref currentData.IsPercentageImpliedVolatility, value); } }


        [Display(Name = "Delta Format", Description = "Choose required format for Delta field.")]
        public bool IsPercentageDelta { get => currentData.IsPercentageDelta; set { UpdateValue(ref currentData.IsPercentageDelta, value); } }

        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed { get => currentData.IsConfirmationMessageboxAllowed; set { UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value); } }


        /// <summary>
        /// The assigned value is passed through SettingActions.CheckDoubleClickEvent, together with
        /// the window name, before it is stored, so what the getter returns later can differ from
        /// what was assigned.
        /// </summary>
        [Display(Name = "Perform Action", Description = "Choose action to be performed on Single Click")]
        public string CommandForSingleClick { get => currentData.CommandForSingleClick; set { UpdateValue(ref currentData.CommandForSingleClick, SettingActions.CheckDoubleClickEvent(value, "OptionsMarketWatchWindow")); } }

        /// <summary>
        /// SortCriteria has no case in CurrentSettingsDataObject or CurrentSettingsDataProperty, so
        /// neither a full reset nor a reset by name changes it.
        /// </summary>
        [Display(Name = "Sort By ", Description = "Show Sort by StrikePx and Expiry")]
        public string SortCriteria { get => currentData.SortCriteria; set { UpdateValue(ref currentData.SortCriteria, value); } }


        [Display(Name = "Expiries Range", Description = "Set the default Expiries Range")]
        public int DefaultExpiryRange { get => currentData.DefaultExpiryRange; set { UpdateValue(ref currentData.DefaultExpiryRange, value); } }


        [Display(Name = "Strike Px Range", Description = "Set the default Strike Price Range")]
        public int DefaultStrikePxRange { get => currentData.DefaultStrikePxRange; set { UpdateValue(ref currentData.DefaultStrikePxRange, value); } }


        [Display(Name = "Select All Expiries", Description = "Set the default All Expiries")]
        public bool DefaultSelectAllExpiry { get => currentData.DefaultSelectAllExpiry; set { UpdateValue(ref currentData.DefaultSelectAllExpiry, value); } }

        [Display(Name = "Select All Strike Px", Description = "Set the default All Strike Prices")]
        public bool DefaultSelectAllStrikePx { get => currentData.DefaultSelectAllStrikePx; set { UpdateValue(ref currentData.DefaultSelectAllStrikePx, value); } }


        [Display(Name = "Group By Months", Description = "Set the default Group By Month")]
        public bool DefaultGroupByMonth { get => currentData.DefaultGroupByMonth; set { UpdateValue(ref currentData.DefaultGroupByMonth, value); } }

        [Display(Name = "Group By Expiries", Description = "Set the default Group By Expiries")]
        public bool DefaultGroupByExpiry { get => currentData.DefaultGroupByExpiry; set { UpdateValue(ref currentData.DefaultGroupByExpiry, value); } }


        [Display(Name = "Sort By", Description = "Set the default Sorting")]
        public string DefaultSortCriteria { get => currentData.DefaultSortCriteria; set { UpdateValue(ref currentData.DefaultSortCriteria, value); } }

        [Display(Name = "Show Strike Px", Description = "Set the default value to show or hide strike column")]
        public bool ShowStrikePrice { get => currentData.ShowStrikePrice; set { UpdateValue(ref currentData.ShowStrikePrice, value); } }

        /// <summary>
        /// The stored value is a plain flag; any filtering of strikes by multiples of 0.5 is done
        /// by whatever reads it.
        /// </summary>
        [Display(Name = "Hide Non-Standard Strike Px", Description = "Enable to hide options with non-standard strike prices (not multiples of 0.5).")]
        public bool ShowStrikePxMultipleOfHalfOnly { get => currentData.ShowStrikePxMultipleOfHalfOnly; set { UpdateValue(ref currentData.ShowStrikePxMultipleOfHalfOnly, value); } }

        [Display(Name = "Price Change Indicator", Description = "Set the default Price Change Indicator")]
        public string PriceTrendIndicator { get => currentData.PriceTrendIndicator; set { UpdateValue(ref currentData.PriceTrendIndicator, value); } }

        [Display(Name = "Decimal Format", Description = "Set the Decimal Places for Vol and Greek data.")]
        public string VolGreekFormat { get => currentData.VolGreekFormat; set { UpdateValue(ref currentData.VolGreekFormat, value); } }
        #endregion
        /// <summary>
        /// Each field is assigned through its public setter, so UpdateValue runs and
        /// CommandForSingleClick goes through CheckDoubleClickEvent just as a user edit would.
        /// RaisePropertyChanged is then called explicitly for every field, so bindings are told
        /// about all of them whether or not UpdateValue raised a notification itself. The record
        /// passed in is only read, never stored.
        /// </summary>
        public void CurrentSettingsDataObject(OptionsMarketWatchSettingsData SettingData)
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));

            CommandForSingleClick = SettingData.CommandForSingleClick;
            RaisePropertyChanged(nameof(CommandForSingleClick));

            DefaultExpiryRange = SettingData.DefaultExpiryRange;
            RaisePropertyChanged(nameof(DefaultExpiryRange));

            DefaultSelectAllExpiry = SettingData.DefaultSelectAllExpiry;
            RaisePropertyChanged(nameof(DefaultSelectAllExpiry));

            DefaultSelectAllStrikePx = SettingData.DefaultSelectAllStrikePx;
            RaisePropertyChanged(nameof(DefaultSelectAllStrikePx));


            DefaultGroupByMonth = SettingData.DefaultGroupByMonth;
            RaisePropertyChanged(nameof(DefaultGroupByMonth));


            DefaultGroupByExpiry = SettingData.DefaultGroupByExpiry;
            RaisePropertyChanged(nameof(DefaultGroupByExpiry));

            DefaultStrikePxRange = SettingData.DefaultStrikePxRange;
            RaisePropertyChanged(nameof(DefaultStrikePxRange));

            DefaultSortCriteria = SettingData.DefaultSortCriteria;
            RaisePropertyChanged(nameof(DefaultSortCriteria));


            PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged(nameof(PriceTrendIndicator));

            ShowStrikePrice = SettingData.ShowStrikePrice;
            RaisePropertyChanged(nameof(ShowStrikePrice));

            ShowStrikePxMultipleOfHalfOnly = SettingData.ShowStrikePxMultipleOfHalfOnly;
            RaisePropertyChanged(nameof(ShowStrikePxMultipleOfHalfOnly));


            IsPercentageImpliedVolatility = SettingData.IsPercentageImpliedVolatility;
            RaisePropertyChanged(nameof(IsPercentageImpliedVolatility));


            IsPercentageDelta = SettingData.IsPercentageDelta;
            RaisePropertyChanged(nameof(IsPercentageDelta));



            // VolGreekFormat is copied last; the order of these assignments has no effect on the
            // others, since each one writes a different field.
            VolGreekFormat = SettingData.VolGreekFormat;
            RaisePropertyChanged(nameof(VolGreekFormat));
        }

        /// <summary>
        /// Works like CurrentSettingsDataObject but for one field only. The switch has no default
        /// branch, so a name that matches no case, including a nested settings name, makes the call
        /// do nothing. The case labels must match the property names exactly, because
        /// ResetDefaultValueOfProperty passes names through unchanged.
        /// </summary>
        public void CurrentSettingsDataProperty(OptionsMarketWatchSettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {

                case "IsConfirmationMessageboxAllowed":
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
                    break;
                case "CommandForSingleClick":
                    CommandForSingleClick = SettingData.CommandForSingleClick;
                    RaisePropertyChanged(nameof(CommandForSingleClick));
                    break;
                case "DefaultExpiryRange":
                    DefaultExpiryRange = SettingData.DefaultExpiryRange;
                    RaisePropertyChanged(nameof(DefaultExpiryRange));
                    break;
                case "DefaultSelectAllExpiry":
                    DefaultSelectAllExpiry = SettingData.DefaultSelectAllExpiry;
                    RaisePropertyChanged(nameof(DefaultSelectAllExpiry));
                    break;
                case "DefaultSelectAllStrikePx":
                    DefaultSelectAllStrikePx = SettingData.DefaultSelectAllStrikePx;
                    RaisePropertyChanged(nameof(DefaultSelectAllStrikePx));
                    break;
                case "DefaultGroupByMonth":
                    DefaultGroupByMonth = SettingData.DefaultGroupByMonth;
                    RaisePropertyChanged(nameof(DefaultGroupByMonth));
                    break;
                case "DefaultGroupByExpiry":
                    DefaultGroupByExpiry = SettingData.DefaultGroupByExpiry;
                    RaisePropertyChanged(nameof(DefaultGroupByExpiry));
                    break;
                case "DefaultStrikePxRange":
                    DefaultStrikePxRange = SettingData.DefaultStrikePxRange;
                    RaisePropertyChanged(nameof(DefaultStrikePxRange));
                    break;
                case "DefaultSortCriteria":
                    DefaultSortCriteria = SettingData.DefaultSortCriteria;
                    RaisePropertyChanged(nameof(DefaultSortCriteria));
                    break;
                case "PriceTrendIndicator":
                    PriceTrendIndicator = SettingData.PriceTrendIndicator;
                    RaisePropertyChanged(nameof(PriceTrendIndicator));
                    break;
                case "ShowStrikePrice":
                    ShowStrikePrice = SettingData.ShowStrikePrice;
                    RaisePropertyChanged(nameof(ShowStrikePrice));
                    break;
                case "ShowStrikePxMultipleOfHalfOnly":
                    ShowStrikePxMultipleOfHalfOnly = SettingData.ShowStrikePxMultipleOfHalfOnly;
                    RaisePropertyChanged(nameof(ShowStrikePxMultipleOfHalfOnly));
                    break;
                case "IsPercentageImpliedVolatility":
                    IsPercentageImpliedVolatility = SettingData.IsPercentageImpliedVolatility;
                    RaisePropertyChanged(nameof(IsPercentageImpliedVolatility));
                    break;
                case "IsPercentageDelta":
                    IsPercentageDelta = SettingData.IsPercentageDelta;
                    RaisePropertyChanged(nameof(IsPercentageDelta));
                    break;
                case "VolGreekFormat":
                    VolGreekFormat = SettingData.VolGreekFormat;
                    RaisePropertyChanged(nameof(VolGreekFormat));
                    break;
            }
        }

    }

    /// <summary>
    /// Separate record holding the confirmation flag for an option ticket, using the same NewItem
    /// factory pattern as the market watch data.
    /// </summary>
    [CurrentSettingsData]
    public struct OptionTicketSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;

        /// <summary>
        /// Because a struct's default value has every bool set to false, NewItem is the way to get
        /// the intended default with confirmation turned on; new OptionTicketSettingsData() or
        /// default would give false.
        /// </summary>
        public static OptionTicketSettingsData NewItem()
        {
            return new OptionTicketSettingsData
            {
                IsConfirmationMessageboxAllowed = true
            };
        }
    }

}
