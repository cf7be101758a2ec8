/*
 * Supplies tree-grid child rows: a FilteredRecords node expands to its Accounts, while an Account
 * or any other item returns null and so has no children.
 */
using Client.UI.ViewModels;
using DevExpress.Xpf.Grid;
using System.Collections;
using System.Collections.Generic;

namespace Client.UI.Data
{
    public class CustomChildrenSelector : IChildNodesSelector
    {
        IEnumerable IChildNodesSelector.SelectChildren(object item)
        {
            if (item is Account account)
                return null;
            
            if (item is FilteredRecords records)
                return records.Accounts;

            return null;
        }
    }
}
