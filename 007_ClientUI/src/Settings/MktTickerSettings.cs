/*
 * Holds one market ticker's display configuration as DevExpress BindableBase properties. Each
 * property is stored through GetValue/SetValue, keyed by the calling property's name, so a changed
 * value raises PropertyChanged. The constructor sets a default for every property, and Clone
 * copies each one into a new instance.
 */
using DevExpress.Mvvm;
using System;
using System.ComponentModel.DataAnnotations;
using Entity.Attributes;
using System.Collections.Generic;
using Client.UI.Data;

namespace Client.UI.Settings
{
    public class MktTickerSettings : BindableBase, ICloneable
    {
        public MktTickerSettings()
        {
            // The colour defaults are hex strings in #AARRGGBB form with an alpha of FF.
            // SymbolList starts as an empty list rather than null, so code that reads it can
            // enumerate it directly.
            TickerName = "";
            SymbolForeground = "#FFFF8C00";
            UpForeground = "#FF16B901";
            DownForeground = "#FFFF5B4F";
            TickerType = "None";
            SymbolList = new List<SymbolData>();
            FontFamily = "Default";
            FontSize = 0;
            CalculationType = "Previous Day";
        }

        [Display(Name = "Calculation Type")]
        public string CalculationType
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        [Display(Name = "Name")]
        public string TickerName
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        [Display(Name = "Ticker Type")]
        public string TickerType
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        [Display(Name = "Symb. Data")]
        public List<SymbolData> SymbolList
        {
            get { return GetValue<List<SymbolData>>(); }
            set { SetValue<List<SymbolData>>(value); }
        }

        [Display(Name = "Symbol")]
        public string SymbolForeground
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        [Display(Name = "Up Tick")]
        public string UpForeground
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        [Display(Name = "Down Tick")]
        public string DownForeground
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        [Display(Name = "Font Family")]
        public string FontFamily
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        [Display(Name = "Font Size")]
        public int FontSize
        {
            get { return GetValue<int>(); }
            set { SetValue<int>(value); }
        }

        /// <summary>
        /// Builds a new instance; its constructor defaults are then overwritten by the initializer.
        /// Strings and ints are copied by value, but SymbolList is assigned by reference. The clone
        /// and the original therefore share one list, and adding a SymbolData through either one
        /// shows in both.
        /// </summary>
        public object Clone() => new MktTickerSettings()
        {
            SymbolForeground = SymbolForeground,
            TickerType = TickerType,
            SymbolList = SymbolList,
            UpForeground = UpForeground,
            DownForeground = DownForeground,
            TickerName = TickerName,
            FontFamily = FontFamily,
            FontSize = FontSize,
            CalculationType = CalculationType
        };
    }
}
