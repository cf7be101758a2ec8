/*
 * Holds the option ticket window's settings: nested font, market-data, ticket and flyout settings
 * objects, five Alt-key shortcuts, and one flag kept in an OptionTicketSettingsData struct. The
 * constructor creates the nested objects and shortcuts, then hands Init getters for them along
 * with the NewItem factory. Both the full reset and the per-property reset pass work to the nested
 * object that owns the setting, usually giving it a freshly built default data item. The defaults
 * therefore live in the NewItem factories and in the literal shortcut values.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Entity.Attributes;
using Client.Global.Helper;
using Newtonsoft.Json;
using Client.UI.Data;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;

namespace Client.UI.Settings
{
    public class OptionTicketSettings : EditableBindableBase<OptionTicketSettingsData>
    {
        public OptionTicketSettings()
        {
           // Each nested object and shortcut is assigned before Init is called, so the getter
           // lambdas handed to it reach populated values.
           MktDataSettings = new L1MarketDataSettings();
            TicketSettings = new TicketSettings();
            WindowFontSettings = new FontSettings();
            FlyoutControlSettings = new FlyoutControlSettings();
            // These default keys and labels are repeated literally in ResetShortcutKeys; change
            // both together or a reset will differ from a fresh instance.
            SendBUYOpenkey = new MyKeyGestures { key = Key.Q, modifiers = ModifierKeys.Alt, displayString = "Buy Open",ShortCut="Alt + Q" };
            SendBUYClosekey = new MyKeyGestures { key = Key.W, modifiers = ModifierKeys.Alt, displayString = "Buy Close",ShortCut="Alt + W" };
            SendSELLOpenkey = new MyKeyGestures { key = Key.T, modifiers = ModifierKeys.Alt, displayString = "Sell Open",ShortCut="Alt + T" };
            SendSELLClosekey = new MyKeyGestures { key = Key.Y, modifiers = ModifierKeys.Alt, displayString = "Sell Close",ShortCut="Alt + Y" };
            ClearFieldskey = new MyKeyGestures { key = Key.Z, modifiers = ModifierKeys.Alt, displayString = "Clear Ticket",ShortCut="Alt + Z" };

            // NewItem is passed as a method group, a factory for default data, not an already
            // built item.
            Init(new() { () => GetValue<FontSettings>(nameof(WindowFontSettings)), () => GetValue<L1MarketDataSettings>(nameof(MktDataSettings)),
                () => GetValue<TicketSettings>(nameof(TicketSettings)), () => GetValue<MyKeyGestures>(nameof(SendBUYOpenkey)), () => GetValue<MyKeyGestures>(nameof(SendBUYClosekey)), () => GetValue<MyKeyGestures>(nameof(SendSELLOpenkey)),
            () => GetValue<MyKeyGestures>(nameof(SendSELLClosekey)), () => GetValue<MyKeyGestures>(nameof(ClearFieldskey))}, OptionTicketSettingsData.NewItem);
        }

        /// <summary>
        /// Restores everything: market-data, font and flyout objects to their own defaults,
        /// shortcuts to Alt+Q/W/T/Y/Z, the confirmation flag from a fresh NewItem, and finally the
        /// ticket settings.
        /// </summary>
        public void ResetDefaultValue()
        {
            MktDataSettings.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            FlyoutControlSettings.SetDefaultValue();
            ResetShortcutKeys();
            CurrentSettingsDataObject(OptionTicketSettingsData.NewItem());
            TicketSettings.SetDefaultValue();
        }

        /// <summary>
        /// Routes a single-setting reset by name. "ShortcutsList" and
        /// "OptionFieldPlacementSettings" are literal keys rather than property names, so callers
        /// must send exactly those strings. Any unmatched name falls to TicketSettings with a fresh
        /// TicketSettingsData default.
        /// </summary>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            switch (PropertyName)
            {
                // nameof makes these labels "PriceFormat" and "PriceTrendIndicator"; the
                // market-data object resets just that one property from a fresh default item.
                case nameof(L1MarketDataSettings.PriceFormat):
                case nameof(L1MarketDataSettings.PriceTrendIndicator):
                    MktDataSettings.CurrentSettingsDataProperty(L1MarketDataSettingsData.NewItem(), PropertyName);
                    break;
                case nameof(WindowFontSettings):
                    WindowFontSettings.SetDefaultValue();
                    break;
                case "ShortcutsList":
                    ResetShortcutKeys();
                    break;
                case "OptionFieldPlacementSettings":
                    FlyoutControlSettings.SetDefaultValue();
                    break;
                case nameof(OptionTicketSettingsData.IsConfirmationMessageboxAllowed):
                    CurrentSettingsDataProperty(OptionTicketSettingsData.NewItem(), PropertyName);
                    break;
                default:
                    TicketSettings.CurrentSettingsDataProperty(TicketSettingsData.NewItem(), PropertyName);
                    break;
            }

        }

        /// <summary>
        /// These assignments go through property getters and compile, so MyKeyGestures is a
        /// reference type; the existing instances are changed in place rather than replaced.
        /// </summary>
        public void ResetShortcutKeys()
        {
            SendBUYOpenkey.key = Key.Q;
            SendBUYOpenkey.modifiers = ModifierKeys.Alt;
            SendBUYOpenkey.displayString = "Buy Open";
            SendBUYOpenkey.ShortCut = "Alt + Q";
            SendBUYClosekey.key = Key.W;
            SendBUYClosekey.modifiers = ModifierKeys.Alt;
            SendBUYClosekey.displayString = "Buy Close";
            SendBUYClosekey.ShortCut = "Alt + W";
            SendSELLOpenkey.key = Key.T;
            SendSELLOpenkey.modifiers = ModifierKeys.Alt;
            SendSELLOpenkey.displayString = "Sell Open";
            SendSELLOpenkey.ShortCut = "Alt + T";
            SendSELLClosekey.key = Key.Y;
            SendSELLClosekey.modifiers = ModifierKeys.Alt;
            SendSELLClosekey.displayString = "Sell Close";
            SendSELLClosekey.ShortCut = "Alt + Y";
            ClearFieldskey.key = Key.Z;
            ClearFieldskey.modifiers = ModifierKeys.Alt;
            ClearFieldskey.displayString = "Clear Ticket";
            ClearFieldskey.ShortCut = "Alt + Z";
        }

        public FontSettings WindowFontSettings { get => GetValue<FontSettings>(); set => SetValue(value); }
        public FlyoutControlSettings FlyoutControlSettings { get => GetValue<FlyoutControlSettings>(); set => SetValue(value); }
        public L1MarketDataSettings MktDataSettings { get => GetValue<L1MarketDataSettings>(); set => SetValue(value); }
       
        public TicketSettings TicketSettings { get => GetValue<TicketSettings>(); set => SetValue(value); }

        /// <summary>
        /// Unlike the object-valued properties, this flag lives in the currentData struct and is
        /// written by reference through UpdateValue.
        /// </summary>
        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed
        {
            get => currentData.IsConfirmationMessageboxAllowed;
            set => UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value);
        }

        public MyKeyGestures SendBUYOpenkey { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures SendBUYClosekey { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures SendSELLOpenkey { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures SendSELLClosekey { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures ClearFieldskey { get => GetValue<MyKeyGestures>(); set => SetValue(value); }

        /// <summary>
        /// ResetDefaultValue passes NewItem() here; PropertyChanged is raised explicitly after the
        /// assignment.
        /// </summary>
        public void CurrentSettingsDataObject(OptionTicketSettingsData SettingData)
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
        }
        /// <summary>
        /// Only IsConfirmationMessageboxAllowed is handled; any other name passes through the
        /// switch with no effect.
        /// </summary>
        public void CurrentSettingsDataProperty(OptionTicketSettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                case nameof(IsConfirmationMessageboxAllowed):
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
                    break;
            }
        }

    }
}
