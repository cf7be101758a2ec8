/*
 * Gives view models control over a DevExpress TableView and its grid through ITableViewService:
 * focusing a row, setting or clearing sorting, filtering and grouping, expanding or collapsing
 * groups, and saving or restoring layout. When the service is attached to a TableView, OnAttached
 * stores it in View; View can also be set directly. Each operation returns without effect when
 * View is null, so calls made before attachment do nothing.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Client.UI.Services
{
    public class TableViewService : ServiceBase, ITableViewService
    {
        #region Dependency Properties
        public static readonly DependencyProperty TableViewProperty =
            DependencyProperty.Register("View", typeof(TableView), typeof(TableViewService), new PropertyMetadata(null));

        public static readonly DependencyProperty GridControlProperty =
            DependencyProperty.Register("GridControl", typeof(GridControl), typeof(TableViewService), new PropertyMetadata(null));
        #endregion

        #region Routed Service Events       
        protected override void OnAttached()
        {
            base.OnAttached();
            // Attaching to any other element leaves View unchanged.
            if (AssociatedObject is TableView)
                View = (TableView)AssociatedObject;
        }
        #endregion

        #region RoutedViewService Implementation
        public TableView View
        {
            get
            {
                return (TableView)GetValue(TableViewProperty);
            }
            set
            {
                SetValue(TableViewProperty, value);
            }
        }

        public GridControl GridControl
        {
            get
            {
                return (GridControl)GetValue(GridControlProperty);
            }
            set
            {
                SetValue(GridControlProperty, value);
            }
        }
        #endregion

        #region ITableViewService Implementation
        void ITableViewService.FocusRow(object value)
        {
            try
            {
                // CurrentItem and SelectedItem both take the value so the focused and selected row
                // agree. Any exception here is caught and dropped, leaving the grid as far as it
                // got.
                if (View != null && View.Grid != null)
                {
                    ((DataControlBase)View.Grid).CurrentItem = value;
                    ((DataControlBase)View.Grid).SelectedItem = value;
                    View.Focus();

                    if (View.Grid != null)
                        View.ScrollIntoView(value);
                }
            }
            catch (Exception)
            { }
        }

        void ITableViewService.GridSorting(GridSortInfo sort)
        {
            if (View == null)
                return;

            // Clearing first means the grid ends up sorted by this one column only.
            View.Grid.SortInfo.ClearSorting();
            View.Grid.SortInfo.Add(sort);
        }

        void ITableViewService.ClearGridSorting()
        {
            if (View == null)
                return;

            View.Grid.SortInfo.ClearSorting();
        }

        void ITableViewService.GridFiltering(DevExpress.Data.Filtering.CriteriaOperator filterCriteria)
        {
            if (View == null)
                return;

            ((DataControlBase)View.Grid).FilterCriteria = filterCriteria;
        }

        void ITableViewService.ClearGridFiltering()
        {
            if (View == null)
                return;

            ((DataControlBase)View.Grid).FilterCriteria = null;
        }

        void ITableViewService.ClearGridGrouping()
        {
            if (View == null)
                return;

            View.Grid.ClearGrouping();
        }

        void ITableViewService.ExpandGroup(Client.UI.Data.ENGridOperations operation, List<int> groupRows)
        {
            if (View == null)
                return;
            
            if (operation == Client.UI.Data.ENGridOperations.ExpandAllGroups)
            {
                View.Grid.ExpandAllGroups();
                return;
            }

            if (operation == Client.UI.Data.ENGridOperations.ExpandFirstGroup)
            {
                View.Grid.CollapseAllGroups();
                // All groups are collapsed, then the group row with handle -1, the first group
                // here, is reopened.
                View.Grid.ExpandGroupRow(-1);
                return;
            }

            // groupRows holds group row handles. A null list, or any operation value not matched
            // above, leaves the groups untouched.
            if (operation == Client.UI.Data.ENGridOperations.ExpandGroups && groupRows != null)
            {
                View.Grid.CollapseAllGroups();
                foreach (int row in groupRows)
                {
                    View.Grid.ExpandGroupRow(row);
                }
                return;
            }
        }

        void ITableViewService.CollapseGroup(Client.UI.Data.ENGridOperations Operation)
        {
            if (View == null)
                return;

            View.Grid.CollapseAllGroups();
            // Collapsing happens for every operation value; only CollapseExceptFirst reopens one
            // group.
            if (Operation == Client.UI.Data.ENGridOperations.CollapseExceptFirst)
                View.Grid.ExpandGroupRow(-1);

        }

        void ITableViewService.SaveLayout(ref MemoryStream ms)
        {
            if (View != null && View.DataControl != null)
            {
                // Clearing these on the live grid before saving keeps them out of the stored
                // layout, and the visible grid loses them too.
                View.Grid.SortInfo.ClearSorting();
                View.Grid.ClearGrouping();
                ((DataControlBase)View.Grid).FilterCriteria = null;

                ms.Seek(0, SeekOrigin.Begin);
                View.DataControl.SaveLayoutToStream(ms);
                // Truncating at the end of the new data drops bytes left from an earlier, longer
                // layout: a 500-byte stream that receives a 300-byte save ends at length 300.
                ms.SetLength(ms.Position);
            }
        }

        void ITableViewService.RestoreLayout(ref MemoryStream ms)
        {
            if (View != null && View.DataControl != null)
            {
                // Rewinding lets a stream whose position is at the end, as after SaveLayout, be
                // read from the start.
                ms.Seek(0, SeekOrigin.Begin);
                View.DataControl.RestoreLayoutFromStream(ms);
            }
        }
        #endregion
    }
}
