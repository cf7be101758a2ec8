/*
 * Holds the settings for the option trade blotter window. Three scalar settings live in a struct
 * that the base class edits through currentData. Child objects cover fonts, text format, hot keys
 * and four Alt-key order shortcuts. The constructor builds the children with their defaults and
 * registers them with Init, along with the struct's default factory. The reset methods restore
 * either everything or one named setting. Scalar resets go through the public setters and then
 * raise PropertyChanged, so the double-click command is checked again and listeners are notified.
 */
using Client.Global.Helper;
using Entity.Attributes;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using System;

namespace Client.UI.Settings
{
    /// <summary>
    /// Value type holding the three scalar settings; the class's property setters write into its
    /// fields by ref through currentData.
    /// </summary>
    [CurrentSettingsData]
    public struct BlotterOptionTradeWindowSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;
        public bool IsRejectReasonMessageboxAllowed;
        public string CommandForDblClick;  

        /// <summary>
        /// Default factory: both popups on and the double-click command set to "ModifyOptionOE". It
        /// is handed to Init and used by both reset paths, so a change here changes every default.
        /// </summary>
        public static BlotterOptionTradeWindowSettingsData NewItem()
        {
            return new BlotterOptionTradeWindowSettingsData { IsConfirmationMessageboxAllowed = true, IsRejectReasonMessageboxAllowed = true, CommandForDblClick = "ModifyOptionOE" };
        }
    }

    public class BlotterOptionTradeWindowSettings : EditableBindableBase<BlotterOptionTradeWindowSettingsData>
    {       
        public BlotterOptionTradeWindowSettings()
        {
            // Each gesture pairs a key with Alt and a readable label. The same defaults are
            // repeated in ResetShortcutKeys, and the two sets have to be kept equal.
            ReplaceOrder = new MyKeyGestures
            {
               key = Key.R,
               modifiers = ModifierKeys.Alt,
               displayString = "Replace Order",
               ShortCut = "Alt + R"
            };
            CancelOrder = new MyKeyGestures
            {
                key = Key.X,
                modifiers = ModifierKeys.Alt,
                displayString = "Cancel Order",
                ShortCut = "Alt + X"
            };
            RecreateOrder = new MyKeyGestures
            {
                key = Key.C,
                modifiers = ModifierKeys.Alt,
                displayString = "Recreate Order",
                ShortCut = "Alt + C"
            };
            OpenOrderTicket = new MyKeyGestures
            {
                key = Key.S,
                modifiers = ModifierKeys.Alt,
                displayString = "Open Order Ticket",
                ShortCut = "Alt + S"
            };
            Textformat = new TextFormatter();
            WindowFontSettings = new FontSettings();
            HotKeySettings = new HotKeySettings();
            // Each entry is a lambda, so it reads the property when it is called and still finds
            // an object that a setter has since replaced. NewItem is passed as a method group,
            // giving the base a way to build fresh default data.
            Init(new System.Collections.Generic.List<Func<System.ComponentModel.IEditableObject>>
            {
                () => GetValue<FontSettings>(nameof(WindowFontSettings)),
                () => GetValue<MyKeyGestures>(nameof(ReplaceOrder)),
                () => GetValue<MyKeyGestures>(nameof(CancelOrder)),
                () => GetValue<MyKeyGestures>(nameof(RecreateOrder)),
                () => GetValue<MyKeyGestures>(nameof(OpenOrderTicket)),
                () => GetValue<TextFormatter>(nameof(Textformat)),
                () => GetValue<HotKeySettings>(nameof(HotKeySettings)),
            }, BlotterOptionTradeWindowSettingsData.NewItem
            );
        }
       
        /// <summary>
        /// Restores everything in order: shortcut gestures and hot keys, then text format and
        /// fonts, then the three scalar settings from NewItem.
        /// </summary>
        public void ResetDefaultValue()
        {          
            ResetShortcutKeys();
            Textformat.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(BlotterOptionTradeWindowSettingsData.NewItem());
        }

        /// <summary>
        /// Restores one setting by name. Textformat and WindowFontSettings each reset their own
        /// object. The literal "ShortcutsList" names no property here; it resets all four gestures
        /// and the hot keys together. Any other name goes to CurrentSettingsDataProperty, which
        /// handles only the three scalar settings and ignores the rest, so passing "HotKeySettings"
        /// changes nothing.
        /// </summary>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            switch (PropertyName)
            {
                case nameof(Textformat):
                    Textformat.SetDefaultValue();
                    break;
                case nameof(WindowFontSettings):
                    WindowFontSettings.SetDefaultValue();
                    break;
                case "ShortcutsList":
                    //reset case of shortcut keys                   
                    ResetShortcutKeys();
                    break;
                default:
                    CurrentSettingsDataProperty(BlotterOptionTradeWindowSettingsData.NewItem(), PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Writes the defaults into the existing gesture objects instead of creating new ones, so
        /// anything holding those instances sees the new values. HotKeySettings resets itself at
        /// the end.
        /// </summary>
        public void ResetShortcutKeys()
        {           
            ReplaceOrder.key = Key.R;
            ReplaceOrder.modifiers = ModifierKeys.Alt;
            ReplaceOrder.displayString = "Replace Order";
            ReplaceOrder.ShortCut = "Alt + R";

            CancelOrder.key = Key.X;
            CancelOrder.modifiers = ModifierKeys.Alt;
            CancelOrder.displayString = "Cancel Order";
            CancelOrder.ShortCut = "Alt + X";

            RecreateOrder.key = Key.C;
            RecreateOrder.modifiers = ModifierKeys.Alt;
            RecreateOrder.displayString = "Recreate Order";
            RecreateOrder.ShortCut = "Alt + C";

            OpenOrderTicket.key = Key.S;
            OpenOrderTicket.modifiers = ModifierKeys.Alt;
            OpenOrderTicket.displayString = "Open Order Ticket";
            OpenOrderTicket.ShortCut = "Alt + S";

            HotKeySettings.ResetDefaultValue();
        }
       
        public FontSettings WindowFontSettings
        {
            get => GetValue<FontSettings>();
            set => SetValue(value);
        }
        public HotKeySettings HotKeySettings
        {
            get => GetValue<HotKeySettings>();
            set => SetValue(value);
        }

        public MyKeyGestures ReplaceOrder
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }
        public MyKeyGestures CancelOrder
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }
        public MyKeyGestures RecreateOrder
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }
        public MyKeyGestures OpenOrderTicket
        {
            get => GetValue<MyKeyGestures>();

            set => SetValue(value);
        }
        public TextFormatter Textformat
        {
            get => GetValue<TextFormatter>();
            set => SetValue(value);
        }

        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed
        {
            get => currentData.IsConfirmationMessageboxAllowed;
            set => UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value);
        }

        [Display(Name = "Rejected Order Popup", Description = "Show Rejected Order Popup")]
        public bool IsRejectReasonMessageboxAllowed
        {
            get => currentData.IsRejectReasonMessageboxAllowed;
            set => UpdateValue(ref currentData.IsRejectReasonMessageboxAllowed, value);
        }

        [Display(Name = "Open Window", Description = "Open Window on Double Click")]
        public string CommandForDblClick
        {
            get => currentData.CommandForDblClick;
            // The incoming value is passed with the window name to
            // SettingActions.CheckDoubleClickEvent, and whatever that returns is what gets stored.
            set => UpdateValue(ref currentData.CommandForDblClick, SettingActions.CheckDoubleClickEvent(value, "BlotterOptionTradeWindow"));
        }

        /// <summary>
        /// Copies all three scalar values through the public setters, so the double-click command
        /// goes through its check again. It raises PropertyChanged for each name after assigning
        /// it.
        /// </summary>
        public void CurrentSettingsDataObject(BlotterOptionTradeWindowSettingsData SettingData)
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));

            IsRejectReasonMessageboxAllowed = SettingData.IsRejectReasonMessageboxAllowed;
            RaisePropertyChanged(nameof(IsRejectReasonMessageboxAllowed));

            CommandForDblClick = SettingData.CommandForDblClick;
            RaisePropertyChanged(nameof(CommandForDblClick));
        }

        /// <summary>
        /// Works like CurrentSettingsDataObject but for a single property; a name that matches none
        /// of the three cases leaves everything as it was.
        /// </summary>
        public void CurrentSettingsDataProperty(BlotterOptionTradeWindowSettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                case nameof(IsConfirmationMessageboxAllowed):
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
                    break;
                case nameof(IsRejectReasonMessageboxAllowed):
                    IsRejectReasonMessageboxAllowed = SettingData.IsRejectReasonMessageboxAllowed;
                    RaisePropertyChanged(nameof(IsRejectReasonMessageboxAllowed));
                    break;
                case nameof(CommandForDblClick):
                    CommandForDblClick = SettingData.CommandForDblClick;
                    RaisePropertyChanged(nameof(CommandForDblClick));
                    break;
            }
        }

    }
}
