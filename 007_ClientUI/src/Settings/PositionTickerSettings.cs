/*
 * Holds six colour strings for the position ticker, each with a short Display label, and can
 * produce an independent copy of itself through ICloneable.
 */
using DevExpress.Mvvm;
using System;

namespace Client.UI.Settings
{
    public class PositionTickerSettings : BindableBase, ICloneable
    {
        public PositionTickerSettings()
        {
            // The colours are ARGB hex strings in the form #AARRGGBB. The 00 alpha on
            // PrintBackground makes that background fully transparent.
            SymbolForeground = "#FFFF8C00";
            ProfitForeground = "#FF16B901";
            LossForeground = "#FFFF5B4F";
            PrintBackground = "#00FFFFFF";
            LongBackground = "#FF24390F";
            ShortBackground = "#FF481F1C";
        }

        /// <summary>
        /// Each value is kept in the base class under the nameof of its property, so the getter and
        /// setter stay on the same key if the property is renamed.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Display(Name = "Symbol")]
        public String SymbolForeground
        {
            get { return GetValue<String>(nameof(SymbolForeground)); }
            set { SetValue(value, nameof(SymbolForeground)); }
        }
        [System.ComponentModel.DataAnnotations.Display(Name = "Profit")]
        public String ProfitForeground
        {
            get { return GetValue<String>(nameof(ProfitForeground)); }
            set { SetValue(value, nameof(ProfitForeground)); }
        }
        [System.ComponentModel.DataAnnotations.Display(Name = "Loss")]
        public String LossForeground
        {
            get { return GetValue<String>(nameof(LossForeground)); }
            set { SetValue(value, nameof(LossForeground)); }
        }
        [System.ComponentModel.DataAnnotations.Display(Name = "Background")]
        public String PrintBackground
        {
            get { return GetValue<String>(nameof(PrintBackground)); }
            set { SetValue(value, nameof(PrintBackground)); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Bg. Long Pos.")]
        public String LongBackground
        {
            get { return GetValue<String>(nameof(LongBackground)); }
            set { SetValue(value, nameof(LongBackground)); }
        }

        [System.ComponentModel.DataAnnotations.Display(Name = "Bg. Short Pos.")]
        public String ShortBackground
        {
            get { return GetValue<String>(nameof(ShortBackground)); }
            set { SetValue(value, nameof(ShortBackground)); }
        }

        /// <summary>
        /// This is an explicit implementation, so Clone is reachable only through an ICloneable
        /// reference. The constructor sets the defaults first, and the initializer then overwrites
        /// all six with this instance's values. Strings are immutable, so the copy shares nothing
        /// that can change under it.
        /// </summary>
        object ICloneable.Clone() =>
            new PositionTickerSettings
            {
                SymbolForeground = SymbolForeground,
                ProfitForeground = ProfitForeground,
                LossForeground = LossForeground,
                LongBackground = LongBackground,
                ShortBackground = ShortBackground,
                PrintBackground = PrintBackground
            };
    }
}
