/*
 * Loads the market holiday list from the "MarketHolidaysServer" HTTP endpoint and caches it in a
 * static list that every instance shares. Initialize builds the server configuration and the
 * request client. GetMarketHolidaysAsync then serves the cached list when it has entries and calls
 * the server otherwise.
 */
using Client.Communication.Interfaces;
using Client.LibBO.DTOs;
using Client.Providers.Interfaces;
using HttpClientWrapper;
using HttpClientWrapper.Configurations;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Client.Providers.ServiceProviders
{
    /// <summary>
    /// MarketHolidaysProvider.
    /// </summary>
    public class MarketHolidaysProvider : IMarketHolidaysProvider
    {
        private HttpEndpointConfiguration _serverConfig;
        private HttpEndpointConfiguration _tokenConfig;
        private HttpClientRequestForMarketHolidays _httpClientRequest;

        public string ProviderID => "MarketHolidaysProvider";

        /// <summary>
        /// Static, so one successful load serves every provider instance for the life of the
        /// process. The list handed out is the cache itself, so a caller that modifies it changes
        /// what later callers get.
        /// </summary>
        private static List<MarketHoliday> _marketHolidaysList = new List<MarketHoliday>();

        /// <summary>
        /// Implements Initialize of IService.
        /// </summary>
        /// <param name="endPointManager"></param>
        /// <returns></returns>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // A missing or differently typed "MarketHolidaysServer" definition makes Initialize
            // return false and leaves the request client unset.
            var serverConfigDefinition = endPointManager.GetHttpEndPoint("MarketHolidaysServer") as Communication.Configurations.HttpEndpointConfiguration;
            if (serverConfigDefinition == null)
            {
                return false;
            }

            // Backups that are not a Communication HttpEndpointConfiguration become empty
            // configurations, so the list keeps its count and order.
            _serverConfig = new HttpEndpointConfiguration
            {
                Name = serverConfigDefinition.Name,
                precedence = serverConfigDefinition.precedence,
                QueryEndPoint = serverConfigDefinition.QueryEndPoint,
                QueryTimeout = serverConfigDefinition.QueryTimeout,
                backUpEndpoints = serverConfigDefinition.backUpEndpoints.Select(x => x as Communication.Configurations.HttpEndpointConfiguration is Communication.Configurations.HttpEndpointConfiguration val ?
                                                                         new HttpEndpointConfiguration
                                                                         {
                                                                             Name = val.Name,
                                                                             precedence = val.precedence,
                                                                             QueryEndPoint = val.QueryEndPoint,
                                                                             QueryTimeout = val.QueryTimeout
                                                                         } : new HttpEndpointConfiguration()).ToList()
            };

            _httpClientRequest = new HttpClientRequestForMarketHolidays(_serverConfig, _tokenConfig, _serverConfig.QueryTimeout);

            return true;
        }

        public async Task<List<MarketHoliday>> GetMarketHolidaysAsync()
        {
            // An empty cache counts as not loaded, whether or not it was filled before. If the
            // server once returned an empty list, Any stays false and every call goes back to the
            // server.
            if (_marketHolidaysList.Any())
            {
                return _marketHolidaysList;
            }
            var response = await _httpClientRequest.GetMarketHolidaysAsync<List<MarketHoliday>>().ConfigureAwait(false);

            // Only a successful, non-null result replaces the cache. On failure a fresh empty list
            // is returned and the cache stays as it was, so the next call tries the server again.
            if (response.IsSuccess && response.Result != null)
            {
                _marketHolidaysList = response.Result;
                return _marketHolidaysList;
            }

            return new List<MarketHoliday>();
        }
    }
}
