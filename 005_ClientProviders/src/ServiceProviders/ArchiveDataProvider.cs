/*
 * Fetches archived orders, executions and audit trails from the archive HTTP service and turns the
 * returned DTO pages into client objects. Initialize must run first. It reads the "ArchiveServer"
 * endpoint and builds the server and token configurations, the request client and the AutoMapper
 * mapper that every query then shares. Each Get...Async method posts a filter string built by the
 * caller to its own ".../Filter" route under the fixed base path. It then maps the Data list and
 * copies TotalCount, using 0 when no result came back. SetHttpClientCredentials puts the user name
 * and booth on that same request client, so it also needs Initialize to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Client.Communication.Interfaces;
using Client.LibBO.Transactional;
using Client.Providers.Interfaces;
using HttpClientWrapper.Configurations;
using AutoMapper;
using System.Threading.Tasks;
using HttpClientWrapper;
using Client.Communication.DTOs;
using System.Data;

namespace Client.Providers.ServiceProviders
{
    /// <summary>
    /// ArchiveDataProvider.
    /// </summary>
    public class ArchiveDataProvider : IArchiveDataProvider
    {
        /// <summary>
        /// Built once in Initialize and holds the four DTO-to-model maps used by every query.
        /// </summary>
        private IMapper _mapper;
        private HttpEndpointConfiguration _serverConfig;
        private HttpEndpointConfiguration _tokenConfig;
        private HttpClientRequestForArchiveApi _httpClientRequest;
        /// <summary>
        /// Relative route prefix that each query extends with its resource; for example
        /// GetOrdersAsync posts to "int/oms/archive/api/v1/Orders/Filter".
        /// </summary>
        private const string _baseUrl = "int/oms/archive/api/v1";

        public string ProviderID => "ArchiveDataProvider";

        /// <summary>
        /// Implements Initialize of IService.
        /// </summary>
        /// <param name="endPointManager"></param>
        /// <returns></returns>
        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            // The as-cast yields null both when no "ArchiveServer" endpoint is registered and when
            // it has another configuration type. In either case Initialize returns false and
            // leaves every field unset.
            var serverConfigDefinition = endPointManager.GetHttpEndPoint("ArchiveServer") as Communication.Configurations.HttpEndpointConfiguration;
            if (serverConfigDefinition == null)
            {
                return false;
            }

            // Copies the endpoint definition into the HttpClientWrapper's own configuration type.
            // Each backup that is a Communication HttpEndpointConfiguration is copied field by
            // field, without its own backups. Any other backup becomes an empty configuration, so
            // the list keeps its count and order.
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
            // The token configuration is a second, separate copy built from the same ArchiveServer
            // definition, so it carries the archive server's addresses and timeout.
            _tokenConfig = new HttpEndpointConfiguration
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

            // The archive server's QueryTimeout is handed to the client as the timeout for every
            // archive call.
            _httpClientRequest = new HttpClientRequestForArchiveApi(_serverConfig, _tokenConfig, _serverConfig.QueryTimeout);

            // Only these four DTO-to-model pairs are registered. Asking _mapper to map any other
            // type fails at run time, so a new archive resource needs its map added here.
            var config = new MapperConfiguration(c =>
            {
                c.CreateMap<OrderDTO, Order>();
                c.CreateMap<AuditTrailDTO, AuditTrail>();
                c.CreateMap<ExecutionDTO, Execution>();
                c.CreateMap<ComplexLegDTO, ComplexLeg>();
            });

            _mapper = new Mapper(config);

            return true;
        }

        /// <summary>
        /// Gets AuditTrail with filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public async Task<ArchiveData<AuditTrail>?> GetAuditTrailsAsync(string filter)
        {
            var auditTrailArchiveResponse =
                await _httpClientRequest.SendAsync<ArchiveData<AuditTrailDTO>>(HttpMethod.Post,
                    $"{_baseUrl}/AuditTrails/Filter", filter);

            // The DTO list is mapped element by element into a new list through the AuditTrailDTO
            // map. Result is read with ?. so a missing result does not throw at this point.
            var list = _mapper.Map<List<AuditTrail>>(auditTrailArchiveResponse.Result?.Data);

            // The returned object is never null despite the nullable return type; when there is no
            // result, TotalCount is 0.
            return new ArchiveData<AuditTrail>
            {
                TotalCount = auditTrailArchiveResponse.Result?.TotalCount ?? 0,
                Data = list
            };
        }

        /// <summary>
        /// Gets Execution with filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public async Task<ArchiveData<Execution>?> GetExecutionsAsync(string filter)
        {
            var executionArchiveResponse =
                await _httpClientRequest.SendAsync<ArchiveData<ExecutionDTO>>(HttpMethod.Post,
                    $"{_baseUrl}/Executions/Filter", filter);

            // Same flow as the audit trails query, but using the ExecutionDTO map and the
            // Executions route.
            var list = _mapper.Map<List<Execution>>(executionArchiveResponse.Result?.Data);
            return new ArchiveData<Execution>
            {
                TotalCount = executionArchiveResponse.Result?.TotalCount ?? 0,
                Data = list
            };
        }

        /// <summary>
        /// Gets Order with filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public async Task<ArchiveData<Order>?> GetOrdersAsync(string filter)
        {
            var orderArchiveResponse =
                await _httpClientRequest.SendAsync<ArchiveData<OrderDTO>>(HttpMethod.Post,
                    $"{_baseUrl}/Orders/Filter", filter);

            // Same flow again with the OrderDTO map; the caller's filter string is sent unchanged
            // as the POST body argument.
            var list = _mapper.Map<List<Order>>(orderArchiveResponse.Result?.Data);
            return new ArchiveData<Order>
            {
                TotalCount = orderArchiveResponse.Result?.TotalCount ?? 0,
                Data = list
            };
        }

        /// <summary>
        /// Stores the user name and booth ID on the shared request client, so they apply to every
        /// later archive request. Calling this before Initialize throws, because the client does
        /// not exist yet.
        /// </summary>
        public void SetHttpClientCredentials(string username, string boothId)
        {
            _httpClientRequest.BoothId = boothId;
            _httpClientRequest.Username = username;
        }
    }
}
