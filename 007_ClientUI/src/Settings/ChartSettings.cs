/*
 * Holds the Charts window settings: two flags kept in a ChartSettingsData record through
 * EditableBindableBase, plus three pairs of JSON strings for views, intervals and themes. In each
 * pair, the Json property holds one item and raises change notification through SetValue, while
 * the JsonArray property holds the stored collection as a JSON array string. The Add and Delete
 * methods parse the array string, change it with Newtonsoft.Json.Linq, and write the reserialized
 * text straight back to the backing field, so those edits raise no notification. ResetDefaultValue
 * and the CurrentSettingsData methods copy flags from a data record and announce each one.
 */
using Client.Global.Helper;
using Client.UI.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace Client.UI.Settings
{
    public class ChartSettings : EditableBindableBase<ChartSettingsData>
    {
        [XmlIgnore]
        string _ViewsJson = "{}";
        [XmlIgnore]
        string _ViewJsonArray = "[]";
        [XmlIgnore]
        string _IntervalsJson = "{}";
        [XmlIgnore]
        string _IntervalsJsonArray = "[]";
        [XmlIgnore]
        string _ThemesJson = "{}";
        [XmlIgnore]
        string _ThemesJsonArray = "[]";
        public ChartSettings()
        {
            // No child settings objects; ChartSettingsData.NewItem is passed as the factory for
            // default values.
            Init(null, ChartSettingsData.NewItem);
        }

        public void ResetDefaultValue()
        {
            CurrentSettingsDataObject(ChartSettingsData.NewItem());
        }

        public void RaiseUpdatedChartsSettings()
        {
            // Announces both flags without changing them, so bindings read the current values
            // again.
            RaisePropertyChanged("IsOrderAllowed");
            RaisePropertyChanged("IsPositionAllowed");
        }

        [XmlIgnore]
        public string ViewsJson
        {
            get { return _ViewsJson; }
            set
            {
                SetValue(ref _ViewsJson, value);
            }
        }
        /// <summary>
        /// Unlike ViewsJson, this property has no XmlIgnore, so XmlSerializer writes and reads it
        /// as a public property. Its setter raises no notification.
        /// </summary>
        public string ViewJsonArray
        {
            get { return _ViewJsonArray; }
            set { _ViewJsonArray = value; }
        }

        [XmlIgnore]
        public string IntervalsJson
        {
            get { return _IntervalsJson; }
            set
            {
                SetValue(ref _IntervalsJson, value);
            }
        }
        public string IntervalJsonArray
        {
            get { return _IntervalsJsonArray; }
            set { _IntervalsJsonArray = value; }
        }

        [XmlIgnore]
        public string ThemesJson
        {
            get { return _ThemesJson; }
            set
            {
                SetValue(ref _ThemesJson, value);
            }
        }
        public string ThemeJsonArray
        {
            get { return _ThemesJsonArray; }
            set { _ThemesJsonArray = value; }
        }

        /// <summary>
        /// The parameter shadows the field of the same name. The item must be a JSON object with a
        /// "key" property. It returns true and changes nothing when that key is already stored, and
        /// returns false after appending. Example: with [{"key":"5m"}] stored, adding {"key":"5m"}
        /// returns true, and adding {"key":"1h"} returns false and leaves two entries.
        /// </summary>
        public bool AddInterval(string _IntervalsJson)
        {
            JObject param1 = JObject.Parse(_IntervalsJson);
            JArray result = JArray.Parse(_IntervalsJsonArray);

            // check existance of the key
            string key = param1["key"].ToString();
            // Duplicates are matched on the "key" value of the stored entries.
            if (result.Any(x => x["key"]?.ToString() == key))
            {
                return true;
            }

            result.Add(param1);
            _IntervalsJsonArray = JsonConvert.SerializeObject(result);
            return false;
        }
        public void DeleteInterval(string _index)
        {
            // Int32.Parse throws on non-numeric text. An empty array is left as it is, but on a
            // non-empty array an index outside 0..Count-1 throws from RemoveAt.
            int index = getInt(_index);
            JArray result = JArray.Parse(_IntervalsJsonArray);
            if (result.Count > 0)
            {
                result.RemoveAt(index);
            }
            _IntervalsJsonArray = JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// No duplicate check: every call appends, so the same theme can be stored twice.
        /// </summary>
        public void AddTheme(string _ThemesJson)
        {
            JObject param1 = JObject.Parse(_ThemesJson);
            JArray result = JArray.Parse(_ThemesJsonArray);

            result.Add(param1);
            _ThemesJsonArray = JsonConvert.SerializeObject(result);
        }
        /// <summary>
        /// The argument is matched against each entry's theme.name, not used as a position. Only
        /// the first match is removed, and when nothing matches the array is rewritten unchanged.
        /// Each entry visited must contain theme.name.
        /// </summary>
        public void DeleteTheme(string _index)
        {
            JArray result = JArray.Parse(_ThemesJsonArray);
            for (int i = 0; i < result.Count; i++)
            {
                JToken temp = result[i];
                if (temp["theme"]["name"].ToString() == _index)
                {
                    result.Remove(temp);
                    break;
                }
            }
            _ThemesJsonArray = JsonConvert.SerializeObject(result);
        }
        /// <summary>
        /// Reshapes the input before storing it: {"viewName":"A","layout":{...}} becomes
        /// {"A":{...}}, so the view name is the stored entry's only property name. It returns true
        /// without changes when an entry already has that name, and false after appending.
        /// </summary>
        public bool AddView(string _ViewsJson)
        {
            string value;
            JObject param1 = JObject.Parse(_ViewsJson);
            JArray result = JArray.Parse(_ViewJsonArray);
            JObject view = new JObject();

            JToken key2 = param1["layout"]; //layout

            //check existence of the key
            value = param1["viewName"].ToString();  //view name
            if (checkExist(value, result))
            {
                return true;
            }

            view.Add(value, key2); //Adding new value with key and pair
            result.Add(view);       //Append same to commulative result
            _ViewJsonArray = JsonConvert.SerializeObject(result); 
            return false;
        }
        public void DeleteView(string _index)
        {
            // Same index rules as DeleteInterval: the text must parse as an integer, and the index
            // must be within range when the array is not empty.
            int index = getInt(_index);
            JArray result = JArray.Parse(_ViewJsonArray);
            if (result.Count > 0)
            {
                result.RemoveAt(index);
            }
            _ViewJsonArray = JsonConvert.SerializeObject(result);
        }

        public int getInt(string _index)
        {
            return Int32.Parse(_index);
        }

        /// <summary>
        /// Looks at property names, not values, which matches the {name: layout} shape that AddView
        /// stores. Every element is cast to JObject, so a non-object element throws.
        /// </summary>
        public bool checkExist(string key, JArray array)
        {
            foreach (JToken x in array)
            {
                if (((JObject)x).ContainsKey(key))
                {
                    return true;
                }
            }
            return false;
        }

        [Display(Name = "Load Orders", Description = "Display Open Orders in Charts window")]
        public bool IsOrderAllowed
        {
            get { return currentData.IsOrderAllowed; }
            set
            {
                SetValue(ref currentData.IsOrderAllowed, value);
            }
        }

        [Display(Name = "Load Positions", Description = "Display Positions in Charts window")]
        public bool IsPositionAllowed
        {
            get { return currentData.IsPositionAllowed; }
            set
            {
                SetValue(ref currentData.IsPositionAllowed, value);
            }
        }

        /// <summary>
        /// Each value goes through its setter and is then announced explicitly, so bindings refresh
        /// whatever the setter itself raised.
        /// </summary>
        public void CurrentSettingsDataObject(ChartSettingsData SettingData)
        {
            IsOrderAllowed = SettingData.IsOrderAllowed;
            RaisePropertyChanged("IsOrderAllowed");

            IsPositionAllowed = SettingData.IsPositionAllowed;
            RaisePropertyChanged("IsPositionAllowed");
        }

        public void CurrentSettingsDataProperty(ChartSettingsData SettingData, string PropertyName)
        {
            // Property names other than the two flags are ignored.
            switch (PropertyName)
            {
                case "IsOrderAllowed":
                    IsOrderAllowed = SettingData.IsOrderAllowed;
                    RaisePropertyChanged("IsOrderAllowed");
                    break;
                case "IsPositionAllowed":
                    IsPositionAllowed = SettingData.IsPositionAllowed;
                    RaisePropertyChanged("IsPositionAllowed");
                    break;
            }
        }
    }
}
