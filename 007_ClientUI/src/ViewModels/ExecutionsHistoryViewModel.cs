/*
 * Supplies the execution-specific parts of the shared history view model: its display name and a
 * page fetcher that passes take, page number and filters to the archive service's executions
 * query.
 */
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using System.Threading.Tasks;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// The ExecutionsHistoryViewModel class.
    /// </summary>
    [GenerateViewModel]
    public class ExecutionsHistoryViewModel : BlotterHistoryViewModel<Execution>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExecutionsHistoryViewModel"/> class.
        /// </summary>
        public ExecutionsHistoryViewModel()
        {
            Name = $"{nameof(ExecutionsHistoryViewModel)}";
        }

        /// <summary>
        /// Returns the service task without awaiting it, so any failure surfaces to whoever awaits
        /// the result.
        /// </summary>
        protected override Task<ArchiveData<Execution>> GetData(int take, int pageNumber, ArchiveFilterSet filters)
        {
            return ArchiveDataService.GetExecutionsAsync(take, pageNumber, filters);
        }



        #endregion
    }

}
