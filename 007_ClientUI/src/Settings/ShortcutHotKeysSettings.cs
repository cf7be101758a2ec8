/*
 * Holds hotkey settings (mode, OvrRdKey, an enable flag, ShowEquityTicket and a list of
 * HotKeyGesture items) as a plain struct wrapped by an editable, bindable class. Each property
 * reads a field of currentData and writes it through UpdateValue. Edit transactions copy the
 * gesture collection so that list changes can be rolled back. Two helper methods push values from
 * a data struct into the properties with change notifications.
 */
#region Using Directives

using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using Client.Global.Helper;
using Entity.Attributes;

#endregion

namespace Client.UI.Settings;

[CurrentSettingsData]
public struct ShortcutHotKeysSettingsData
{
    public string Mode;
    public string OvrRdKey;
    public bool IsHotKeysEnabled;
    public bool ShowEquityTicket;

    public ObservableCollection<HotKeyGesture> HotKeyGesturesList;

    /// <summary>
    /// Supplies the defaults passed to Init. The list is created empty rather than left null, which
    /// Clone and BeginEdit depend on, because the ObservableCollection copy constructor throws on
    /// null.
    /// </summary>
    public static ShortcutHotKeysSettingsData NewItem()
    {
        return new ShortcutHotKeysSettingsData
        {
            Mode = "Load Only",
            OvrRdKey = "",
            IsHotKeysEnabled = true,
            ShowEquityTicket = false,
            HotKeyGesturesList = new ObservableCollection<HotKeyGesture>()
        };
    }
}

public class ShortcutHotKeysSettings : EditableBindableBase<ShortcutHotKeysSettingsData>, ICloneable
{
    public ShortcutHotKeysSettings()
    {
        // No child editable objects are registered, only the factory for the default data.
        Init(null, ShortcutHotKeysSettingsData.NewItem);
    }

    [Display(Name = "Mode", Description = "Mode")]
    public string Mode
    {
        get => currentData.Mode;
        set => UpdateValue(ref currentData.Mode, value);
    }

    [Display(Name = "Override key", Description = "Override key")]
    public string OvrRdKey
    {
        get => currentData.OvrRdKey;
        set => UpdateValue(ref currentData.OvrRdKey, value);
    }

    public bool IsHotKeysEnabled
    {
        get => currentData.IsHotKeysEnabled;
        set => UpdateValue(ref currentData.IsHotKeysEnabled, value);
    }

    public bool ShowEquityTicket
    {
        get => currentData.ShowEquityTicket;
        set => UpdateValue(ref currentData.ShowEquityTicket, value);
    }

    public ObservableCollection<HotKeyGesture> HotKeyGesturesList
    {
        get => currentData.HotKeyGesturesList;
        set => UpdateValue(ref currentData.HotKeyGesturesList, value);
    }

    /// <summary>
    /// The gesture list is copied into a new collection holding the same elements, so adding or
    /// removing gestures on the clone leaves the original list untouched. The elements themselves
    /// go across as they are.
    /// </summary>
    public object Clone()
    {
        return new ShortcutHotKeysSettings
        {
            Mode = Mode,
            OvrRdKey = OvrRdKey,
            IsHotKeysEnabled = IsHotKeysEnabled,
            ShowEquityTicket = ShowEquityTicket,
            HotKeyGesturesList = new ObservableCollection<HotKeyGesture>(HotKeyGesturesList)
        };
    }

    public void ResetDefaultValue()
    {
    }

    public void ResetDefaultValueOfProperty(string PropertyName)
    {
    }

    public void ResetShortcutKeys()
    {
    }

    public override void BeginEdit()
    {
        base.BeginEdit();

        // The struct only holds a reference to the collection, so copying the struct alone would
        // share the live list. A separate collection is stored as the backup so that membership
        // changes made during the edit can be undone.
        backupData.HotKeyGesturesList = new ObservableCollection<HotKeyGesture>(currentData.HotKeyGesturesList);
    }

    public override void CancelEdit()
    {
        base.CancelEdit();

        // Restores a fresh copy rather than the backup instance itself, so the backup stays
        // independent of the restored list.
        currentData.HotKeyGesturesList = new ObservableCollection<HotKeyGesture>(backupData.HotKeyGesturesList);
    }

    public override void EndEdit()
    {
        base.EndEdit();
    }

    /// <summary>
    /// Copies every field of SettingData into the properties and raises PropertyChanged for each
    /// one. The list is assigned by reference, not copied.
    /// </summary>
    public void CurrentSettingsDataObject(ShortcutHotKeysSettingsData SettingData)
    {
        Mode = SettingData.Mode;
        RaisePropertyChanged(nameof(Mode));
        OvrRdKey = SettingData.OvrRdKey;
        RaisePropertyChanged(nameof(OvrRdKey));
        IsHotKeysEnabled = SettingData.IsHotKeysEnabled;
        RaisePropertyChanged(nameof(IsHotKeysEnabled));
        ShowEquityTicket = SettingData.ShowEquityTicket;
        RaisePropertyChanged(nameof(ShowEquityTicket));
        HotKeyGesturesList = SettingData.HotKeyGesturesList;
        RaisePropertyChanged(nameof(HotKeyGesturesList));
    }

    /// <summary>
    /// Same as above for one named property; unknown names are ignored.
    /// </summary>
    public void CurrentSettingsDataProperty(ShortcutHotKeysSettingsData SettingData, string PropertyName)
    {
        switch (PropertyName)
        {
            case nameof(Mode):
                Mode = SettingData.Mode;
                RaisePropertyChanged(nameof(Mode));
                break;
            case nameof(OvrRdKey):
                OvrRdKey = SettingData.OvrRdKey;
                RaisePropertyChanged(nameof(OvrRdKey));
                break;
            case nameof(IsHotKeysEnabled):
                IsHotKeysEnabled = SettingData.IsHotKeysEnabled;
                RaisePropertyChanged(nameof(IsHotKeysEnabled));
                break;
            case nameof(ShowEquityTicket):
                ShowEquityTicket = SettingData.ShowEquityTicket;
                RaisePropertyChanged(nameof(ShowEquityTicket));
                break;
            case nameof(HotKeyGesturesList):
                HotKeyGesturesList = SettingData.HotKeyGesturesList;
                RaisePropertyChanged(nameof(HotKeyGesturesList));
                break;
        }
    }
}
