/*
 * Turns an ExpandoObject account row into a list of SELVATRO choices for binding. The list is
 * filtered from StaticData.Instance.CmbSelvatroAccountRelationWith by the row's ID and then
 * extended with one built entry.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Client.Global.Extensions;

namespace Client.UI.Data
{
    /// <summary>
    /// Builds the account's SELVATRO choices from its relations plus a fixed "0249" entry.
    /// </summary>
    public class AcountBasedSELVATROConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ExpandoObject expando)
            {
                var acctId = expando.GetValue<string>("ID");
                if (acctId != null)
                {
                    // ToList makes a new list, so adding the built entry below leaves the shared
                    // collection unchanged.
                    var items = StaticData.Instance.CmbSelvatroAccountRelationWith.Where(x => x.GetValue<string>("Account") == acctId).ToList();
                    dynamic defaultItem = new ExpandoObject();
                    defaultItem.Account = acctId;
                    // The built entry is appended last, and its ID joins the account ID with a
                    // suffix, e.g. account A1 gives A1_0249.
                    defaultItem.ID = acctId + "_0249";
                    // The chained assignment gives Name, RecordID and Value the same string.
                    defaultItem.Name = defaultItem.RecordID = defaultItem.Value = "0249";
                    
                    items.Add(defaultItem);
                    return items;
                }
            }
            // Input that is not an ExpandoObject, or a row with a null ID, gives an empty list.
            return new List<ExpandoObject>();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
