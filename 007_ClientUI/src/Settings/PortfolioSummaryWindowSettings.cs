/*
 * Holds the editable settings of the portfolio summary window. Seven Alt-key shortcut gestures and
 * the text format, font and flyout objects are stored by property name through GetValue/SetValue.
 * Four plain values are read and written through the currentData struct. The constructor builds
 * the default objects, then gives Init a list of accessors for the child editable objects and the
 * PortfolioSummaryWindowSettingsData.NewItem factory. The reset methods restore defaults either
 * all at once or for one named setting, and write the struct-backed values back through their
 * public setters so each change is announced again.
 */
using Client.Global.Helper;
using Client.LibBO;
using Client.UI.Windows;
using Entity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Client.UI.Settings
{
    /// <summary>
    /// The generic argument ties the base class to PortfolioSummaryWindowSettingsData, the struct
    /// whose fields back the four Display-annotated properties through currentData.
    /// </summary>
    public class PortfolioSummaryWindowSettings : EditableBindableBase<PortfolioSummaryWindowSettingsData>
    {
        public PortfolioSummaryWindowSettings()
        {   // Hot Keys
            // Each gesture is Alt plus a letter. ResetShortcutKeys writes the same key, modifier,
            // label and ShortCut text again, so a default changed here must be changed there too,
            // or a reset will give a different shortcut from a fresh instance.
            IncreasePosition = new MyKeyGestures { key = System.Windows.Input.Key.I, modifiers = ModifierKeys.Alt, displayString = "Increase Position", ShortCut = "Alt + I" };
            DecreasePosition = new MyKeyGestures { key = System.Windows.Input.Key.D, modifiers = ModifierKeys.Alt, displayString = "Decrease Position", ShortCut = "Alt + D" };
            FlattenPosition = new MyKeyGestures { key = System.Windows.Input.Key.F, modifiers = ModifierKeys.Alt, displayString = "Flatten Position", ShortCut = "Alt + F" };
            AddPosition = new MyKeyGestures { key = System.Windows.Input.Key.A, modifiers = ModifierKeys.Alt, displayString = "Add Position", ShortCut = "Alt + A" };
            UpdatePosition = new MyKeyGestures { key = System.Windows.Input.Key.U, modifiers = ModifierKeys.Alt, displayString = "Update Position", ShortCut = "Alt + U" };
            DeletePosition = new MyKeyGestures { key = System.Windows.Input.Key.X, modifiers = ModifierKeys.Alt, displayString = "Delete Position", ShortCut = "Alt + X" };
            OpenL2Win = new MyKeyGestures { key = System.Windows.Input.Key.L, modifiers = ModifierKeys.Alt, displayString = "Open Level II", ShortCut = "Alt + L" };
            // The object-backed settings are assigned before Init, so the accessors passed to it
            // have instances to return.
            Textformat = new TextFormatter();
            // FlyoutControlSettings is created here but is not among the accessors handed to Init.
            FlyoutControlSettings = new FlyoutControlSettings();
            WindowFontSettings = new FontSettings();

            // Init receives lambdas rather than the objects, so each call fetches whatever
            // instance the property holds at that moment, including one assigned later through a
            // setter. The list covers the font, the seven gestures and the text format. NewItem is
            // passed as a method group, not called.
            Init(
                new List<Func<IEditableObject>>()
                {
                    () => GetValue<FontSettings>(nameof(WindowFontSettings)),
                    () => GetValue< MyKeyGestures >(nameof(IncreasePosition)),
                    () => GetValue< MyKeyGestures >(nameof(DecreasePosition)),
                    () => GetValue< MyKeyGestures >(nameof(FlattenPosition)),
                    () => GetValue< MyKeyGestures >(nameof(AddPosition)),
                    () => GetValue< MyKeyGestures >(nameof(UpdatePosition)),
                    () => GetValue< MyKeyGestures >(nameof(DeletePosition)),
                    () => GetValue< TextFormatter>(nameof(Textformat)),
                    () => GetValue<MyKeyGestures>(nameof(OpenL2Win))
                },
                PortfolioSummaryWindowSettingsData.NewItem
                );
        }

        /// <summary>
        /// Restores every default. The shortcuts, text format and font are reset in place, and then
        /// a fresh NewItem struct is pushed through CurrentSettingsDataObject, so all four
        /// struct-backed properties are rewritten and announced.
        /// </summary>
        public void ResetDefaultValue()
        {
            // Reset ShortCut key
            ResetShortcutKeys();
            Textformat.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            // The struct values go through the setter path, so the default double-click commands
            // pass through CheckDoubleClickEvent again before they are stored.
            CurrentSettingsDataObject(PortfolioSummaryWindowSettingsData.NewItem());
        }
        /// <summary>
        /// Resets one setting by name, and the string cases are matched case-sensitively.
        /// "ShortcutsList" is not a property of this class; it resets all seven gestures together.
        /// Any other name falls to CurrentSettingsDataProperty with a fresh default struct. For
        /// example, "PriceTrendIndicator" copies NewItem's value back, while an unmatched name
        /// leaves every property unchanged.
        /// </summary>
        public void ResetDefaultValueOfProperty(string propertyName)
        {
            switch (propertyName)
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
                    CurrentSettingsDataProperty(PortfolioSummaryWindowSettingsData.NewItem(), propertyName);
                    break;
            }
        }
        /// <summary>
        /// Overwrites the fields of the existing gesture objects instead of creating new ones. The
        /// instances that Init's accessors return therefore stay the same objects, and only their
        /// contents change.
        /// </summary>
        public void ResetShortcutKeys()
        {
            IncreasePosition.key = System.Windows.Input.Key.I;
            IncreasePosition.modifiers = ModifierKeys.Alt;
            IncreasePosition.displayString = "Increase Position";
            IncreasePosition.ShortCut = "Alt + I";

            DecreasePosition.key = System.Windows.Input.Key.D;
            DecreasePosition.modifiers = ModifierKeys.Alt;
            DecreasePosition.displayString = "Decrease Position";
            DecreasePosition.ShortCut = "Alt + D";

            FlattenPosition.key = System.Windows.Input.Key.F;
            FlattenPosition.modifiers = ModifierKeys.Alt;
            FlattenPosition.displayString = "Flatten Position";
            FlattenPosition.ShortCut = "Alt + F";

            AddPosition.key = System.Windows.Input.Key.A;
            AddPosition.modifiers = ModifierKeys.Alt;
            AddPosition.displayString = "Add Position";
            AddPosition.ShortCut = "Alt + A";

            UpdatePosition.key = System.Windows.Input.Key.U;
            UpdatePosition.modifiers = ModifierKeys.Alt;
            UpdatePosition.displayString = "Update Position";
            UpdatePosition.ShortCut = "Alt + U";

            DeletePosition.key = System.Windows.Input.Key.X;
            DeletePosition.modifiers = ModifierKeys.Alt;
            DeletePosition.displayString = "Delete Position";
            DeletePosition.ShortCut = "Alt + X";

            OpenL2Win.key = System.Windows.Input.Key.L;
            OpenL2Win.modifiers = ModifierKeys.Alt;
            OpenL2Win.displayString = "Open Level II";
            OpenL2Win.ShortCut = "Alt + L";
        }
        /// <summary>
        /// Copies each value from the given struct through its public setter, so the two
        /// double-click commands are checked by SettingActions.CheckDoubleClickEvent again. Each
        /// assignment is followed by a change notification raised for that property by name.
        /// </summary>
        public void CurrentSettingsDataObject(PortfolioSummaryWindowSettingsData SettingData)
        {
            IsConfirmationMessageBoxAllowed = SettingData.IsConfirmationMessageBoxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageBoxAllowed));

            CommandForEquityDblClick = SettingData.CommandForEquityDblClick;
            RaisePropertyChanged(nameof(CommandForEquityDblClick));

            CommandForOptionDblClick = SettingData.CommandForOptionDblClick;
            RaisePropertyChanged(nameof(CommandForOptionDblClick));

            PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged(nameof(PriceTrendIndicator));
        }
        /// <summary>
        /// The single-property form of CurrentSettingsDataObject. The case labels must match the
        /// property names exactly, including capitalisation. A name that is not listed reaches the
        /// default branch and does nothing.
        /// </summary>
        public void CurrentSettingsDataProperty(PortfolioSummaryWindowSettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                case "IsConfirmationMessageBoxAllowed":
                    IsConfirmationMessageBoxAllowed = SettingData.IsConfirmationMessageBoxAllowed;
                    RaisePropertyChanged(nameof(IsConfirmationMessageBoxAllowed));
                    break;
                case "CommandForEquityDblClick":
                    CommandForEquityDblClick = SettingData.CommandForEquityDblClick;
                    RaisePropertyChanged(nameof(CommandForEquityDblClick));
                    break;
                case "CommandForOptionDblClick":
                    CommandForOptionDblClick = SettingData.CommandForOptionDblClick;
                    RaisePropertyChanged(nameof(CommandForOptionDblClick));
                    break;
                case "PriceTrendIndicator":
                    PriceTrendIndicator = SettingData.PriceTrendIndicator;
                    RaisePropertyChanged(nameof(PriceTrendIndicator));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The font, format, flyout and gesture objects live in the base class under the nameof of
        /// each property, not in currentData, so getter and setter stay on the same key if a
        /// property is renamed.
        /// </summary>
        public FontSettings WindowFontSettings
        {
            get { return GetValue<FontSettings>(nameof(WindowFontSettings)); }
            set { SetValue(value, nameof(WindowFontSettings)); }
        }

        public TextFormatter Textformat
        {
            get { return GetValue<TextFormatter>(nameof(Textformat)); }
            set { SetValue(value, nameof(Textformat)); }
        }

        public FlyoutControlSettings FlyoutControlSettings
        {
            get { return GetValue<FlyoutControlSettings>(nameof(FlyoutControlSettings)); }
            set { SetValue(value, nameof(FlyoutControlSettings)); }
        }

        public MyKeyGestures AddPosition
        {
            get { return GetValue<MyKeyGestures>(nameof(AddPosition)); }
            set { SetValue(value, nameof(AddPosition)); }
        }

        public MyKeyGestures UpdatePosition
        {
            get { return GetValue<MyKeyGestures>(nameof(UpdatePosition)); }
            set { SetValue(value, nameof(UpdatePosition)); }
        }

        public MyKeyGestures DeletePosition
        {
            get { return GetValue<MyKeyGestures>(nameof(DeletePosition)); }
            set { SetValue(value, nameof(DeletePosition)); }
        }

        public MyKeyGestures IncreasePosition
        {
            get { return GetValue<MyKeyGestures>(nameof(IncreasePosition)); }
            set { SetValue(value, nameof(IncreasePosition)); }
        }

        public MyKeyGestures DecreasePosition
        {
            get { return GetValue<MyKeyGestures>(nameof(DecreasePosition)); }
            set { SetValue(value, nameof(DecreasePosition)); }
        }
        public MyKeyGestures FlattenPosition
        {
            get { return GetValue<MyKeyGestures>(nameof(FlattenPosition)); }
            set { SetValue(value, nameof(FlattenPosition)); }
        }
        public MyKeyGestures OpenL2Win
        {
            get { return GetValue<MyKeyGestures>(nameof(OpenL2Win)); }
            set { SetValue(value, nameof(OpenL2Win)); }
        }

        /// <summary>
        /// This property and the three below are backed by currentData. The setter passes the
        /// struct field by ref so UpdateValue can write it in place.
        /// </summary>
        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public Boolean IsConfirmationMessageBoxAllowed
        {
            get
            {
                return currentData.IsConfirmationMessageBoxAllowed;
            }
            set
            {
                UpdateValue(ref currentData.IsConfirmationMessageBoxAllowed, value, nameof(IsConfirmationMessageBoxAllowed));
            }
        }

        /// <summary>
        /// Both double-click properties carry the same Display name, "Open Window", and differ only
        /// in Description.
        /// </summary>
        [Display(Name = "Open Window", Description = "Open Equity Window on Double Click")]
        public String CommandForEquityDblClick
        {
            get
            {
                return currentData.CommandForEquityDblClick;
            }
            set
            {
                // The stored value is what CheckDoubleClickEvent returns for the input and the
                // "PortfolioSummaryWindow" tag, not the raw input. The getter therefore returns
                // the checked result, which is not necessarily the string that was assigned.
                String WindowName = SettingActions.CheckDoubleClickEvent(value, "PortfolioSummaryWindow");
                UpdateValue(ref currentData.CommandForEquityDblClick, WindowName, nameof(CommandForEquityDblClick));
            }
        }

        [Display(Name = "Open Window", Description = "Open Option Window on Double Click")]
        public String CommandForOptionDblClick
        {
            get
            {
                return currentData.CommandForOptionDblClick;
            }
            set
            {
                // Same check and window tag as the equity command, applied to the option command.
                String WindowName = SettingActions.CheckDoubleClickEvent(value, "PortfolioSummaryWindow");
                UpdateValue(ref currentData.CommandForOptionDblClick, WindowName, nameof(CommandForOptionDblClick));
            }
        }

        [Display(Name = "Price Trend Indicator", Description = "Set the default Price Trend Indicator")]
        public String PriceTrendIndicator
        {
            get
            {
                return currentData.PriceTrendIndicator;
            }
            set
            {
                // No check is applied here, so any string is accepted and stored as given.
                UpdateValue(ref currentData.PriceTrendIndicator, value, nameof(PriceTrendIndicator));
            }
        }
    }
}
