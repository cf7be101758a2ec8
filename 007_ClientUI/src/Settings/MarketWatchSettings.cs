/*
 * Holds the market watch window's settings in two kinds of storage. Nested editable objects
 * (window font, text formatter, flyout settings and eight keyboard shortcuts) are kept through the
 * base class's GetValue/SetValue. Three plain values live in the currentData struct. The
 * constructor builds every nested object with its default, then hands Init delegates that fetch
 * the editable children by property name, together with MarketWatchSettingsData.NewItem. The reset
 * methods restore defaults either all at once or for one named property; plain values are restored
 * by copying them from a fresh NewItem through the setters, then raising PropertyChanged by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Client.Global.Helper;
using Client.LibBO;
using Client.Providers;
using Client.UI.Data;
using Entity.Attributes;
using System.Windows;

namespace Client.UI.Settings
{
    public class MarketWatchSettings : EditableBindableBase<MarketWatchSettingsData>
    {
        public MarketWatchSettings()
        {
            // Each shortcut defaults to Alt plus one key. ResetShortcutKeys writes these same
            // values again, so a default changed here must also be changed there, or a reset would
            // give a different binding than a freshly built object.
            OpenL2Win = new MyKeyGestures() { key = Key.L, modifiers = ModifierKeys.Alt, displayString = "Open Level II", ShortCut = "Alt + L" };
            MoveUp = new MyKeyGestures() { key = Key.Up, modifiers = ModifierKeys.Alt, displayString = "Move Up", ShortCut = "Alt + Up" };
            MoveDown = new MyKeyGestures() { key = Key.Down, modifiers = ModifierKeys.Alt, displayString = "Move Down", ShortCut = "Alt + Down" };
            RemoveSymbol = new MyKeyGestures() { key = Key.R, modifiers = ModifierKeys.Alt, displayString = "Remove Symbol", ShortCut = "Alt + R" };
            AddNew = new MyKeyGestures() { key = Key.N, modifiers = ModifierKeys.Alt, displayString = "Add New", ShortCut = "Alt + N" };
            QOE = new MyKeyGestures() { key = Key.O, modifiers = ModifierKeys.Alt, displayString = "QOE", ShortCut = "Alt + O" };
            BuyQOE = new MyKeyGestures() { key = Key.B, modifiers = ModifierKeys.Alt, displayString = "Buy Order", ShortCut = "Alt + B" };
            SellQOE = new MyKeyGestures() { key = Key.S, modifiers = ModifierKeys.Alt, displayString = "Sell Order", ShortCut = "Alt + S" };
            Textformat = new TextFormatter();
            FlyoutControlSettings = new FlyoutControlSettings();
            WindowFontSettings = new FontSettings();
            // The strings inside the delegates must match the property names exactly, because
            // renaming a property does not update them. Only the font, the formatter and the eight
            // shortcuts are listed here.
            Init(new List<Func<System.ComponentModel.IEditableObject>>
            {
                ()=> GetValue<FontSettings>("WindowFontSettings"),
                ()=> GetValue<MyKeyGestures>("OpenL2Win"),
                ()=> GetValue<MyKeyGestures>("MoveUp"),
                ()=> GetValue<MyKeyGestures>("MoveDown"),
                ()=> GetValue<MyKeyGestures>("RemoveSymbol"),
                ()=> GetValue<MyKeyGestures>("AddNew"),
                ()=> GetValue<MyKeyGestures>("QOE"),
                ()=> GetValue<MyKeyGestures>("BuyQOE"),
                ()=> GetValue<MyKeyGestures>("SellQOE"),
                ()=> GetValue<TextFormatter>("Textformat"),
            }, MarketWatchSettingsData.NewItem);
        }

        /// <summary>
        /// Shortcuts, formatter and font are reset in place on their existing instances. After
        /// that, the three plain values are copied from a fresh NewItem, so all of them return to
        /// their defaults in one call.
        /// </summary>
        public void ResetDefaultValue()
        {
            ResetShortcutKeys();
            Textformat.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(MarketWatchSettingsData.NewItem());
        }

        /// <summary>
        /// Maps a property name from the settings editor to the matching reset. "ShortcutsList"
        /// resets all eight shortcuts together. Any other name, for example "PriceTrendIndicator",
        /// goes to CurrentSettingsDataProperty, which copies only that field from a fresh NewItem.
        /// A name that no case there matches, such as "OpenL2Win" or "FlyoutControlSettings",
        /// changes nothing.
        /// </summary>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            switch (PropertyName)
            {
                case "Textformat":
                    Textformat.SetDefaultValue();
                    break;
                case "WindowFontSettings":
                    WindowFontSettings.SetDefaultValue();
                    break;
                case "ShortcutsList":
                    ResetShortcutKeys();
                    break;
                default:
                    CurrentSettingsDataProperty(MarketWatchSettingsData.NewItem(), PropertyName);
                    break;
            }
        }
        /// <summary>
        /// Writes the defaults into the existing gesture objects instead of assigning new ones, so
        /// anything already holding a reference to, for example, MoveUp sees the new values.
        /// displayString is a plain auto-property on MyKeyGestures and raises no change
        /// notification when it is reset here.
        /// </summary>
        public void ResetShortcutKeys()
        {
            OpenL2Win.key = Key.L;
            OpenL2Win.modifiers = ModifierKeys.Alt;
            OpenL2Win.displayString = "Open Level II";
            OpenL2Win.ShortCut = "Alt + L";
            MoveUp.key = Key.Up;
            MoveUp.modifiers = ModifierKeys.Alt;
            MoveUp.displayString = "Move Up";
            MoveUp.ShortCut = "Alt + Up";
            MoveDown.key = Key.Down;
            MoveDown.modifiers = ModifierKeys.Alt;
            MoveDown.displayString = "Move Down";
            MoveDown.ShortCut = "Alt + Down";
            RemoveSymbol.key = Key.R;
            RemoveSymbol.modifiers = ModifierKeys.Alt;
            RemoveSymbol.displayString = "Remove Symbol";
            RemoveSymbol.ShortCut = "Alt + R";
            AddNew.key = Key.N;
            AddNew.modifiers = ModifierKeys.Alt;
            AddNew.displayString = "Add New";
            AddNew.ShortCut = "Alt + N";
            QOE.key = Key.O;
            QOE.modifiers = ModifierKeys.Alt;
            QOE.displayString = "QOE";
            QOE.ShortCut = "Alt + O";
            BuyQOE.key = Key.B;
            BuyQOE.modifiers = ModifierKeys.Alt;
            BuyQOE.displayString = "Buy Order";
            BuyQOE.ShortCut = "Alt + B";
            SellQOE.key = Key.S;
            SellQOE.modifiers = ModifierKeys.Alt;
            SellQOE.displayString = "Sell Order";
            SellQOE.ShortCut = "Alt + S";
        }

        public FontSettings WindowFontSettings
        {
            get { return GetValue<FontSettings>(); }
            set { SetValue(value); }
        }

        public TextFormatter Textformat
        {
            get { return GetValue<TextFormatter>(); }
            set { SetValue(value); }
        }

        public FlyoutControlSettings FlyoutControlSettings
        {
            get { return GetValue<FlyoutControlSettings>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures OpenL2Win
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures MoveUp
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures MoveDown
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures RemoveSymbol
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures AddNew
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures QOE
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures BuyQOE
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures SellQOE
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed
        {
            // Backed by a field of the currentData struct rather than the GetValue store.
            // UpdateValue takes the field by ref so it can write into the struct in place.
            get { return currentData.IsConfirmationMessageboxAllowed; }
            set { UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Open Window", Description = "Open Window on Double Click")]
        public string CommandForDblClick
        {
            get { return currentData.CommandForDblClick; }
            // The stored value is whatever SettingActions.CheckDoubleClickEvent returns for the
            // assigned value and the window key "MktWatchWindow", so it is not necessarily the
            // value that was assigned.
            set { UpdateValue(ref currentData.CommandForDblClick, SettingActions.CheckDoubleClickEvent(value, "MktWatchWindow")); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Price Trend Indicator", Description = "Set the default Price Trend Indicator")]
        public string PriceTrendIndicator
        {
            get { return currentData.PriceTrendIndicator; }
            set { UpdateValue(ref currentData.PriceTrendIndicator, value); }
        }

        /// <summary>
        /// Copies all three plain values from SettingData, and each assignment is followed by an
        /// explicit RaisePropertyChanged for the same name. CommandForDblClick goes through its
        /// setter, so this copy is also passed through CheckDoubleClickEvent.
        /// </summary>
        public void CurrentSettingsDataObject(MarketWatchSettingsData SettingData)
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged("IsConfirmationMessageboxAllowed");
            CommandForDblClick = SettingData.CommandForDblClick;
            RaisePropertyChanged("CommandForDblClick");
            PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged("PriceTrendIndicator");
        }
        /// <summary>
        /// Copies only the field named by PropertyName. An unknown name falls into the empty
        /// default case and is ignored.
        /// </summary>
        public void CurrentSettingsDataProperty(MarketWatchSettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                case "IsConfirmationMessageboxAllowed":
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged("IsConfirmationMessageboxAllowed");
                    break;
                case "CommandForDblClick":
                    CommandForDblClick = SettingData.CommandForDblClick;
                    RaisePropertyChanged("CommandForDblClick");
                    break;
                case "PriceTrendIndicator":
                    PriceTrendIndicator = SettingData.PriceTrendIndicator;
                    RaisePropertyChanged("PriceTrendIndicator");
                    break;
                default:
                    break;
            }
        }
    }
}
