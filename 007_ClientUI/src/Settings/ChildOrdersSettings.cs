/*
 * Holds display formats for child orders. Only PriceFormat is stored in the editable
 * ChildOrderSettingsData record; QuantityFormat is read from GUIFieldValidationManager on every
 * get. The struct's QuantityFormat field is marked IgnoreUpdates, and this class never reads it.
 * SetDefaultValue and the CurrentSettingsData methods push PriceFormat through its setter and then
 * announce it.
 */
using Client.Global.Helper;
using Entity.Attributes;
using System.ComponentModel.DataAnnotations;

namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct ChildOrderSettingsData
    {
        public string PriceFormat;

        [IgnoreUpdates]
        public string QuantityFormat;

        public static ChildOrderSettingsData NewItem()
        {
            // "n2" is the .NET standard numeric format with two decimals, for example 1234.5
            // becomes "1,234.50"; "###,##0" groups thousands with no decimals.
            return new ChildOrderSettingsData
            {
                PriceFormat = "n2",
                QuantityFormat = "###,##0",
            };
        }

    }

    public class ChildOrderSettings : EditableBindableBase<ChildOrderSettingsData>
    {
        public ChildOrderSettings()
        {
            Init(null, ChildOrderSettingsData.NewItem);
        }

        public void SetDefaultValue()
        {
            CurrentSettingsDataObject(ChildOrderSettingsData.NewItem());
        }

        [Display(Name = "Price", Description = "Set the Decimal Places for Price.")]
        public string PriceFormat
        {
            get { return currentData.PriceFormat; }
            set
            {
                UpdateValue(ref currentData.PriceFormat, value);
            }
        }

        [Display(Name = "Quantity", Description = "Set the display format for Qty.")]
        public string QuantityFormat => Managers.GUIFieldValidationManager.Instance.QuantityFormatRegardlessOfPermission.Value;

        public void CurrentSettingsDataObject(ChildOrderSettingsData SettingData)
        {
            PriceFormat = SettingData.PriceFormat;
            RaisePropertyChanged("PriceFormat");
        }

        public void CurrentSettingsDataProperty(ChildOrderSettingsData SettingData, string PropertyName)
        {
            // Only PriceFormat can be reset by name; any other name is ignored.
            if (PropertyName == "PriceFormat")
            {
                PriceFormat = SettingData.PriceFormat;
                RaisePropertyChanged("PriceFormat");
            }
        }
    }
}
