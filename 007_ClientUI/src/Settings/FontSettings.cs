/*
 * Holds a font family and size for a window, stored in a FontSettingsData record and edited
 * through EditableBindableBase. Several other settings classes create one of these as a child. The
 * FontSize setter passes every value through FontBackwardCompatibility before storing it.
 * SetDefaultValue and the CurrentSettingsData methods assign values through the setters, so that
 * step applies to them too, and then announce each property.
 */
using Client.Global.Helper;
using Entity.Attributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel;
using System.Xml.Serialization;
using Client.UI.BackwardCompatibility;


namespace Client.UI.Settings
{
    [CurrentSettingsData]
    public struct FontSettingsData
    {
        public string FontFamily;

        public int FontSize;

        public static FontSettingsData NewItem()
        {
            return new FontSettingsData
            {
                FontFamily = "Default",
                FontSize = 12
            };
        }
    }

    public class FontSettings : EditableBindableBase<FontSettingsData>, INotifyPropertyChanged
    {
        public FontSettings()
        {
            // Passes an empty child list rather than null, because this object has no child
            // settings.
            Init(new List<Func<IEditableObject>>(), FontSettingsData.NewItem);
        }

        public void SetDefaultValue()
        {
            CurrentSettingsDataObject(FontSettingsData.NewItem());
        }

        [Display(Name = "Font Family", Description = "Set the Font Family.")]
        public string FontFamily
        {
            get { return currentData.FontFamily; }
            set
            {
                UpdateValue(ref currentData.FontFamily, value);
            }
        }

        [Display(Name = "Font Size", Description = "Set the Font size.")]
        public int FontSize
        {
            get { return currentData.FontSize; }
            set
            {
                // The stored size is the result of
                // FontBackwardCompatibility.FontSizeBackwardCompatibility, which can differ from
                // the value that was assigned.
                UpdateValue(ref currentData.FontSize, FontBackwardCompatibility.FontSizeBackwardCompatibility(value));
            }
        }

        public void CurrentSettingsDataObject(FontSettingsData SettingData)
        {
            FontFamily = SettingData.FontFamily;
            RaisePropertyChanged("FontFamily");

            // Going through the FontSize setter means a default or copied size also passes through
            // the backward compatibility step.
            FontSize = SettingData.FontSize;
            RaisePropertyChanged("FontSize");
        }

        public void CurrentSettingsDataProperty(FontSettingsData SettingData, string PropertyName)
        {
            // Only FontFamily and FontSize are recognised; other names are ignored.
            switch (PropertyName)
            {
                case "FontFamily":
                    FontFamily = SettingData.FontFamily;
                    RaisePropertyChanged("FontFamily");
                    break;
                case "FontSize":
                    FontSize = SettingData.FontSize;
                    RaisePropertyChanged("FontSize");
                    break;

            }
        }
    }
}
