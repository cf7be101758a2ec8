using System;
using System.Threading.Tasks;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.Services.Helpers;
using Client.Services.Interfaces;

namespace Client.Services.Services
{
    /// <summary>
    /// Thin wrapper that passes paging and sort filters to the archive provider; each call returns
    /// one page, not the whole archive.
    /// </summary>
    public class ArchiveDataService : IArchiveDataService
    {
        /// <summary>
        /// The provider is fetched once per instance when it is constructed, so the credentials set
        /// below stay with this instance's provider.
        /// </summary>
        private readonly IArchiveDataProvider _provider = GlobalProvider.Instance.GetProvider<IArchiveDataProvider>("ArchiveDataProvider");

        /// <summary>
        /// Both values are required; null, empty or whitespace-only input throws before any
        /// credentials reach the provider.
        /// </summary>
        public ArchiveDataService(string username, string boothId)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            if (string.IsNullOrWhiteSpace(boothId))
            {
                throw new ArgumentNullException(nameof(boothId));
            }

            // This runs after the field initializer, so the provider already exists here; later
            // requests use these credentials.
            _provider.SetHttpClientCredentials(username, boothId);
        }

        /// <summary>
        /// Get a page of Audit Trails from the archives.
        /// </summary>
        /// <param name="take">How many records to request per page</param>
        public Task<ArchiveData<AuditTrail>> GetAuditTrailsAsync(int take, int pageNumber, ArchiveFilterSet filters)
        {
            // pageNumber is 1-based: take 50 with page 3 skips 100 records. A take below 1 sends
            // skip -1.
            var filterString = ArchiveApiFilterHelper.CreateJsonFilter(take, pageNumber, filters);
            return _provider.GetAuditTrailsAsync(filterString);
        }

        /// <summary>
        /// Get a page of Executions from the archives.
        /// </summary>
        /// <param name="take">How many records to request per page</param>
        public Task<ArchiveData<Execution>> GetExecutionsAsync(int take, int pageNumber, ArchiveFilterSet filters)
        {
            var filterString = ArchiveApiFilterHelper.CreateJsonFilter(take, pageNumber, filters);
            return _provider.GetExecutionsAsync(filterString);
        }

        /// <summary>
        /// Get a page of Orders from the archives.
        /// </summary>
        /// <param name="take">How many records to request per page</param>
        public Task<ArchiveData<Order>> GetOrdersAsync(int take, int pageNumber, ArchiveFilterSet filters)
        {
            var filterString = ArchiveApiFilterHelper.CreateJsonFilter(take, pageNumber, filters);
            return _provider.GetOrdersAsync(filterString);
        }
    }
}
