/*
 * Picks a Style from three bound values: an enable flag, a string key and an option flag.
 * ProvideValue returns the instance itself, so it can be declared inline in XAML as the converter
 * of a MultiBinding. Without Source, the result depends only on the enable flag. With Source, the
 * style is looked up in that dictionary.
 */
using Client.UI.Properties;
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Client.UI.MarkupExtensions
{
    public class StyleSwitcher : MarkupExtension, IMultiValueConverter
    {
        public Style TrueStyle { get; set; }
        public Style FalseStyle { get; set; }
        public IDictionary Source { get; set; }


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any other count, or a value of the wrong type in any slot, yields null.
            if (values.Length == 3)
            {
                string key;
                bool enableItem;
                bool isOption;

                object value = values[0];
                if(value is bool)
                {
                    enableItem = (bool)value;
                    key = values[1] as string;
                    if(key != null)
                    {
                        value = values[2];
                        if (value is bool)
                        {
                            isOption = (bool)value;
                            if (Source == null)
                                return enableItem ? TrueStyle : FalseStyle;
                            // For example, {true, "Abc", false} returns Source["Abc"], {true,
                            // "Abc", true} returns the entry under "5", and any false enable flag
                            // returns the entry under "8".
                            if (enableItem && !isOption)
                                return GetStyle(key);
                             
                            else if (enableItem && isOption)
                                return GetStyle("5");
                            

                            return GetStyle("8");
                        }
                    }
                }
              
                return null;
            }

            return null;
        }

        /// <summary>
        /// One-way only: nothing flows back to the sources.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;

        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Entries must be ObjectDataProviders whose Data is a Style; a missing key or any other
        /// entry type yields null.
        /// </summary>
        private Style GetStyle(object value)
        {
            if (Source != null)
            {
                if(Source.Contains(value))
                {
                    ObjectDataProvider ds = Source[value] as ObjectDataProvider;
                    if(ds != null)
                    {
                        Style style = ds.Data as Style;
                        if(style != null)
                            return style;
                    }
                }

                return null;
            }


            //use normal object....
            if (!(bool)value)
                return FalseStyle;
            else
                return TrueStyle;
        }
    }
}
