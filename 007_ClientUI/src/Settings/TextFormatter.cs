/*
 * Holds display format strings for prices, currency and a custom format in an editable data
 * struct. Quantity formats come live from GUIFieldValidationManager instead of stored data. The
 * reset methods copy values from a fresh default struct into the properties and raise change
 * notifications.
 */
#region Using Directives

using System;
using System.ComponentModel.DataAnnotations;
using Client.Global.Helper;
using Client.UI.Managers;
using Entity.Attributes;

#endregion

namespace Client.UI.Settings;

[CurrentSettingsData]
public struct TextFormatterData
{
    public string PriceDecimalPlaces;
    /// <summary>
    /// Marked to be ignored for updates; the QuantityFormat property below never reads this field.
    /// </summary>
    [IgnoreUpdates] public string QuantityFormat; 
    public string CurrencyFormat;
    public string CustFormat;

    public static TextFormatterData NewItem()
    {
        // "n2" and "c2" are .NET standard formats with two decimals, so in an en-US culture 1234.5
        // shows as "1,234.50" and "$1,234.50". "###,##0" groups thousands and keeps at least one
        // digit, so 0 shows as "0".
        return new TextFormatterData
        {
            PriceDecimalPlaces = "n2",
            QuantityFormat = "###,##0",
            CurrencyFormat = "c2",
            CustFormat = "custom"
        };
    }
}

public class TextFormatter : EditableBindableBase<TextFormatterData>
{
    public TextFormatter()
    {
        Init(null, TextFormatterData.NewItem);
    }

    public void SetDefaultValue()
    {
        CurrentSettingsDataObject(TextFormatterData.NewItem());
    }

    [Display(Name = "Price", Description = "Set the Decimal Places for Price.")]
    public string PriceDecimalPlaces
    {
        get => currentData.PriceDecimalPlaces;
        set => UpdateValue(ref currentData.PriceDecimalPlaces, value);
    }

    [Display(Name = "Quantity", Description = "Set the Decimal Places for Qty.")]
    public string QuantityFormat
    {
        // Read-only and fetched on each get, so it takes no part in edit, reset or copy logic.
        // This variant ignores permissions, while QuantityFormatPermitted applies them.
        get => GUIFieldValidationManager.Instance.QuantityFormatRegardlessOfPermission.Value;
    }

    [Display(Name = "Quantity", Description = "Set the Decimal Places for Qty.")]
    public string QuantityFormatPermitted
    {
        get => GUIFieldValidationManager.Instance.QuantityFormatBasedOnPermission.Value;
    }

    [Display(Name = "Currency", Description = "Set the Decimal Places for Currency with $.")]
    public string CurrencyFormat
    {
        get => currentData.CurrencyFormat;
        set => UpdateValue(ref currentData.CurrencyFormat, value);
    }

    public string CustFormat
    {
        get => currentData.CustFormat;
        set => UpdateValue(ref currentData.CustFormat, value);
    }

    /// <summary>
    /// QuantityFormat is left out because it has no setter and no stored value.
    /// </summary>
    public void CurrentSettingsDataObject(TextFormatterData SettingData)
    {
        PriceDecimalPlaces = SettingData.PriceDecimalPlaces;
        RaisePropertyChanged(nameof(PriceDecimalPlaces));
        CurrencyFormat = SettingData.CurrencyFormat;
        RaisePropertyChanged(nameof(CurrencyFormat));
        CustFormat = SettingData.CustFormat;
        RaisePropertyChanged(nameof(CustFormat));
    }

    /// <summary>
    /// Unknown names, QuantityFormat included, are ignored.
    /// </summary>
    public void CurrentSettingsDataProperty(TextFormatterData SettingData, string PropertyName)
    {
        switch (PropertyName)
        {
            case nameof(PriceDecimalPlaces):
                PriceDecimalPlaces = SettingData.PriceDecimalPlaces;
                RaisePropertyChanged(nameof(PriceDecimalPlaces));
                break;
            case nameof(CurrencyFormat):
                CurrencyFormat = SettingData.CurrencyFormat;
                RaisePropertyChanged(nameof(CurrencyFormat));
                break;
            case nameof(CustFormat):
                CustFormat = SettingData.CustFormat;
                RaisePropertyChanged(nameof(CustFormat));
                break;
        }
    }
}
