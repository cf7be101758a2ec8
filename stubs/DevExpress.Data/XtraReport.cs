// Stand-in for an unserved library, written from its callers: a report that writes its data source's rows as one table to xlsx, pdf or csv.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using ClosedXML.Excel;
using DevExpress.XtraPrinting;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.XtraPrinting
{
    public class ProgressReflector
    {
        private int _position;

        public event EventHandler PositionChanged;

        /// <summary>
        /// Percent done: 0 when a document is created, 100 when a file has been written.
        /// </summary>
        public int Position
        {
            get => _position;
            internal set
            {
                if (_position == value)
                    return;
                _position = value;
                PositionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class PrintingSystemBase
    {
        public ProgressReflector ProgressReflector { get; } = new ProgressReflector();
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// The document is a table: one column per public property of the items in DataSource (or per
    /// key, for dictionaries such as ExpandoObject), one row per item. With no items, the columns
    /// still come from the item type where the source names one.
    /// </summary>
    public class XtraReport : Component
    {
        private object _dataSource;
        private List<string> _columns;
        private List<IDictionary<string, object>> _rows;

        public object DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                _rows = null;
            }
        }

        public PrintingSystemBase PrintingSystem { get; } = new PrintingSystemBase();

        /// <summary>
        /// DevExpress builds pages from the report's designed bands and controls. This stub ignores
        /// any layout: null items are skipped, and a DataSource that is not enumerable gives a
        /// table with no columns or rows.
        /// </summary>
        public void CreateDocument()
        {
            PrintingSystem.ProgressReflector.Position = 0;
            _columns = new List<string>();
            _rows = new List<IDictionary<string, object>>();
            if (DataSource is not IEnumerable items)
                return;
            var itemType = DataSource.GetType().GetInterfaces().Append(DataSource.GetType())
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
            if (itemType != null && !typeof(IDictionary<string, object>).IsAssignableFrom(itemType))
                _columns.AddRange(Properties(itemType).Select(p => p.Name));
            foreach (var item in items)
            {
                if (item == null)
                    continue;
                var row = item as IDictionary<string, object> ?? Properties(item.GetType()).ToDictionary(p => p.Name, p => p.GetValue(item));
                _columns.AddRange(row.Keys.Where(key => !_columns.Contains(key)));
                _rows.Add(row);
            }
        }

        public void ExportToCsv(string path)
        {
            Export(path, WriteCsv);
        }

        public void ExportToXlsx(string path)
        {
            Export(path, WriteXlsx);
        }

        public void ExportToPdf(string path)
        {
            Export(path, WritePdf);
        }

        private void Export(string path, Action<string> write)
        {
            if (_rows == null)
                CreateDocument();
            write(path);
            PrintingSystem.ProgressReflector.Position = 100;
        }

        private static IEnumerable<PropertyInfo> Properties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetMethod?.IsPublic == true && p.GetIndexParameters().Length == 0);
        }

        private static object Cell(IDictionary<string, object> row, string column)
        {
            return row.TryGetValue(column, out var value) ? value : null;
        }

        private static string Text(object value)
        {
            return value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString() ?? string.Empty;
        }

        private void WriteCsv(string path)
        {
            static string Quote(string text) =>
                text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
            var lines = _rows.Select(row => _columns.Select(column => Text(Cell(row, column))))
                .Prepend(_columns).Select(cells => string.Join(",", cells.Select(Quote)));
            File.WriteAllLines(path, lines, Encoding.UTF8);
        }

        /// <summary>
        /// Unlike DevExpress, which exports the report's layout, this stub writes one sheet named
        /// after the report class, cut to Excel's 31-character limit. Enums go in as text and
        /// numeric types as doubles.
        /// </summary>
        private void WriteXlsx(string path)
        {
            using var workbook = new XLWorkbook();
            var name = GetType().Name;
            var sheet = workbook.Worksheets.Add(name.Length > 31 ? name.Substring(0, 31) : name);
            for (int c = 0; c < _columns.Count; c++)
            {
                sheet.Cell(1, c + 1).Value = _columns[c];
                for (int r = 0; r < _rows.Count; r++)
                {
                    var value = Cell(_rows[r], _columns[c]);
                    sheet.Cell(r + 2, c + 1).Value = value switch
                    {
                        null => Blank.Value,
                        bool b => b,
                        DateTime d => d,
                        TimeSpan t => t,
                        Enum => Text(value),
                        IConvertible number when number.GetTypeCode() is >= TypeCode.SByte and <= TypeCode.Decimal => number.ToDouble(CultureInfo.InvariantCulture),
                        _ => Text(value)
                    };
                }
            }
            workbook.SaveAs(path);
        }

        // Pages are A4 landscape. Columns get at least MinWidth points each; those that do not fit
        // across a page go on the pages that follow, each page repeating its columns' header.
        private void WritePdf(string path)
        {
            // DevExpress follows the report's own page setup, but this stub always draws a 7-point
            // table. The usable width of 842 - 60 = 782 points holds 782 / 70 = 11 columns, so 25
            // columns take three runs of pages with 11, 11 and 3 columns. A table with no columns
            // still gets one page.
            const double PageWidth = 842, PageHeight = 595, Margin = 30, MinWidth = 70, RowHeight = 12;
            TableFontResolver.Register();
            var font = new XFont(TableFontResolver.Family, 7);
            var bold = new XFont(TableFontResolver.Family, 7, XFontStyleEx.Bold);
            using var document = new PdfDocument();
            int perPage = (int)((PageWidth - 2 * Margin) / MinWidth);
            for (int first = 0; first == 0 || first < _columns.Count; first += perPage)
            {
                var columns = _columns.Skip(first).Take(perPage).ToList();
                double cellWidth = (PageWidth - 2 * Margin) / Math.Max(1, columns.Count);
                XGraphics graphics = null;
                double y = PageHeight;
                for (int r = -1; r < _rows.Count; r++)
                {
                    if (y + RowHeight > PageHeight - Margin)
                    {
                        graphics?.Dispose();
                        var page = document.AddPage();
                        page.Width = XUnit.FromPoint(PageWidth);
                        page.Height = XUnit.FromPoint(PageHeight);
                        graphics = XGraphics.FromPdfPage(page);
                        y = Margin;
                        for (int c = 0; c < columns.Count; c++)
                            DrawCell(graphics, columns[c], bold, Margin + c * cellWidth, y, cellWidth);
                        y += RowHeight;
                    }
                    if (r < 0)
                        continue;
                    for (int c = 0; c < columns.Count; c++)
                        DrawCell(graphics, Text(Cell(_rows[r], columns[c])), font, Margin + c * cellWidth, y, cellWidth);
                    y += RowHeight;
                }
                graphics.Dispose();
            }
            document.Save(path);
        }

        // Text wider than the cell is cut short so that it does not run into the next column.
        private static void DrawCell(XGraphics graphics, string text, XFont font, double x, double y, double width)
        {
            while (text.Length > 0 && graphics.MeasureString(text, font).Width > width - 2)
                text = text.Substring(0, text.Length - 1);
            graphics.DrawString(text, font, XBrushes.Black, x, y, XStringFormats.TopLeft);
        }
    }

    /// <summary>
    /// PDF text needs a TrueType font file: the first DejaVuSans or Arial found under the usual
    /// font folders is used (any *.ttf otherwise), for every family asked for.
    /// </summary>
    internal sealed class TableFontResolver : IFontResolver
    {
        internal const string Family = "Table";
        private static readonly object Sync = new object();
        private static byte[] _font;

        internal static void Register()
        {
            lock (Sync)
            {
                if (_font != null)
                    return;
                var folders = new[] { "/usr/share/fonts", "/usr/local/share/fonts", Environment.GetFolderPath(Environment.SpecialFolder.Fonts) }
                    .Where(f => f.Length > 0 && Directory.Exists(f)).ToList();
                var files = folders.SelectMany(f => Directory.EnumerateFiles(f, "*.ttf", SearchOption.AllDirectories)).ToList();
                var file = files.FirstOrDefault(f => Path.GetFileName(f).Equals("DejaVuSans.ttf", StringComparison.OrdinalIgnoreCase)
                        || Path.GetFileName(f).Equals("arial.ttf", StringComparison.OrdinalIgnoreCase))
                    ?? files.FirstOrDefault()
                    ?? throw new InvalidOperationException("No TrueType font (*.ttf) found under /usr/share/fonts, /usr/local/share/fonts or the system font folder; PDF export needs one (e.g. Debian's fonts-dejavu-core).");
                _font = File.ReadAllBytes(file);
                GlobalFontSettings.FontResolver ??= new TableFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new FontResolverInfo(Family, bold, italic);

        public byte[] GetFont(string faceName) => _font;
    }
}
