/*
 * Carries the window title, the order and the historical and option flags that
 * OrderAuditTrailViewModel copies when it receives this object as its parent view model.
 */
#region Using Directives

using Client.LibBO.Transactional;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

#endregion

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class OrderAuditTrailWindowViewModel
    {
        #region Constructor & destructor
        public OrderAuditTrailWindowViewModel()
        {

        }
        #endregion
        #region Properties
        public virtual string WindowTitle { get; set; }
        public Order OrderforAuditTrail { get; set; } = null!;
        public bool IsHistoricalOrder { get; set; }
        public bool IsOptionTrade { get; set; }


        #endregion
    }
}
