/*
 * Holds the window title, the order whose complex audit trail the window shows and whether that
 * order is historical; ComplexAuditTrailViewModel reads the last two when this object becomes its
 * parent.
 */
using Client.Providers;
using DevExpress.Mvvm.DataAnnotations;
using Client.UI.Data;
using Client.Global.Extensions;
using Client.LibBO.Transactional;

namespace Client.UI.ViewModels.Complex
{
    [POCOViewModel]
    public class ComplexAuditTrailWindowViewModel : StateAwareViewModel
    {
        public virtual string WindowTitle { get; set; }
        public Order OrderforAuditTrail { get; set; }
        public bool IsHistorialOrder { get; set; }

        public ComplexAuditTrailWindowViewModel()
        {
        }
    }
}
