/*
 * Keeps the historical orders window options in two parts. The font, the text format and three
 * shortcuts are objects held in the base class's property store. Two popup flags live in a
 * HistoricalOrdersWindowSettingsData struct, which the flag properties read and write through
 * currentData. The constructor builds the objects, then hands Init a getter for each plus the
 * struct's NewItem factory. The reset methods call SetDefaultValue on the font and text objects,
 * rewrite the shortcut objects in place, and copy NewItem values back through the flag properties,
 * raising PropertyChanged for each flag.
 */
using Entity.Attributes;
using Client.Global.Helper;

namespace Client.UI.Settings
{
    /// <summary>
    /// Plain holder for the flags. default(HistoricalOrdersWindowSettingsData) has both flags
    /// false, so the defaults must come from NewItem, where both are true.
    /// </summary>
    [CurrentSettingsData]
    public struct HistoricalOrdersWindowSettingsData
    {
        public bool IsConfirmationMessageboxAllowed;
        public bool IsRejectReasonMessageboxAllowed;
        public static HistoricalOrdersWindowSettingsData NewItem()
        {
            return new HistoricalOrdersWindowSettingsData
            {
                IsConfirmationMessageboxAllowed = true,              
                IsRejectReasonMessageboxAllowed = true
            };
        }
    }

    /// <summary>
    /// This class stores the current user's Historical Orders Window options and is saved in the window Settings XML.
    /// It inherits from EditableBindableBase, which will initialize the all field
    /// </summary>
    public class HistoricalOrdersWindowSettings : EditableBindableBase<HistoricalOrdersWindowSettingsData>
    {

        /// <summary>
        ///     Initializes a new instance of HistoricalOrdersWindowSettings class.
        /// </summary>
        public HistoricalOrdersWindowSettings()
        {
            // Each shortcut is built here and again, with the same values, in ResetShortcutKeys,
            // so a changed default has to be made in both places.
            RecreateOrder = new MyKeyGestures { key = System.Windows.Input.Key.C, modifiers = System.Windows.Input.ModifierKeys.Alt, displayString = "Recreate Order", ShortCut = "Alt + C" };
            PopulateOrder = new MyKeyGestures { key = System.Windows.Input.Key.R, modifiers = System.Windows.Input.ModifierKeys.Alt, displayString = "Populate Order Entry", ShortCut = "Alt + R" };
            OpenAuditTrail = new MyKeyGestures { key = System.Windows.Input.Key.A, modifiers = System.Windows.Input.ModifierKeys.Alt, displayString = "Open Order Audit Trail", ShortCut = "Alt + A" };
            Textformat = new();
            WindowFontSettings = new FontSettings();
            // The objects are created before Init, so the getters handed to it return non-null
            // instances. NewItem is passed as a method group rather than as a built struct.
            Init(new()
            {
                () => WindowFontSettings,
                () => Textformat,
                () => RecreateOrder,
                () => PopulateOrder,
                () => OpenAuditTrail
             }, HistoricalOrdersWindowSettingsData.NewItem);
        }

        /// <summary>
        /// Font setting required
        /// </summary>
        public FontSettings WindowFontSettings
        {
            get => GetValue<FontSettings>();
            set => SetValue(value);
        }

        /// <summary>
        /// Text format required
        /// </summary>
        public TextFormatter Textformat
        {
            get => GetValue<TextFormatter>();
            set => SetValue(value);
        }

        public MyKeyGestures RecreateOrder
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }

        public MyKeyGestures PopulateOrder
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }

        public MyKeyGestures OpenAuditTrail
        {
            get => GetValue<MyKeyGestures>();
            set => SetValue(value);
        }

        /// <summary>
        /// The two flag properties live in the currentData struct rather than the property store.
        /// Their setters go through UpdateValue with a ref to the struct field.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed { get => currentData.IsConfirmationMessageboxAllowed; set => UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value); }

        [System.ComponentModel.DataAnnotations.Display(Name = "Rejected Order Popup", Description = "Show Rejected Order Popup")]
        public bool IsRejectReasonMessageboxAllowed { get => currentData.IsRejectReasonMessageboxAllowed; set => UpdateValue(ref currentData.IsRejectReasonMessageboxAllowed,value); }

        #region function and property
        /// <summary>
        /// To reset the all value to default value
        /// </summary>
        public void ResetDefaultValue()
        {
            // Shortcuts, text format and font are reset on their existing objects first; only then
            // are the struct flags restored from a fresh NewItem.
            ResetShortcutKeys();
            Textformat.SetDefaultValue();
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(HistoricalOrdersWindowSettingsData.NewItem());
        }

        /// <summary>
        /// To reset the value of one property to its default value
        /// </summary>
        /// <param name="PropertyName">Property used for FontSettings,TextFormatter, Shortcuts</param>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {            
            // PropertyName selects what to reset: Textformat, WindowFontSettings, or the literal
            // "ShortcutsList", which resets all three shortcuts together. Every other name goes to
            // CurrentSettingsDataProperty. For example, "IsRejectReasonMessageboxAllowed" restores
            // that flag to true, while a name matching none of these leaves everything unchanged.
            switch(PropertyName)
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
                default:
                    CurrentSettingsDataProperty(HistoricalOrdersWindowSettingsData.NewItem(), PropertyName);
                    break;
            }        
        }

        /// <summary>
        /// Reset Shortcut keys
        /// </summary>
        public void ResetShortcutKeys()
        {
            // The existing MyKeyGestures objects are mutated instead of replaced, so the instances
            // created in the constructor and passed to Init stay the same references.
            RecreateOrder.key = System.Windows.Input.Key.C;
            RecreateOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            RecreateOrder.displayString = "Recreate Order";
            RecreateOrder.ShortCut = "Alt + C";

            PopulateOrder.key = System.Windows.Input.Key.R;
            PopulateOrder.modifiers = System.Windows.Input.ModifierKeys.Alt;
            PopulateOrder.displayString = "Populate Order Entry";
            PopulateOrder.ShortCut = "Alt + R";

            OpenAuditTrail.key = System.Windows.Input.Key.A;
            OpenAuditTrail.modifiers = System.Windows.Input.ModifierKeys.Alt;
            OpenAuditTrail.displayString = "Open Order Audit Trail";
            OpenAuditTrail.ShortCut = "Alt + A";
        }

        /// <summary>
        ///  Compare and update the setting value 
        /// </summary>
        /// <param name="SettingData">currentSetting data ref</param>
        public void CurrentSettingsDataObject(HistoricalOrdersWindowSettingsData SettingData)
        {
            // Assigns through the properties so the values reach currentData. PropertyChanged is
            // raised after each assignment without condition, so listeners hear about both flags
            // even when a value was already the default.
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));

            IsRejectReasonMessageboxAllowed = SettingData.IsRejectReasonMessageboxAllowed;
            RaisePropertyChanged(nameof(IsRejectReasonMessageboxAllowed));
        }

        /// <summary>
        ///  Compare and update the setting value 
        /// </summary>
        /// <param name="SettingData">currentSetting data ref</param>
        /// <param name="PropertyName">Property</param>
        public void CurrentSettingsDataProperty(HistoricalOrdersWindowSettingsData SettingData,string PropertyName)
        {
            // Only the two flag names are handled; any other name matches no case and the method
            // returns without changing anything.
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
            }
        }
        #endregion
    }
}
