/*
 * A DevExpress grid TableView that lets handlers veto a change of focused row. The static
 * constructor hooks a coerce callback onto FocusedRowHandleProperty. The callback raises
 * FocusedRowChanging with the old and new handles and keeps the old handle when a handler sets
 * Cancel.
 */
using DevExpress.Xpf.Grid;
using System.Windows;

namespace Shared.WPF.Controls
{
    public class TableViewWithPreventSelectionChange : TableView
    {
        static TableViewWithPreventSelectionChange()
        {
            DataViewBase.FocusedRowHandleProperty.OverrideMetadata(typeof(TableViewWithPreventSelectionChange), new FrameworkPropertyMetadata(int.MinValue, null, (d, e) => ((TableViewWithPreventSelectionChange)d).CoerceFocusedRowHandle((int)e)));
        }
        public event CanceledEventHandler FocusedRowChanging;
        object CoerceFocusedRowHandle(int value)
        {
            // Coercing to the same row raises no event.
            if (FocusedRowHandle == value) return value;
            if (FocusedRowChanging != null)
            {
                CancelledEventArgs e = new CancelledEventArgs(FocusedRowHandle, value);
                FocusedRowChanging?.Invoke(this, e);
                if (e.Cancel) return FocusedRowHandle;
            }
            return value;
        }
    }
}
