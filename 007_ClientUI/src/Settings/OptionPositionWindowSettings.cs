/*
 * Defines the option position window's settings, following the same pattern as the market watch
 * settings. A plain struct, OptionPositionWindowSettingsData, holds two scalar values along with
 * their defaults. The settings class keeps nested editable objects (font, text formatter, flyout
 * settings and six position shortcuts) through GetValue/SetValue, and it stores the scalar values
 * in currentData. Resets either rebuild every default in place or restore a single named property.
 * Scalar values are always restored by copying from a fresh NewItem.
 */
using System;
using System.Collections.Generic;
using Client.Global.Helper;
using Client.UI.Data;
using Entity.Attributes;
using System.Windows.Input;

namespace Client.UI.Settings
{
    /// <summary>
    /// Plain data behind the settings class. Its public fields are passed by ref to UpdateValue,
    /// which is why they are fields and not properties.
    /// </summary>
    [CurrentSettingsData]
    public struct OptionPositionWindowSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;
        public string PriceTrendIndicator;

        /// <summary>
        /// Supplies the defaults. It is passed to Init as the factory and is called again on each
        /// reset. The confirmation popup starts enabled, and the trend indicator starts as the name
        /// string of PriceTrendIndicators.Both.
        /// </summary>
        public static OptionPositionWindowSettingsData NewItem()
        {
            return new OptionPositionWindowSettingsData
            {
                IsConfirmationMessageboxAllowed = true,
                PriceTrendIndicator = PriceTrendIndicators.Both.ToString()
            };
        }
    }
    public class OptionPositionWindowSettings : EditableBindableBase<OptionPositionWindowSettingsData>
    {
        public OptionPositionWindowSettings()
        {
            // Each position shortcut defaults to Alt plus one key, and deleting uses X.
            // ResetShortcutKeys repeats these values, so the two places must be kept in step.
            IncreasePosition = new MyKeyGestures() { key = Key.I, modifiers = ModifierKeys.Alt, displayString = "Increase Position", ShortCut = "Alt + I" };
            DecreasePosition = new MyKeyGestures() { key = Key.D, modifiers = ModifierKeys.Alt, displayString = "Decrease Position", ShortCut = "Alt + D" };
            FlattenPosition = new MyKeyGestures() { key = Key.F, modifiers = ModifierKeys.Alt, displayString = "Flatten Position", ShortCut = "Alt + F" };
            AddPosition = new MyKeyGestures() { key = Key.A, modifiers = ModifierKeys.Alt, displayString = "Add Position", ShortCut = "Alt + A" };
            UpdatePosition = new MyKeyGestures() { key = Key.U , modifiers = ModifierKeys.Alt, displayString = "Update Position", ShortCut = "Alt + U" };
            DeletePosition = new MyKeyGestures() { key = Key.X, modifiers = ModifierKeys.Alt, displayString = "Delete Position", ShortCut = "Alt + X" };
            Textformat = new TextFormatter();
            FlyoutControlSettings = new FlyoutControlSettings();
            WindowFontSettings = new FontSettings();
            // Lists the font, the formatter and the six shortcuts by property name for Init. Each
            // string must match its property name exactly. FlyoutControlSettings is not among
            // them.
            Init(new List<Func<System.ComponentModel.IEditableObject>>
            {
                        ()=>GetValue<FontSettings>("WindowFontSettings"),
                        ()=>GetValue<MyKeyGestures>("IncreasePosition"),
                        ()=>GetValue<MyKeyGestures>("DecreasePosition"),
                        ()=>GetValue<MyKeyGestures>("FlattenPosition"),
                        ()=>GetValue<MyKeyGestures>("AddPosition"),
                        ()=>GetValue<MyKeyGestures>("UpdatePosition"),
                        ()=>GetValue<MyKeyGestures>("DeletePosition"),
                        ()=>GetValue<TextFormatter>("Textformat"),
                       }, OptionPositionWindowSettingsData.NewItem);
        }

        /// <summary>
        /// Resets shortcuts, formatter and font on their existing instances, then copies both
        /// scalar values from a fresh NewItem. After the call, IsConfirmationMessageboxAllowed is
        /// true again.
        /// </summary>
        public void ResetDefaultValue()
        {
            ResetShortcutKeys();
            Textformat.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(OptionPositionWindowSettingsData.NewItem());
        }

        /// <summary>
        /// "Textformat", "WindowFontSettings" and "ShortcutsList" each reset their own group. Every
        /// other name is forwarded to CurrentSettingsDataProperty. For example,
        /// "PriceTrendIndicator" becomes the NewItem value, while a name with no case there, such
        /// as "AddPosition", changes nothing.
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
                    CurrentSettingsDataProperty( OptionPositionWindowSettingsData.NewItem(), PropertyName);
                    break;
            }
        }
        /// <summary>
        /// Mutates the existing gesture objects instead of replacing them, so existing references
        /// and bindings keep pointing at the same instances. displayString raises no notification
        /// when it is reset here.
        /// </summary>
        public void ResetShortcutKeys()
        {
            IncreasePosition.key = Key.I;
            IncreasePosition.modifiers = ModifierKeys.Alt;
            IncreasePosition.displayString = "Increase Position";
            IncreasePosition.ShortCut = "Alt + I";
            DecreasePosition.key = Key.D;
            DecreasePosition.modifiers = ModifierKeys.Alt;
            DecreasePosition.displayString = "Decrease Position";
            DecreasePosition.ShortCut = "Alt + D";
            FlattenPosition.key = Key.F;
            FlattenPosition.modifiers = ModifierKeys.Alt;
            FlattenPosition.displayString = "Flatten Position";
            FlattenPosition.ShortCut = "Alt + F";
            AddPosition.key = Key.A;
            AddPosition.modifiers = ModifierKeys.Alt;
            AddPosition.displayString = "Add Position";
            AddPosition.ShortCut = "Alt + A";
            UpdatePosition.key = Key.U;
            UpdatePosition.modifiers = ModifierKeys.Alt;
            UpdatePosition.displayString = "Update Position";
            UpdatePosition.ShortCut = "Alt + U";
            DeletePosition.key = Key.X;
            DeletePosition.modifiers = ModifierKeys.Alt;
            DeletePosition.displayString = "Delete Position";
            DeletePosition.ShortCut = "Alt + X";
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
         
        public MyKeyGestures AddPosition
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures UpdatePosition
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures DeletePosition
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures IncreasePosition
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }

        public MyKeyGestures DecreasePosition
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }
   
        public MyKeyGestures FlattenPosition
        {
            get { return GetValue<MyKeyGestures>(); }
            set { SetValue(value); }
        }
        [System.ComponentModel.DataAnnotations.Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed
        {
            // Reads and writes the currentData field directly. UpdateValue receives it by ref so
            // the struct is updated in place.
            get { return currentData.IsConfirmationMessageboxAllowed; }
            set { UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Price Trend Indicator", Description = "Set the default Price Trend Indicator")]
        public string PriceTrendIndicator
        {
            get { return currentData.PriceTrendIndicator; }
            set { UpdateValue(ref currentData.PriceTrendIndicator, value); }
        }

        /// <summary>
        /// Assigns both scalar values through their setters, then raises PropertyChanged for each
        /// name explicitly.
        /// </summary>
        public void CurrentSettingsDataObject(OptionPositionWindowSettingsData SettingData)
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged("IsConfirmationMessageboxAllowed");
            PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged("PriceTrendIndicator");
        }
        /// <summary>
        /// Copies one field chosen by PropertyName from SettingData. Names other than the two
        /// scalar properties fall to the empty default and have no effect.
        /// </summary>
        public void CurrentSettingsDataProperty(OptionPositionWindowSettingsData SettingData,string PropertyName)
        {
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
                default:
                    break;
            }
        }
    }
}
