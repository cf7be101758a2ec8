using Entity.Attributes;
using Client.Global.Helper;
using Client.UI.Data;
using Client.UI.Managers;

namespace Client.UI.Settings
{
    /// <summary>
    /// This struct  stores the current user's L1/Tick Quote Window options and is saved in the window Settings XML.
    /// </summary>
    [CurrentSettingsData]
    public struct L1MarketDataSettingsData
	{
        public string PriceFormat;

        /// <summary>
        /// This field is marked to be skipped by updates because the QuantityFormat property reads
        /// from the field validation manager, not from this data.
        /// </summary>
        [IgnoreUpdates]
        public string QuantityFormat;

        public string PriceTrendIndicator;

        public static L1MarketDataSettingsData NewItem()
        {
            // "n2" is the standard .NET numeric format with two decimals, so 1234.5 becomes
            // "1,234.50"; "###,##0" shows 1234567 as "1,234,567".
            return new L1MarketDataSettingsData
            {
                PriceFormat = "n2",
                QuantityFormat = "###,##0",
                PriceTrendIndicator = PriceTrendIndicators.Both.ToString()
            };
        }
    }

    /// <summary>
    /// This class stores the current user's L1/Tick Quote Window options and is saved in the window Settings XML.
    /// It inherits from EditableBindableBase, which will initialize the all field 
    /// </summary>
    public class L1MarketDataSettings : EditableBindableBase<L1MarketDataSettingsData>
	{
        /// <summary>
        ///     Initializes a new instance of L1MarketDataSettings class.
        /// </summary>
        public L1MarketDataSettings()
		{
            // No tracked reference members are passed; all options live in the struct.
            Init(null, L1MarketDataSettingsData.NewItem);
		}

        /// <summary>
        /// To reset the all value to default value
        /// </summary>
        public void SetDefaultValue()
        {
            // QuantityFormat is left out because it has no setter and comes from the validation
            // manager.
            CurrentSettingsDataObject(L1MarketDataSettingsData.NewItem());
        }

        #region Properties
        /// <summary>
        /// Gets or sets the price format value.
        /// </summary>
        /// <value>
        /// The price format value.
        /// </value>
        [System.ComponentModel.DataAnnotations.Display(Name = "Prices", Description = "Set the Decimal Places for Open/High/Low/Close.")]
        public string PriceFormat { get => currentData.PriceFormat; set => UpdateValue(ref currentData.PriceFormat, value); }

        /// <summary>
        /// Gets the quantity format value.
        /// </summary>
        /// <value>
        /// The quantity format value.
        /// </value>
        [System.ComponentModel.DataAnnotations.Display(Name = "Quantity", Description = "Set the display format for Qty.")]
        public string QuantityFormat { get => GUIFieldValidationManager.Instance.QuantityFormatRegardlessOfPermission.Value; }

        /// <summary>
        ///Gets or sets the values as to how  to change the price color in tq window
        /// </summary>
        ///<value>
        /// One can choose among different values of enum PriceTrendIndicators
        ///</value>
        [System.ComponentModel.DataAnnotations.Display(Name = "Price Trend Indicator", Description = "Set the default Price Change Indicator")]
        public string PriceTrendIndicator { get => currentData.PriceTrendIndicator; set => UpdateValue(ref currentData.PriceTrendIndicator, value); }
        #endregion

        #region function and property
        /// <summary>
        ///  Compare and update the setting value 
        /// </summary>
        /// <param name="SettingData">currentSetting data ref</param>
        public void CurrentSettingsDataObject(L1MarketDataSettingsData SettingData)
        {
            PriceFormat = SettingData.PriceFormat;
            RaisePropertyChanged(nameof(PriceFormat));

            PriceTrendIndicator = SettingData.PriceTrendIndicator;
            RaisePropertyChanged(nameof(PriceTrendIndicator));
        }

        /// <summary>
        ///  Compare and update the setting value 
        /// </summary>
        /// <param name="SettingData">currentSetting data ref</param>
        /// <param name="PropertyName">Property</param>
        public void CurrentSettingsDataProperty(L1MarketDataSettingsData SettingData, string PropertyName)
        {
            switch (PropertyName)
            {
                // for reset particular property
                case nameof(PriceFormat):
                    PriceFormat = SettingData.PriceFormat;
                    RaisePropertyChanged(nameof(PriceFormat));
                    break;
                case nameof(PriceTrendIndicator):
                    PriceTrendIndicator = SettingData.PriceTrendIndicator;
                    RaisePropertyChanged(nameof(PriceTrendIndicator));
                    break;
            }
        }
        #endregion
	}
}
