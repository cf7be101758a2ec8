/*
 * A DevExpress KeyToCommand behavior that moves keyboard focus out of a GridControl when its key
 * fires while the TableView's focused cell is in the last visible row and last visible column.
 * IsFocusNext chooses between standard WPF next-element traversal and MoveFocusHelper. For any
 * other cell, or a sender that is not a GridControl with a TableView, the override does nothing.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;


namespace Client.UI.CustomEvents
{
    public class LastRowLastCellTabKeyToCommand : KeyToCommand
    {
        public static readonly DependencyProperty IsFocusNextProperty =
            DependencyProperty.Register(nameof(IsFocusNext), typeof(bool), typeof(LastRowLastCellTabKeyToCommand));

        public bool IsFocusNext
        {
            get => (bool)GetValue(IsFocusNextProperty);
            set
            {
                SetValue(IsFocusNextProperty, value);
                // Bindings and styles write through SetValue and skip this setter, so
                // PropertyChanged fires only on assignments made in code.
                OnPropertyChanged(nameof(IsFocusNext));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        protected override void Invoke(object sender, object eventArgs)
        {
            if (sender != null)
            {
                GridControl gridControl = (sender as GridControl);
                if (gridControl != null)
                {
                    TableView tableView = gridControl.View as TableView;
                    if (tableView != null)
                    {
                        var k = tableView.FocusedRowHandle;
                        var n = tableView.FocusedColumn.VisibleIndex;
                        // Row handles are not display positions, so the handle is mapped to its
                        // visible index first; with 10 visible rows and 4 visible columns this
                        // matches only at row 9, column 3.
                        if (gridControl.GetRowVisibleIndexByHandle(k) == gridControl.VisibleRowCount - 1 && n == tableView.VisibleColumns.Count - 1)
                        {
                            if (IsFocusNext == true)
                            {
                                gridControl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            }
                            else
                            {
                                // Only this branch marks the key event handled, so the grid does
                                // not also process the key.
                                MoveFocusHelper.MoveFocus(gridControl, false);
                                var k1 = eventArgs as KeyEventArgs;
                                if (k1 != null) { k1.Handled = true; }
                            }
                        }
                    }
                }
            }
        }
    }
}
