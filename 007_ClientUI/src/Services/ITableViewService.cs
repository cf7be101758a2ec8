/*
 * Declares operations on a DevExpress grid table view: focusing a row, applying and clearing
 * sorting, filtering and grouping, expanding or collapsing groups, and saving or restoring layout.
 */
using System.Collections.Generic;
using System.IO;
using Client.UI.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;

namespace Client.UI.Services
{
    public interface ITableViewService
    {
        TableView View { get; }

        /// <summary>
        /// GridControl
        /// </summary>
        GridControl GridControl { get; }

        void FocusRow(object value);

        void GridSorting(GridSortInfo sort);

        void GridFiltering(CriteriaOperator filterCriteria);

        void ExpandGroup(ENGridOperations Operation, List<int> GroupRows = null);

        void CollapseGroup(ENGridOperations Operation);

        void ClearGridSorting();

        void ClearGridFiltering();

        void ClearGridGrouping();

        /// <summary>
        /// The stream is passed by ref, so an implementation may replace the caller's MemoryStream
        /// instance.
        /// </summary>
        void SaveLayout(ref MemoryStream ms);

        void RestoreLayout(ref MemoryStream ms);
    }
}
