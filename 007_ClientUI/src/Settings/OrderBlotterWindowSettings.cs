/*
 * Holds the order blotter window's settings: a data struct with two popup flags and a double-click
 * command, plus shortcut, font, text-format and hot-key objects. The constructor builds six
 * Alt-key shortcuts and the nested objects, then passes Init a getter for each along with the
 * struct's NewItem factory. Struct fields are read and written through currentData, while
 * object-valued properties go through GetValue and SetValue. A reset either covers everything or
 * routes one name to the nested object or struct field that owns it. It takes defaults from
 * NewItem or from the literal shortcut values.
 */
using Client.Global.Helper;
using Entity.Attributes;
using NLog;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;

namespace Client.UI.Settings
{
    /// <summary>
    /// Plain value-type fields; the settings class keeps them in currentData and updates each by
    /// reference through UpdateValue.
    /// </summary>
    [CurrentSettingsData]
    public struct OrderBlotterWindowSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;
        public bool IsRejectReasonMessageboxAllowed;
        public string CommandForDblClick;

		/// <summary>
		/// Defaults: both popups on and "ModifyL2" as the double-click command. Each call returns a
		/// new struct copy, so no caller can alter the defaults another caller sees.
		/// </summary>
		public static OrderBlotterWindowSettingsData NewItem()
		{
			return new OrderBlotterWindowSettingsData
            {
                IsConfirmationMessageboxAllowed=true,
                IsRejectReasonMessageboxAllowed=true,
                CommandForDblClick="ModifyL2"
            };
		}
	}

	public class OrderBlotterWindowSettings : EditableBindableBase<OrderBlotterWindowSettingsData>
	{
		public OrderBlotterWindowSettings()
		{
            // These default keys and labels are repeated literally in ResetShortcutKeys; keep the
            // two in step so a reset matches a fresh instance.
            ReplaceOrder = new MyKeyGestures { key = Key.R, modifiers = ModifierKeys.Alt, displayString = "Replace Order",ShortCut="Alt + R" };
            CancelOrder = new MyKeyGestures { key = Key.X, modifiers = ModifierKeys.Alt, displayString = "Cancel Order",ShortCut="Alt + X" };
            ManualCancelOrder = new MyKeyGestures { key = Key.M, modifiers = ModifierKeys.Alt, displayString = "Manual Cancel Order",ShortCut="Alt + M" };
            RecreateOrder = new MyKeyGestures { key = Key.C, modifiers = ModifierKeys.Alt, displayString = "Recreate Order",ShortCut="Alt + C" };
            OpenL2Win = new MyKeyGestures { key = Key.L, modifiers = ModifierKeys.Alt, displayString = "Open Level II",ShortCut="Alt + L" };
            OpenOrderTicket = new MyKeyGestures { key = Key.S, modifiers = ModifierKeys.Alt, displayString = "Open Order Ticket",ShortCut="Alt + S" };
            Textformat = new();
            WindowFontSettings = new();
            HotKeySettings = new();
            // The getters cover every nested object and shortcut assigned above, and NewItem is
            // passed as a method group, not called.
            Init(new() { () => GetValue<FontSettings>(nameof(WindowFontSettings)), () => GetValue<MyKeyGestures>(nameof(ReplaceOrder)),
            () => GetValue<MyKeyGestures>(nameof(CancelOrder)), () => GetValue<MyKeyGestures>(nameof(ManualCancelOrder)), () => GetValue<MyKeyGestures>(nameof(RecreateOrder)),
            () => GetValue<MyKeyGestures>(nameof(OpenL2Win)), () => GetValue<MyKeyGestures>(nameof(OpenOrderTicket)), () => GetValue<TextFormatter>(nameof(Textformat)), 
            () => GetValue<HotKeySettings>(nameof(HotKeySettings))}, OrderBlotterWindowSettingsData.NewItem);
		}

        /// <summary>
        /// Reset order: shortcuts, which also reset HotKeySettings, then text format, font, and
        /// last all three struct fields from a fresh NewItem.
        /// </summary>
        public void ResetDefaultValue()
        {
            ResetShortcutKeys();
            Textformat.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(OrderBlotterWindowSettingsData.NewItem());
        }

        /// <summary>
        /// Text format, font and "ShortcutsList", a literal key rather than a property name, are
        /// matched here. Everything else goes to CurrentSettingsDataProperty, which knows three
        /// names and ignores the rest. Example: "CommandForDblClick" gets "ModifyL2" from NewItem,
        /// which then passes through the setter's double-click check.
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
                    ResetShortcutKeys();
                    break;
                default :
                    CurrentSettingsDataProperty(OrderBlotterWindowSettingsData.NewItem(), PropertyName);
                 break;
            }

        }

        /// <summary>
        /// Mutates the existing gesture instances in place rather than replacing them. Because
        /// HotKeySettings is reset at the end, a "ShortcutsList" reset restores hot keys as well as
        /// the six gestures.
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
            ManualCancelOrder.key = Key.M;
            ManualCancelOrder.modifiers = ModifierKeys.Alt;
            ManualCancelOrder.displayString = "Manual Cancel Order";
            ManualCancelOrder.ShortCut = "Alt + M";
            RecreateOrder.key = Key.C;
            RecreateOrder.modifiers = ModifierKeys.Alt;
            RecreateOrder.displayString = "Recreate Order";
            RecreateOrder.ShortCut = "Alt + C";
            OpenL2Win.key = Key.L;
            OpenL2Win.modifiers = ModifierKeys.Alt;
            OpenL2Win.displayString = "Open Level II";
            OpenL2Win.ShortCut = "Alt + L";
            OpenOrderTicket.key = Key.S;
            OpenOrderTicket.modifiers = ModifierKeys.Alt;
            OpenOrderTicket.displayString = "Open Order Ticket";
            OpenOrderTicket.ShortCut = "Alt + S";
            HotKeySettings.ResetDefaultValue();
        }

        public FontSettings WindowFontSettings { get => GetValue<FontSettings>(); set => SetValue(value); }
        public HotKeySettings HotKeySettings { get => GetValue<HotKeySettings>(); set => SetValue(value); }

		public MyKeyGestures ReplaceOrder { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
		public MyKeyGestures CancelOrder { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures ManualCancelOrder { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures RecreateOrder { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures OpenL2Win { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public MyKeyGestures OpenOrderTicket { get => GetValue<MyKeyGestures>(); set => SetValue(value); }
        public TextFormatter Textformat { get => GetValue<TextFormatter>(); set => SetValue(value); }

        /// <summary>
        /// Backed by the currentData struct field, not by GetValue and SetValue like the
        /// object-valued properties above.
        /// </summary>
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

        /// <summary>
        /// The setter stores whatever SettingActions.CheckDoubleClickEvent returns for the value
        /// and the "BlotterWindow" context, so the stored command can differ from the one assigned.
        /// </summary>
        [Display(Name = "Open Window", Description = "Open Window on Double Click")]
        public string CommandForDblClick
        {
            get => currentData.CommandForDblClick;
            set => UpdateValue(ref currentData.CommandForDblClick, SettingActions.CheckDoubleClickEvent(value, "BlotterWindow"));
        }

        /// <summary>
        /// Assigns each field through its property setter, so the double-click command is checked
        /// again, and raises PropertyChanged explicitly after each assignment.
        /// </summary>
        public void CurrentSettingsDataObject(OrderBlotterWindowSettingsData SettingData)
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
            IsRejectReasonMessageboxAllowed = SettingData.IsRejectReasonMessageboxAllowed;
            RaisePropertyChanged(nameof(IsRejectReasonMessageboxAllowed));
            CommandForDblClick = SettingData.CommandForDblClick;
            RaisePropertyChanged(nameof(CommandForDblClick));


        }
        /// <summary>
        /// Handles only the three struct-backed names; any other name leaves every setting
        /// unchanged.
        /// </summary>
        public void CurrentSettingsDataProperty(OrderBlotterWindowSettingsData SettingData,string PropertyName)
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
