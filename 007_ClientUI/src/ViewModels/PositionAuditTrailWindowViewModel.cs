/*
 * Empty POCO view model for the audit trail window; all behavior comes from StateAwareViewModel.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class PositionAuditTrailWindowViewModel : StateAwareViewModel
    {
        public PositionAuditTrailWindowViewModel()
        {
        }
    }
}
