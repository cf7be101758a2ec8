/*
 * Queries the document server over HTTP for the document types a user has accepted. Initialize
 * needs both the "DocumentServer" and "TokenServer" HTTP endpoints. It copies them into wrapper
 * configurations and builds one HttpClientService that every later request uses. SendData is the
 * generic entry point: it only starts GetUserAcceptedDocumentsAsync and returns the task rather
 * than a finished result.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Client.Communication.Interfaces;
using Client.Providers.Interfaces;
using HttpClientWrapper;
using HttpClientWrapper.Configurations;
using NLog;
using IServiceProvider = Client.Providers.Interfaces.IServiceProvider;

namespace Client.Providers.ServiceProviders
{
    /// <summary>
    /// This service provider will fire request to Document server.
    /// </summary>
    public class DocumentServiceProvider : IServiceProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        /// <summary>
        /// Created in Initialize and null until then, so a request before a successful Initialize
        /// throws.
        /// </summary>
        private HttpClientService documentServiceEndpoint;

        private HttpEndpointConfiguration documentServerConfig;
        private HttpEndpointConfiguration tokenServerConfig;

        public string ProviderID => "DocumentService";

        public async Task<ExpandoObject> GetUserAcceptedDocumentsAsync<TData>(TData data)
        {
            // The data argument becomes the last path segment through string interpolation; for
            // example, data 42 requests "/api/v1/UserAcceptedDocuments/acceptedDocumentTypes/42".
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's context.
            var response = await documentServiceEndpoint.SendAsync<ExpandoObject>(HttpMethod.Get, $"/api/v1/UserAcceptedDocuments/acceptedDocumentTypes/{data}", null).ConfigureAwait(false);
            // Only the response's Result, the body as an ExpandoObject, is passed on; no other
            // part of the response reaches the caller.
            return response.Result;
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            _logger.Info("Initialize Document Service Provider.");
            var documentServerConfigDefinition = endPointManager.GetHttpEndPoint("DocumentServer") as Communication.Configurations.HttpEndpointConfiguration;
            var tokenServerConfigDefinition = endPointManager.GetHttpEndPoint("TokenServer") as Communication.Configurations.HttpEndpointConfiguration;

            // Both definitions are required, because the client is built from a document server
            // configuration and a token server configuration together. If either is absent or of
            // another type, nothing is set up and false is returned.
            if (documentServerConfigDefinition == null || tokenServerConfigDefinition == null)
            {
                return false;
            }

            documentServerConfig = new HttpEndpointConfiguration
            {
                Name = documentServerConfigDefinition.Name,
                precedence = documentServerConfigDefinition.precedence,
                QueryEndPoint = documentServerConfigDefinition.QueryEndPoint,
                QueryTimeout = documentServerConfigDefinition.QueryTimeout,
                backUpEndpoints = documentServerConfigDefinition.backUpEndpoints.Select(x =>
                {
                    var val = x as Communication.Configurations.HttpEndpointConfiguration;
                    return new HttpEndpointConfiguration
                    {
                        Name = val.Name,
                        precedence = val.precedence,
                        QueryEndPoint = val.QueryEndPoint,
                        QueryTimeout = val.QueryTimeout
                    };
                }).ToList()
            };

            tokenServerConfig = new HttpEndpointConfiguration
            {
                Name = tokenServerConfigDefinition.Name,
                precedence = tokenServerConfigDefinition.precedence,
                QueryEndPoint = tokenServerConfigDefinition.QueryEndPoint,
                QueryTimeout = tokenServerConfigDefinition.QueryTimeout,
                backUpEndpoints = tokenServerConfigDefinition.backUpEndpoints.Select(x =>
                {
                    var val = x as Communication.Configurations.HttpEndpointConfiguration;
                    return new HttpEndpointConfiguration
                    {
                        Name = val.Name,
                        precedence = val.precedence,
                        QueryEndPoint = val.QueryEndPoint,
                        QueryTimeout = val.QueryTimeout
                    };
                }).ToList()
            };

            // The document server's QueryTimeout is the timeout handed to the client.
            documentServiceEndpoint = new HttpClientService(documentServerConfig, tokenServerConfig, documentServerConfig.QueryTimeout);
            return true;
        }

        public object SendData<TData>(TData data)
        {
            // Returns the Task<ExpandoObject> boxed as object without awaiting it, so callers must
            // cast it and await it to get the documents.
            return GetUserAcceptedDocumentsAsync(data);
        }
    }
}
