/*
 * Holds the complex order ticket settings: a record with the confirmation popup flag and the price
 * trend indicator, plus child settings objects for market data, ticket fields, window font, flyout
 * placement and two keyboard shortcuts. The constructor creates the children before calling Init,
 * whose lambdas look them up again by property name. ResetDefaultValue resets every child and then
 * this object's own record. ResetDefaultValueOfProperty sends a single property name to whichever
 * object owns it.
 */
using Client.Global.Helper;
using Client.UI.Data;
using Entity.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;

namespace Client.UI.Settings
{


    [CurrentSettingsData]
    public struct ComplexTicketSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;

        public string PriceTrendIndicator;

        public static ComplexTicketSettingsData NewItem()
        {
            return new ComplexTicketSettingsData
            {
                IsConfirmationMessageboxAllowed = true,
                PriceTrendIndicator = PriceTrendIndicators.Both.ToString()

            };
        }

    }


    public class ComplexTicketSettings : EditableBindableBase<ComplexTicketSettingsData>
    {
        public ComplexTicketSettings()
        {
            // Children must exist before Init, because the lambdas passed to Init fetch them
            // through GetValue by property name.
            MktDataSettings = new L1MarketDataSettings();
            TicketSettings = new TicketSettings();
            WindowFontSettings = new FontSettings();
            FlyoutControlSettings = new FlyoutControlSettings();
            Sendkey = new MyKeyGestures { key = Key.S, modifiers = ModifierKeys.Alt, displayString = "Send Order", ShortCut = "Alt + S" };
            ClearFieldskey = new MyKeyGestures { key = Key.C, modifiers = ModifierKeys.Alt, displayString = "Clear Ticket", ShortCut = "Alt + C" };


            // Five children are listed by property name; FlyoutControlSettings is created above
            // but is not in this list.
            Init(new List<Func<IEditableObject>>{
                () => GetValue<FontSettings>(nameof(WindowFontSettings)),
                () => GetValue<L1MarketDataSettings>(nameof(MktDataSettings)),
                () => GetValue<TicketSettings>(nameof(TicketSettings)),
                () => GetValue<MyKeyGestures>(nameof(Sendkey)),
                () => GetValue<MyKeyGestures>(nameof(ClearFieldskey))
            }, ComplexTicketSettingsData.NewItem);
        }

        /// <summary>
        /// Resets the children first, then this record. The key gestures are changed in place
        /// through ResetShortcutKeys instead of being replaced.
        /// </summary>
        public void ResetDefaultValue()
        {
            MktDataSettings.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            FlyoutControlSettings.SetDefaultValue();
            ResetShortcutKeys();
            TicketSettings.SetDefaultValue();
            CurrentSettingsDataObject(ComplexTicketSettingsData.NewItem());
        }

        public void ResetDefaultValueOfProperty(string PropertyName)
        {

            // "PriceFormat" and "PriceTrendIndicator" reset the market data child, not this
            // class's own PriceTrendIndicator. Any name not listed, including unknown names, goes
            // to TicketSettings.
            switch (PropertyName)
            {
                case "PriceFormat":
                case "PriceTrendIndicator":
                    MktDataSettings.CurrentSettingsDataProperty(L1MarketDataSettingsData.NewItem(), PropertyName);
                    break;
                case "WindowFontSettings":
                    WindowFontSettings.SetDefaultValue();
                    break;
                case "ShortcutsList":
                    ResetShortcutKeys();
                    break;
                case "OptionFieldPlacementSettings":
                    FlyoutControlSettings.SetDefaultValue();
                    break;
                case "IsConfirmationMessageboxAllowed":
                    CurrentSettingsDataProperty(ComplexTicketSettingsData.NewItem(), PropertyName);
                    break;
                default:
                    TicketSettings.CurrentSettingsDataProperty(TicketSettingsData.NewItem(), PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Sets the same values the constructor uses, but on the existing gesture objects, so the
        /// instances held by Sendkey and ClearFieldskey stay in place.
        /// </summary>
        public void ResetShortcutKeys()
        {
            Sendkey.key = Key.S;
            Sendkey.modifiers = ModifierKeys.Alt;
            Sendkey.displayString = "Send Order";
            Sendkey.ShortCut = "Alt + S";
            ClearFieldskey.key = Key.C;
            ClearFieldskey.modifiers = ModifierKeys.Alt;
            ClearFieldskey.displayString = "Clear Ticket";
            ClearFieldskey.ShortCut = "Alt + C";
        }

         

        /// <summary>
        /// Child objects are stored through the base class's GetValue and SetValue, not in the data
        /// record.
        /// </summary>
        public FontSettings WindowFontSettings
        {
            get { return GetValue<FontSettings>(); }
            set { SetValue(value); }
        }

        public FlyoutControlSettings FlyoutControlSettings
        {
            get { return GetValue<FlyoutControlSettings>(); }
            set { SetValue(value); }
        }

        public L1MarketDataSettings MktDataSettings
        {
            get { return GetValue<L1MarketDataSettings>(); }
            set { SetValue(value); }
        }

        public TicketSettings TicketSettings
        {
            get { return GetValue<TicketSettings>(); }
            set { SetValue(value); }
        }

        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed
        {
            // Own record values are read from currentData and written through UpdateValue, unlike
            // the child objects.
            get { return currentData.IsConfirmationMessageboxAllowed; }
            set
            {
                UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value);
            }
        }

       
        public MyKeyGestures Sendkey
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures ClearFieldskey
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        [Display(Name = "Price Trend Indicator", Description = "Set the default Price Trend Indicator")]
        public string PriceTrendIndicator
        {
            get { return currentData.PriceTrendIndicator; }
            set
            {
                UpdateValue(ref currentData.PriceTrendIndicator, value);
            }
        }

        public void CurrentSettingsDataObject(ComplexTicketSettingsData SettingData)
        {
            // Each value goes through its setter and is then announced explicitly, so bindings
            // refresh whatever UpdateValue raised.
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged("IsConfirmationMessageboxAllowed");

            PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged("PriceTrendIndicator");
        }

        public void CurrentSettingsDataProperty(ComplexTicketSettingsData SettingData, string PropertyName)
        {
            // Names other than the two record fields are ignored.
            switch (PropertyName)
            {
                case "IsConfirmationMessageboxAllowed":
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged("IsConfirmationMessageboxAllowed");
                    break;
                case "PriceTrendIndicator":
                    PriceTrendIndicator = SettingData.PriceTrendIndicator;
                    RaisePropertyChanged("PriceTrendIndicator");
                    break;

            }
        }
    }
}
