/*
 * Window view model with no members of its own; all of its behavior comes from StateAwareViewModel
 * through the parameterless base constructor.
 */
using DevExpress.Mvvm.DataAnnotations;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// Filterd record window vm
    /// </summary>
    [POCOViewModel]
    public class FilteredRecordsWindowViewModel : StateAwareViewModel
    {
        #region Constructor
        public FilteredRecordsWindowViewModel() : base()
        {
            
        }
        #endregion
    }
}
