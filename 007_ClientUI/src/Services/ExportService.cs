/*
 * Exports the rows of a bound DevExpress TableView to an XLSX, XLS or CSV file, using the grid's
 * own export methods with text export mode.
 */
using System.Windows;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Grid;
using Client.UI.Data;
using Client.UI.Interfaces;

namespace Client.UI.Services;

public class ExportService : ServiceBase, IExportService
{

    public static readonly DependencyProperty ViewProperty =
        DependencyProperty.Register("View", typeof(TableView), typeof(ExportService), new PropertyMetadata(null));
    public TableView View
    {
        get
        {
            return (TableView)GetValue(ViewProperty);
        }
        set
        {
            SetValue(ViewProperty, value);
        }
    }

    public void ExportTo(ExportType fileType, string fileName)
    {
        // With no view bound, the call returns without writing a file.
        if (this.View == null)
            return;
        // Invoke is synchronous on the view's UI thread, so callers on other threads can use this
        // and get control back only after the export finishes.
        View.Dispatcher.Invoke(() =>
        {
            switch (fileType)
            {
                case ExportType.XLSX:
                    // WYSIWYG writes the grid as displayed, and the Text mode writes cell values
                    // as their display text.
                    XlsxExportOptionsEx options = new XlsxExportOptionsEx { ExportType = DevExpress.Export.ExportType.WYSIWYG, TextExportMode = DevExpress.XtraPrinting.TextExportMode.Text };
                    View.ExportToXlsx(fileName, options);
                    break;
                case ExportType.CSV:
                    CsvExportOptionsEx options2 = new CsvExportOptionsEx { TextExportMode = DevExpress.XtraPrinting.TextExportMode.Text };
                    View.ExportToCsv(fileName, options2);
                    break;
                case ExportType.XLS:
                    XlsExportOptionsEx options1 = new XlsExportOptionsEx { ExportType = DevExpress.Export.ExportType.WYSIWYG, TextExportMode = DevExpress.XtraPrinting.TextExportMode.Text };
                    View.ExportToXls(fileName, options1);
                    break;
                // Any other export type does nothing.
                default:
                    break;
            }
        });
    }
    public void ShowPreview()
    {
    }
}
