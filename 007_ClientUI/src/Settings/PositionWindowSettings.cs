/*
 * Defines the default data and the editable settings object for the position window. Seven Alt-key
 * gestures and the text, font and flyout objects are stored by property name. Three plain values
 * are kept in a PositionWindowSettingsData struct and reached through currentData. The constructor
 * builds the defaults and registers the child accessors and the struct factory with Init. The
 * reset methods restore everything or one named setting, writing the struct values back through
 * the public setters.
 */
using Client.UI.Windows;
using Entity;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Client.LibBO;
using System.Collections.Generic;
using System.ComponentModel;
using Client.Global.Helper;
using System.ComponentModel.DataAnnotations;
using System.Windows.Controls;

namespace Client.UI.Settings
{
    /// <summary>
    /// A plain value struct behind the three Display-annotated properties. NewItem supplies the
    /// defaults used both by Init and by the reset methods.
    /// </summary>
    [Entity.Attributes.CurrentSettingsData]
    public struct PositionWindowSettingsData
    {
        public Boolean IsConfirmationMessageboxAllowed;
        public String CommandForDblClick;
        public String PriceTrendIndicator;

        public static PositionWindowSettingsData NewItem()
        {
            // The defaults are confirmation popups on and the double-click command "PopulateQOE".
            // The trend indicator is stored as the name string of PriceTrendIndicators.Both, not
            // as the enum value, so the property holds and compares text.
            return new PositionWindowSettingsData()
            {
                IsConfirmationMessageboxAllowed = true,
                CommandForDblClick = "PopulateQOE",
                PriceTrendIndicator = Client.UI.Data.PriceTrendIndicators.Both.ToString()
            };
        }
    }

    public class PositionWindowSettings : EditableBindableBase<PositionWindowSettingsData>
    {
        public PositionWindowSettings()
        {   // Hot Keys           
            // These are the default gestures. ResetShortcutKeys repeats the same values, and they
            // must be kept identical there, or a reset will differ from a freshly built instance.
            IncreasePosition = new MyKeyGestures { key = System.Windows.Input.Key.I, modifiers = ModifierKeys.Alt, displayString = "Increase Position", ShortCut = "Alt + I" };
            DecreasePosition = new MyKeyGestures { key = System.Windows.Input.Key.D, modifiers = ModifierKeys.Alt, displayString = "Decrease Position", ShortCut = "Alt + D" };
            FlattenPosition = new MyKeyGestures { key = System.Windows.Input.Key.F, modifiers = ModifierKeys.Alt, displayString = "Flatten Position", ShortCut = "Alt + F" };
            OpenL2Win = new MyKeyGestures { key = System.Windows.Input.Key.L, modifiers = ModifierKeys.Alt, displayString = "Open Level II", ShortCut = "Alt + L" };
            AddPosition = new MyKeyGestures { key = System.Windows.Input.Key.A, modifiers = ModifierKeys.Alt, displayString = "Add Position", ShortCut = "Alt + A" };
            UpdatePosition = new MyKeyGestures { key = System.Windows.Input.Key.U, modifiers = ModifierKeys.Alt, displayString = "Update Position", ShortCut = "Alt + U" };
            DeletePosition = new MyKeyGestures { key = System.Windows.Input.Key.X, modifiers = ModifierKeys.Alt, displayString = "Delete Position", ShortCut = "Alt + X" };
            // These objects are assigned before Init so its accessors have instances to return.
            // FlyoutControlSettings is not among the accessors passed below.
            Textformat = new TextFormatter();
            FlyoutControlSettings = new FlyoutControlSettings();
            WindowFontSettings = new FontSettings();
            // The accessors cover the font, the seven gestures and the text format. Each lambda
            // reads its property when it is invoked, so an instance replaced later through a
            // setter is still the one returned. NewItem is passed uncalled as the default-data
            // factory.
            Init(
               new List<Func<IEditableObject>>()
               {
                    () => GetValue<FontSettings>(nameof(WindowFontSettings)),
                    () => GetValue< MyKeyGestures >(nameof(IncreasePosition)),
                    () => GetValue< MyKeyGestures >(nameof(DecreasePosition)),
                    () => GetValue< MyKeyGestures >(nameof(FlattenPosition)),
                    () => GetValue< MyKeyGestures >(nameof(OpenL2Win)),
                    () => GetValue< MyKeyGestures >(nameof(AddPosition)),
                    () => GetValue< MyKeyGestures >(nameof(UpdatePosition)),
                    () => GetValue< MyKeyGestures >(nameof(DeletePosition)),
                    () => GetValue< TextFormatter>(nameof(Textformat))
               },
               PositionWindowSettingsData.NewItem
               );
        }

        /// <summary>
        /// Restores everything. The shortcuts and the text and font objects are reset in place
        /// first, and then a fresh default struct is copied through the setters and announced.
        /// </summary>
        public void ResetDefaultValue()
        {
            // Reset ShortCut key
            ResetShortcutKeys();
            Textformat.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(PositionWindowSettingsData.NewItem());
        }
        /// <summary>
        /// Lookup is case-sensitive. "ShortcutsList" resets all seven gestures at once. Any other
        /// name goes to CurrentSettingsDataProperty with fresh defaults. For example,
        /// "CommandForDblClick" restores "PopulateQOE" after it passes through
        /// CheckDoubleClickEvent, and a name that is not listed is ignored.
        /// </summary>
        public void ResetDefaultValueOfProperty(String PropertyName)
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
                    CurrentSettingsDataProperty(PositionWindowSettingsData.NewItem(), PropertyName);
                    break;
            }
        }
        /// <summary>
        /// Mutates the existing gesture objects rather than replacing them, so the instances handed
        /// out by Init's accessors remain the same objects with their default contents restored.
        /// </summary>
        public void ResetShortcutKeys()
        {
            //Set Default Value Of ShortCut Key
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

            OpenL2Win.key = System.Windows.Input.Key.L;
            OpenL2Win.modifiers = ModifierKeys.Alt;
            OpenL2Win.displayString = "Open Level II";
            OpenL2Win.ShortCut = "Alt + L";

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
        }

        /// <summary>
        /// The object-backed settings are stored in the base class under the nameof of each
        /// property, not in the currentData struct.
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
            get
            {
                return GetValue<MyKeyGestures>(nameof(OpenL2Win));
            }
            set
            {
                SetValue(value, nameof(OpenL2Win));
            }
        }

        /// <summary>
        /// This property and the two below read and write fields of currentData, passing each field
        /// by ref so UpdateValue can write it in place.
        /// </summary>
        [Display(Name = "Open Window", Description = "Open Window on Double Click")]
        public String CommandForDblClick
        {
            get
            {
                return currentData.CommandForDblClick;
            }
            set
            {
                // What is stored is the result of CheckDoubleClickEvent for the value and the
                // "PositionScreen" tag, so the getter may return a different string from the one
                // assigned.
                String WindowName = SettingActions.CheckDoubleClickEvent(value, "PositionScreen");
                UpdateValue(ref currentData.CommandForDblClick, WindowName, nameof(CommandForDblClick));
            }
        }

        /// <summary>
        /// The name uses a lowercase "b" in "Messagebox", as do the struct field and the reset case
        /// label. Because the switch is case-sensitive, a caller passing
        /// "IsConfirmationMessageBoxAllowed" would not match.
        /// </summary>
        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public Boolean IsConfirmationMessageboxAllowed
        {
            get
            {
                return currentData.IsConfirmationMessageboxAllowed;
            }
            set
            {
                UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value, nameof(IsConfirmationMessageboxAllowed));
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
                // Any string is stored unchecked. The default is the name string of
                // PriceTrendIndicators.Both.
                UpdateValue(ref currentData.PriceTrendIndicator, value, nameof(PriceTrendIndicator));
            }
        }

        /// <summary>
        /// Copies all three values through the public setters, so the double-click command is
        /// checked again, and raises a change notification for each property by name.
        /// </summary>
        public void CurrentSettingsDataObject(PositionWindowSettingsData SettingData)
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));

            CommandForDblClick = SettingData.CommandForDblClick;
            RaisePropertyChanged(nameof(CommandForDblClick));

            PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged(nameof(PriceTrendIndicator));
        }
        /// <summary>
        /// The case labels must match the property names exactly. An unknown name reaches the
        /// default branch and leaves every value unchanged.
        /// </summary>
        public void CurrentSettingsDataProperty(PositionWindowSettingsData SettingData, String PropertyName)
        {
            switch (PropertyName)
            {
                case "IsConfirmationMessageboxAllowed":
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
                    break;
                case "CommandForDblClick":
                    CommandForDblClick = SettingData.CommandForDblClick;
                    RaisePropertyChanged(nameof(CommandForDblClick));
                    break;
                case "PriceTrendIndicator":
                    PriceTrendIndicator = SettingData.PriceTrendIndicator;
                    RaisePropertyChanged(nameof(PriceTrendIndicator));
                    break;
                default:
                    break;
            }
        }
    }
}
