/*
 * Defines the locate window's settings. LocateSettingsData holds the scalar values and their
 * defaults in NewItem. LocateSettings exposes those values as bindable properties over
 * currentData, alongside one child FontSettings object kept in the base value store. Resets either
 * copy a whole fresh LocateSettingsData into the properties or reset one property by name.
 * QuantityFormat is read-only on LocateSettings, so neither reset path ever changes it.
 */
using Entity.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Client.Global.Helper;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct LocateSettingsData
    {
        /// <summary>
        /// Holds a .NET numeric format string; the default "n2" shows 1234.5 as 1,234.50.
        /// </summary>
        public string PriceDecimalPlaces;
        [IgnoreUpdates]
        public string QuantityFormat;
        public decimal QtyIncrement;
        public long DefaultQty;
        public string DefaultTIF;
        public bool IsConfirmationMessageboxAllowed;

        /// <summary>
        /// Factory for default values, also passed to Init as the default source.
        /// </summary>
        internal static LocateSettingsData NewItem()
        {
            return new LocateSettingsData
            {
                PriceDecimalPlaces = "n2",
                QuantityFormat = "###,###,##0",
                QtyIncrement=100,
                DefaultQty=0,
                DefaultTIF="3",
                IsConfirmationMessageboxAllowed = true,
            };
        }
    }


    /// <summary>
    /// Bindable locate settings: scalar options are fields of currentData, and the font settings
    /// are a child object registered with Init.
    /// </summary>
    public class LocateSettings : EditableBindableBase<LocateSettingsData>
    {
        public LocateSettings() : base()
        {
            WindowFontSettings = new FontSettings();
            Init(new List<Func<IEditableObject>>
            {
                () => GetValue<FontSettings>("WindowFontSettings")
            }, LocateSettingsData.NewItem);
        }

        #region Methods
        public void ResetDefaultValue()
        {
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(LocateSettingsData.NewItem());
        }

        /// <summary>
        /// "WindowFontSettings" resets the child font object. Any other name is looked up against a
        /// fresh LocateSettingsData, and names CurrentSettingsDataProperty does not list are
        /// ignored.
        /// </summary>
        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            if (PropertyName == "WindowFontSettings")                
                WindowFontSettings.SetDefaultValue();   
            else
                CurrentSettingsDataProperty(LocateSettingsData.NewItem(), PropertyName);
        }
        #endregion
        #region Properties
        public FontSettings WindowFontSettings { get => GetValue<FontSettings>(); set => SetValue(value); }
        #endregion
        #region GeneralSetting
        [Display(Name = "Quantity", Description = "Set the default Qty.")]
        public long DefaultQty { get => currentData.DefaultQty; set => UpdateValue(ref currentData.DefaultQty, value); }
        [Display(Name = "TIF", Description = "Set the default TIF.")]
        public string DefaultTIF { get => currentData.DefaultTIF; set => UpdateValue(ref currentData.DefaultTIF, value); }
        [Display(Name = "Price", Description = "Set the Decimal Places for Price.")]
        public string PriceDecimalPlaces { get => currentData.PriceDecimalPlaces; set => UpdateValue(ref currentData.PriceDecimalPlaces, value); }
        /// <summary>
        /// Read-only, so the copy methods below never assign it and its value stays whatever
        /// currentData holds.
        /// </summary>
        [Display(Name = "Qty. Format", Description = "Set the Decimal Places for Qty.")]
        public string QuantityFormat => currentData.QuantityFormat;
        [Display(Name = "Qty. Increments", Description = "Increase Qty on Click.")]
        public decimal QtyIncrement { get => currentData.QtyIncrement;
            set
            {
                // Zero and negative values are ignored, leaving the current increment unchanged.
                if (value > 0)
                {
                    // Accepts values with at most six decimal places, otherwise stores 100. For
                    // example, 0.5 × 1000000 = 500000 has no fraction and is kept, while 0.0000001
                    // × 1000000 = 0.1 has one, so 100 is stored. Values above about 7.9e22
                    // overflow decimal in the multiplication and throw.
                    UpdateValue(ref currentData.QtyIncrement, (value * (decimal)Math.Pow(10, 6)) % 1 == 0 ? value : 100);
                }
            }
        }
        [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
        public bool IsConfirmationMessageboxAllowed { get => currentData.IsConfirmationMessageboxAllowed; set => UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value); }

        #endregion

        #region Edit
        public override void BeginEdit()
        {
            base.BeginEdit();
        }

        public override void CancelEdit()
        {
            base.CancelEdit();
        }

        public override void EndEdit()
        {
            base.EndEdit();
        }
        #endregion
        #region CurrentSettingsDataHandling
        /// <summary>
        /// Copies the five writable fields through their setters and raises PropertyChanged for
        /// each. QtyIncrement passes the validating setter, so a SettingData holding 0 leaves the
        /// current increment in place.
        /// </summary>
        public void CurrentSettingsDataObject(LocateSettingsData SettingData)
        {
            PriceDecimalPlaces = SettingData.PriceDecimalPlaces;
            RaisePropertyChanged("PriceDecimalPlaces");
            QtyIncrement = SettingData.QtyIncrement;
            RaisePropertyChanged("QtyIncrement");
            DefaultQty = SettingData.DefaultQty;
            RaisePropertyChanged("DefaultQty");
            DefaultTIF = SettingData.DefaultTIF;
            RaisePropertyChanged("DefaultTIF");
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged("IsConfirmationMessageboxAllowed");
        }
        /// <summary>
        /// Copies one field by name. Names not listed, including QuantityFormat and
        /// WindowFontSettings, fall to the default case and change nothing.
        /// </summary>
        public void CurrentSettingsDataProperty(LocateSettingsData SettingData, string PropertyName)
        {

            switch (PropertyName)
            {
                case "PriceDecimalPlaces":
                    PriceDecimalPlaces = SettingData.PriceDecimalPlaces;
                    RaisePropertyChanged("PriceDecimalPlaces");
                    break;
                case "QtyIncrement":
                    QtyIncrement = SettingData.QtyIncrement;
                    RaisePropertyChanged("QtyIncrement");
                    break;
                case "DefaultQty":
                    DefaultQty = SettingData.DefaultQty;
                    RaisePropertyChanged("DefaultQty");
                    break;
                case "DefaultTIF":
                    DefaultTIF = SettingData.DefaultTIF;
                    RaisePropertyChanged("DefaultTIF");
                    break;
                case "IsConfirmationMessageboxAllowed":
                    IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
                    RaisePropertyChanged("IsConfirmationMessageboxAllowed");
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
