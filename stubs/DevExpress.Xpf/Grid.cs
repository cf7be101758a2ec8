// Compile-only stand-in for an unserved library (DevExpress WPF), written from its callers: DevExpress.Xpf.Grid.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Grid
{
    public abstract class DataControlBase : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(object), typeof(DataControlBase));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            "SelectedItems", typeof(IList), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object CurrentItem { get; set; }
        public DevExpress.Data.Filtering.CriteriaOperator FilterCriteria { get; set; }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public IList SelectedItems
        {
            get => (IList)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public event SelectedItemChangedEventHandler SelectedItemChanged;
        /// <summary>
        /// This always gives null, unlike DevExpress, which returns the data row for the given row
        /// handle.
        /// </summary>
        public object GetRow(int rowHandle) => null;
        /// <summary>
        /// Both layout methods do nothing: saving writes no bytes to the stream and restoring reads
        /// none, unlike DevExpress, which stores and restores the grid layout.
        /// </summary>
        public void RestoreLayoutFromStream(Stream stream) { }
        public void SaveLayoutToStream(Stream stream) { }
    }

    public class GridControl : DataControlBase
    {
        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public GridColumn CurrentColumn { get; set; }
        public GridSortInfoCollection SortInfo { get; } = new GridSortInfoCollection();
        public DataViewBase View { get; set; }
        public bool ShowLoadingPanel { get; set; }
        public int VisibleRowCount { get; }
        public void ClearGrouping() { }
        public void CollapseAllGroups() { }
        public void ExpandAllGroups() { }
        /// <summary>
        /// Grouping, expanding and collapsing change nothing in this stub, and ExpandGroupRow
        /// always answers false.
        /// </summary>
        public void GroupBy(string fieldName, bool clearOtherGrouping) { }
        public bool ExpandGroupRow(int rowHandle) => false;
        /// <summary>
        /// The handle itself comes back as the visible index, unlike DevExpress, which maps a
        /// handle to its position among visible rows.
        /// </summary>
        public int GetRowVisibleIndexByHandle(int rowHandle) => rowHandle;
        public void RefreshData() { }
    }

    public abstract class DataViewBase : Control
    {
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            "AllowEditing", typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));

        public bool AllowEditing
        {
            get => (bool)GetValue(AllowEditingProperty);
            set => SetValue(AllowEditingProperty, value);
        }

        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register(
            "FocusedRowHandle", typeof(int), typeof(DataViewBase), new FrameworkPropertyMetadata(int.MinValue));

        public int FocusedRowHandle
        {
            get => (int)GetValue(FocusedRowHandleProperty);
            set => SetValue(FocusedRowHandleProperty, value);
        }

        /// <summary>
        /// DataControl is never set and stays null, so GridViewBase.Grid is null as well, unlike
        /// DevExpress, where a view knows its grid.
        /// </summary>
        public DataControlBase DataControl { get; }
        public ColumnBase FocusedColumn { get; set; }
        public object FocusedRow { get; set; }
        public ObservableCollection<object> SelectedRows { get; } = new ObservableCollection<object>();
        public ReadOnlyObservableCollection<GridColumn> VisibleColumns { get; } = new ReadOnlyObservableCollection<GridColumn>(new ObservableCollection<GridColumn>());
        public void CloseEditor() { }
        /// <summary>
        /// CommitEditing answers true without validating or posting anything, and
        /// GetCellElementByRowHandleAndColumn always gives null.
        /// </summary>
        public bool CommitEditing() => true;
        public FrameworkElement GetCellElementByRowHandleAndColumn(int rowHandle, ColumnBase column) => null;
        public void MoveNextRow() { }
        public void ScrollIntoView(object row) { }
        public void ShowEditor() { }
    }

    public abstract class GridViewBase : DataViewBase
    {
        public GridControl Grid => DataControl as GridControl;
    }

    public class TableView : GridViewBase
    {
        public static readonly DependencyProperty ShowSearchPanelModeProperty = DependencyProperty.Register(
            "ShowSearchPanelMode", typeof(ShowSearchPanelMode), typeof(TableView));

        public ShowSearchPanelMode ShowSearchPanelMode
        {
            get => (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty);
            set => SetValue(ShowSearchPanelModeProperty, value);
        }

        public bool AllowColumnMoving { get; set; }
        public NewItemRowPosition NewItemRowPosition { get; set; }
        public event CellValueChangedEventHandler CellValueChanged;
        public event CompleteRecordDragDropEventHandler CompleteRecordDragDrop;
        public event GridMenuEventHandler ShowGridMenu;
        public event StartRecordDragEventHandler StartRecordDrag;
        public event GridCellValidationEventHandler ValidateCell;
        /// <summary>
        /// Each call gives a new empty list, whatever is selected, and the export methods below
        /// write no file.
        /// </summary>
        public IList<GridCell> GetSelectedCells() => new List<GridCell>();
        public void ExportToCsv(string filePath, DevExpress.XtraPrinting.CsvExportOptionsEx options) { }
        public void ExportToXls(string filePath, DevExpress.XtraPrinting.XlsExportOptionsEx options) { }
        public void ExportToXlsx(string filePath, DevExpress.XtraPrinting.XlsxExportOptionsEx options) { }
    }

    public class TreeListView : DataViewBase
    {
        public IChildNodesSelector ChildNodesSelector { get; set; }
        public TreeDerivationMode TreeDerivationMode { get; set; }
    }

    public enum TreeDerivationMode { Selfreference, HierarchicalDataTemplate, ChildNodesSelector }

    public abstract class ColumnBase : FrameworkContentElement
    {
        public static readonly DependencyProperty UnboundExpressionProperty = DependencyProperty.Register(
            "UnboundExpression", typeof(string), typeof(ColumnBase));

        public string UnboundExpression
        {
            get => (string)GetValue(UnboundExpressionProperty);
            set => SetValue(UnboundExpressionProperty, value);
        }

        public Type UnboundDataType { get; set; }
        public string FieldName { get; set; }
        public object Header { get; set; }
        public bool Visible { get; set; } = true;
        public double Width { get; set; }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; }
        public double ActualWidth { get; }
        public int VisibleIndex { get; set; }
        public bool ShowInColumnChooser { get; set; }
        public DevExpress.Utils.DefaultBoolean AllowEditing { get; set; }
        public DataTemplate CellTemplate { get; set; }
    }

    public class GridColumn : ColumnBase { }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        public GridColumn this[string fieldName] => this.FirstOrDefault(column => column.FieldName == fieldName);

        public void ForEach(Action<GridColumn> action)
        {
            foreach (var column in this.ToList())
                action(column);
        }
    }

    public class GridSortInfo
    {
        /// <summary>
        /// Both arguments are dropped, unlike DevExpress, whose GridSortInfo keeps the field name
        /// and sort order.
        /// </summary>
        public GridSortInfo(string fieldName, ListSortDirection sortOrder) { }
    }

    public class GridSortInfoCollection : ObservableCollection<GridSortInfo>
    {
        public void ClearSorting() => Clear();
    }

    public class GridCell { }

    public class RowData
    {
        public RowHandle RowHandle { get; }
    }

    public class RowHandle
    {
        public int Value { get; }
    }

    public class CellEditorBase : Control
    {
        public ColumnBase Column { get; }
    }

    public class CellValue
    {
        public string Property { get; }
    }

    public interface IDataViewHitInfo
    {
        ColumnBase Column { get; }
        int RowHandle { get; }
    }

    public class TreeListViewHitInfo : IDataViewHitInfo
    {
        public ColumnBase Column { get; }
        public int RowHandle { get; }
    }

    public interface IChildNodesSelector
    {
        IEnumerable SelectChildren(object item);
    }

    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);
    public delegate void GridCellValidationEventHandler(object sender, GridCellValidationEventArgs e);
    public delegate void StartRecordDragEventHandler(object sender, StartRecordDragEventArgs e);
    public delegate void CompleteRecordDragDropEventHandler(object sender, CompleteRecordDragDropEventArgs e);

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public MouseButton ChangedButton { get; }
        public IDataViewHitInfo HitInfo { get; }
        public new DataViewBase Source { get; }
    }

    public class RowEventArgs : RoutedEventArgs
    {
        public object Row { get; }
        public int RowHandle { get; }
    }

    public class CellValueEventArgs : RowEventArgs
    {
        public ColumnBase Column { get; }
        public object Value { get; }
    }

    public class CellValueChangedEventArgs : CellValueEventArgs
    {
        public object OldValue { get; }
        public new DataViewBase Source { get; }
    }

    public class CustomGroupDisplayTextEventArgs : CellValueEventArgs
    {
        public string DisplayText { get; set; }
    }

    public class FocusedRowChangedEventArgs : RoutedEventArgs
    {
        public object NewRow { get; }
    }

    public class GridCellValidationEventArgs : CellValueEventArgs
    {
        public CellValue Cell { get; }
        public object CellValue { get; }
        public void SetError(object errorContent, DevExpress.XtraEditors.DXErrorProvider.ErrorType errorType) { }
    }

    public class GridRowValidationEventArgs : RowEventArgs
    {
        public bool IsValid { get; set; } = true;
    }

    public class InvalidRowExceptionEventArgs : RowEventArgs
    {
        public ExceptionMode ExceptionMode { get; set; }
    }

    public class SelectedItemChangedEventArgs : RoutedEventArgs { }

    public class GridMenuInfo
    {
        public GridColumn Column { get; }
    }

    public class GridMenuEventArgs : RoutedEventArgs
    {
        public IList<DependencyObject> Customizations { get; } = new List<DependencyObject>();
        public GridMenuInfo MenuInfo { get; }
        public GridMenuType MenuType { get; }
    }

    public class CanSelectCellEventArgs : EventArgs
    {
        public bool CanSelectCell { get; set; }
        public ColumnBase Column { get; }
        public DataViewBase View { get; }
    }

    public enum ShowSearchPanelMode { Default, Always, Never, SearchBox }
    public enum NewItemRowPosition { None, Top, Bottom }
    public enum GridMenuType { Column }
    public enum ExceptionMode { Ignore }
    public enum GridControlStringId { GridRecordWithoutCaptionMessage }

    public class GridControlLocalizer : DevExpress.Utils.Localization.XtraLocalizer<GridControlStringId> { }

    public class TableViewCommands
    {
        public ICommand EndEditFocusedRow { get; }
        public ICommand MovePrevCell { get; }
    }

    public static class MoveFocusHelper
    {
        public static void MoveFocus(FrameworkElement element, bool isReverse) { }
    }
}
