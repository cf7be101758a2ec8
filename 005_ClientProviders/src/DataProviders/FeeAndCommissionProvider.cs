/*
 * Fetches fee and commission records for a list of account identifiers from an HTTP service.
 * Initialize must run first: it reads two named endpoints from the endpoint manager, copies them
 * into HttpClientWrapper configurations and builds the request client. Afterwards GetData reads
 * "AccountsList" from the request object and passes it to the async fetch. It returns the
 * resulting task, not the awaited list.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using HttpClientWrapper.Configurations;
using NLog;
using HttpMethod = System.Net.Http.HttpMethod;
using HttpClientWrapper;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;

namespace Client.Providers.DataProviders
{
    public class FeeAndCommissionProvider : IDataProvider, IDataProvider<ExpandoObject>, IProvider
    {
        /// <summary>
        /// Relative route posted to on the fee and commission server.
        /// </summary>
        string basePath = "/api/FeeAndCommission/GetFeeAndCommission";

        public string ProviderID => "FeeAndCommissionService";

        public async Task<List<FeeAndCommissionModel>> GetFeeAndCommissionAgaintsAccountsList<TData>(TData data)
        {
            // The account list is sent as the POST body; if TData is not a List<string>, the cast
            // yields null and null is sent. ConfigureAwait(false) lets the continuation run
            // without the caller's synchronization context.
            var output = await feeAndCommissionEndpoint.SendAsync<List<FeeAndCommissionModel>>(HttpMethod.Post, basePath, data as List<string>).ConfigureAwait(false);

            return output.Result;
        }
        /// <summary>
        /// Built by Initialize and read by the request client; null until Initialize succeeds.
        /// </summary>
        HttpEndpointConfiguration feeAndCommissionServer;
        HttpEndpointConfiguration tokenFeeAndCommissionServer;

        HttpClientRequestForFeeAndCommission feeAndCommissionEndpoint;

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            _logger.Info("FeeAndCommissionProvider :Initialize Initialize Fee And Commission Provider.");
            var feeAndCommissionServerTempEndpoint = endPointManager.GetHttpEndPoint("FeeAndCommissionServer") as Communication.Configurations.HttpEndpointConfiguration;

            var tokenFeeAndCommissionServerTempEndpoint = endPointManager.GetHttpEndPoint("TokenSeverForFeeAndCommission") as Communication.Configurations.HttpEndpointConfiguration;


            // If either endpoint is missing, the method stops here and the request client is never
            // built.
            if (feeAndCommissionServerTempEndpoint == null || tokenFeeAndCommissionServerTempEndpoint == null)
            {
                return false;
            }

            // Backup endpoints are copied with the same four fields only, so their own backup
            // lists are not carried over.
            feeAndCommissionServer = new HttpEndpointConfiguration
            {
                Name = feeAndCommissionServerTempEndpoint.Name,
                precedence = feeAndCommissionServerTempEndpoint.precedence,
                QueryEndPoint = feeAndCommissionServerTempEndpoint.QueryEndPoint,
                QueryTimeout = feeAndCommissionServerTempEndpoint.QueryTimeout,

                backUpEndpoints = feeAndCommissionServerTempEndpoint.backUpEndpoints.Select(x =>
                {
                    Communication.Configurations.HttpEndpointConfiguration endPoint = x as Communication.Configurations.HttpEndpointConfiguration;
                    return new HttpEndpointConfiguration { Name = endPoint.Name, precedence = endPoint.precedence, QueryEndPoint = endPoint.QueryEndPoint, QueryTimeout = endPoint.QueryTimeout };
                }).ToList()
            };

            tokenFeeAndCommissionServer = new HttpEndpointConfiguration
            {
                Name = tokenFeeAndCommissionServerTempEndpoint.Name,
                precedence = tokenFeeAndCommissionServerTempEndpoint.precedence,
                QueryEndPoint = tokenFeeAndCommissionServerTempEndpoint.QueryEndPoint,
                QueryTimeout = tokenFeeAndCommissionServerTempEndpoint.QueryTimeout,

                backUpEndpoints = tokenFeeAndCommissionServerTempEndpoint.backUpEndpoints.Select(x =>
                {
                    Communication.Configurations.HttpEndpointConfiguration endPoint = x as Communication.Configurations.HttpEndpointConfiguration;
                    return new HttpEndpointConfiguration { Name = endPoint.Name, precedence = endPoint.precedence, QueryEndPoint = endPoint.QueryEndPoint, QueryTimeout = endPoint.QueryTimeout };
                }).ToList()
            };

            // The request timeout comes from the main server's settings, not the token server's.
            feeAndCommissionEndpoint = new HttpClientRequestForFeeAndCommission(feeAndCommissionServer, tokenFeeAndCommissionServer, feeAndCommissionServer.QueryTimeout);

            return true;
        }

        /// <summary>
        /// Builds a query string with one Account pair per entry, e.g. ["A1","B2"] gives
        /// "Account=A1&amp;Account=B2" once the trailing '&amp;' is trimmed; an empty list gives an
        /// empty string.
        /// </summary>
        public string AccountNameInString<TData>(TData data)
        {
            string accountName = string.Empty;
            List<string> accountList = data as List<string>;
            if (accountList.Count > 0)
            {
                foreach (var account in accountList)
                {
                    accountName = accountName + "Account=" + account + "&";
                }
            }
            else
            {
                accountName = string.Empty;
            }


            return accountName.TrimEnd('&');
        }

        public object GetData(ExpandoObject requestInfo)
        {
            // If the key is absent, null is passed on as the account list.
            List<string> accountList = requestInfo.GetValueOrDefault<List<string>>("AccountsList", null);

            // Calling this starts the request and hands back the Task without waiting for it.
            return GetFeeAndCommissionAgaintsAccountsList<List<string>>(accountList);

        }
        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // TResult must match the Task type returned above, or the cast throws.
            return (TResult)GetData(requestInfo);
        }

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

    }
}
