/*
 * Holds the filtered records window settings: a window font child object plus a record with one
 * field, the command run on double click. The font is created before Init so the Init lambda can
 * fetch it by name. The reset methods send "WindowFontSettings" to the font object and everything
 * else to this record, where only CommandForDblClick is recognised.
 */
using Client.Global.Helper;
using Entity.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace Client.UI.Settings
{

    [CurrentSettingsData]
    public struct FilteredRecordsWindowSettingsData
    {
        public string CommandForDblClick;

        public static FilteredRecordsWindowSettingsData NewItem()
        {
            return new FilteredRecordsWindowSettingsData
            {
                CommandForDblClick = "OpenOrder",
            };
        }
    }

    public class FilteredRecordsWindowSettings : EditableBindableBase<FilteredRecordsWindowSettingsData>
    {
        public FilteredRecordsWindowSettings()
        {
            WindowFontSettings = new FontSettings();
            Init(new List<Func<IEditableObject>>
            {
                () => GetValue<FontSettings>(nameof(WindowFontSettings))
            }, FilteredRecordsWindowSettingsData.NewItem);
        }

        public void ResetDefaultValue()
        {
            WindowFontSettings.SetDefaultValue();
            CurrentSettingsDataObject(FilteredRecordsWindowSettingsData.NewItem());
        }

        public void ResetDefaultValueOfProperty(string PropertyName)
        {
            // Any name other than "WindowFontSettings" falls through to
            // CurrentSettingsDataProperty, which ignores every name except CommandForDblClick.
            if (PropertyName == "WindowFontSettings")
            {
                WindowFontSettings.SetDefaultValue();
            }
            else
            {
                CurrentSettingsDataProperty(FilteredRecordsWindowSettingsData.NewItem(), PropertyName);
            }
        }
        public FontSettings WindowFontSettings
        {
            get { return GetValue<FontSettings>(); }
            set { SetValue(value); }
        }

        [Display(Name = "Open Window", Description = "Open Window on Double Click")]
        public string CommandForDblClick
        {
            get { return currentData.CommandForDblClick; }
            set
            {
                // The incoming value is passed through SettingActions.CheckDoubleClickEvent
                // together with this window's name, and only its result is stored, so the stored
                // command can differ from the value that was assigned.
                UpdateValue(ref currentData.CommandForDblClick, SettingActions.CheckDoubleClickEvent(value, "FilteredRecordsWindow"));
            }
        }

        public void CurrentSettingsDataObject(FilteredRecordsWindowSettingsData SettingData)
        {
            // This assignment runs through the CheckDoubleClickEvent step as well, before the
            // explicit notification.
            CommandForDblClick = SettingData.CommandForDblClick;
            RaisePropertyChanged("CommandForDblClick");
        }

        public void CurrentSettingsDataProperty(FilteredRecordsWindowSettingsData SettingData, string PropertyName)
        {
            // Only CommandForDblClick can be reset by name.
            if (PropertyName == "CommandForDblClick")
            {
                CommandForDblClick = SettingData.CommandForDblClick;
                RaisePropertyChanged("CommandForDblClick");
            }
        }
    }
}
