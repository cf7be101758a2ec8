/*
 * Bundles stock-ticket settings: one confirmation flag stored in its own data struct, plus three
 * child settings objects for font, L1 market data and ticket values. It resets either everything
 * or one named setting by routing the name to the child that owns it. It can also restore six
 * ticket shortcut keys to fixed Alt combinations.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using Client.Global.Helper;
using Entity.Attributes;

#endregion

namespace Client.UI.Settings;

[CurrentSettingsData]
public struct StockTicketSettingsData
{
    public bool IsConfirmationMessageboxAllowed;

    /// <summary>
    /// Confirmation popups are on by default.
    /// </summary>
    public static StockTicketSettingsData NewItem()
    {
        return new StockTicketSettingsData
        {
            IsConfirmationMessageboxAllowed = true
        };
    }
}

public class StockTicketSettings : EditableBindableBase<StockTicketSettingsData>
{
    public StockTicketSettings()
    {
        // The Init factories are lambdas that fetch through GetValue at call time. They therefore
        // return whichever child is stored at that moment, including one set later through a
        // property setter.
        MktDataSettings = new L1MarketDataSettings();
        TicketSettings = new TicketSettings();
        WindowFontSettings = new FontSettings();
        Init(new List<Func<IEditableObject>>
        {
            () => GetValue<FontSettings>(nameof(WindowFontSettings)),
            () => GetValue<L1MarketDataSettings>(nameof(MktDataSettings)),
            () => GetValue<TicketSettings>(nameof(TicketSettings))
        }, StockTicketSettingsData.NewItem);
    }

    /// <summary>
    /// Resets all three children and then this object's own flag. Shortcut keys are restored by
    /// ResetShortcutKeys, not by copying from a data struct.
    /// </summary>
    public void ResetDefaultValue()
    {
        MktDataSettings.SetDefaultValue();
        WindowFontSettings.SetDefaultValue();
        ResetShortcutKeys();
        TicketSettings.SetDefaultValue();
        CurrentSettingsDataObject(StockTicketSettingsData.NewItem());
    }

    /// <summary>
    /// Maps a property name to the object that owns it. "PriceFormat" and "PriceTrendIndicator" go
    /// to market data, the font name resets the whole font object, "ShortcutsList" resets all six
    /// shortcuts, and the confirmation flag stays here. Any other name, including unknown ones, is
    /// passed to TicketSettings with fresh ticket defaults.
    /// </summary>
    public void ResetDefaultValueOfProperty(string PropertyName)
    {
        switch (PropertyName)
        {
            case "PriceFormat":
            case "PriceTrendIndicator":
                MktDataSettings.CurrentSettingsDataProperty(L1MarketDataSettingsData.NewItem(), PropertyName);
                break;
            case nameof(WindowFontSettings):
                WindowFontSettings.SetDefaultValue();
                break;
            case "ShortcutsList":
                ResetShortcutKeys();
                break;
            case "IsConfirmationMessageboxAllowed":
                CurrentSettingsDataProperty(StockTicketSettingsData.NewItem(), PropertyName);
                break;
            default:
                TicketSettings.CurrentSettingsDataProperty(TicketSettingsData.NewItem(), PropertyName);
                break;
        }
    }

    /// <summary>
    /// Each shortcut sets key, modifiers, label and ShortCut text separately. The ShortCut text is
    /// not derived from key and modifiers, so changing one default means editing both; for example,
    /// Alt with Key.B is written as "Alt + B".
    /// </summary>
    public void ResetShortcutKeys()
    {
        TicketSettings.BuyOrder.key = Key.B;
        TicketSettings.BuyOrder.modifiers = ModifierKeys.Alt;
        TicketSettings.BuyOrder.displayString = "Buy Order";
        TicketSettings.BuyOrder.ShortCut = "Alt + B";

        TicketSettings.SellOrder.key = Key.S;
        TicketSettings.SellOrder.modifiers = ModifierKeys.Alt;
        TicketSettings.SellOrder.displayString = "Sell Order";
        TicketSettings.SellOrder.ShortCut = "Alt + S";

        TicketSettings.ShortSellOrder.key = Key.H;
        TicketSettings.ShortSellOrder.modifiers = ModifierKeys.Alt;
        TicketSettings.ShortSellOrder.displayString = "Shortsell Order";
        TicketSettings.ShortSellOrder.ShortCut = "Alt + H";

        TicketSettings.ClearTicket.key = Key.C;
        TicketSettings.ClearTicket.modifiers = ModifierKeys.Alt;
        TicketSettings.ClearTicket.displayString = "Clear Ticket";
        TicketSettings.ClearTicket.ShortCut = "Alt + C";

        TicketSettings.ModifyOrder.key = Key.M;
        TicketSettings.ModifyOrder.modifiers = ModifierKeys.Alt;
        TicketSettings.ModifyOrder.displayString = "Modify Order";
        TicketSettings.ModifyOrder.ShortCut = "Alt + M";

        TicketSettings.CancelAllOrder.key = Key.X;
        TicketSettings.CancelAllOrder.modifiers = ModifierKeys.Alt;
        TicketSettings.CancelAllOrder.displayString = "Cancel All Order";
        TicketSettings.CancelAllOrder.ShortCut = "Alt + X";
    }

    public FontSettings WindowFontSettings
    {
        get => GetValue<FontSettings>(nameof(WindowFontSettings));
        set => SetValue(value);
    }

    public L1MarketDataSettings MktDataSettings
    {
        get => GetValue<L1MarketDataSettings>(nameof(MktDataSettings));
        set => SetValue(value);
    }

    public TicketSettings TicketSettings
    {
        get => GetValue<TicketSettings>(nameof(TicketSettings));
        set => SetValue(value);
    }

    [Display(Name = "Confirmation Popup", Description = "Show Confirmation Popup")]
    public bool IsConfirmationMessageboxAllowed
    {
        get => currentData.IsConfirmationMessageboxAllowed;
        set => UpdateValue(ref currentData.IsConfirmationMessageboxAllowed, value);
    }

    /// <summary>
    /// Only the confirmation flag lives in this object's data; the children are reset through their
    /// own methods.
    /// </summary>
    public void CurrentSettingsDataObject(StockTicketSettingsData SettingData)
    {
        IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
        RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
    }

    public void CurrentSettingsDataProperty(StockTicketSettingsData SettingData, string PropertyName)
    {
        // Any other name is ignored here; ResetDefaultValueOfProperty sends those names to the
        // children.
        if (PropertyName == nameof(IsConfirmationMessageboxAllowed))
        {
            IsConfirmationMessageboxAllowed = SettingData.IsConfirmationMessageboxAllowed;
            RaisePropertyChanged(nameof(IsConfirmationMessageboxAllowed));
        }
    }
}
