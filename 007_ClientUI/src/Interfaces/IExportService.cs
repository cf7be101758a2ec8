/*
 * Exports content to a named file in a given format, or shows a preview.
 */
using Client.UI.Data;

namespace Client.UI.Interfaces
{    
        public interface IExportService
        {
             void ExportTo(ExportType fileType, string fileName);
             void ShowPreview();
        }
}
