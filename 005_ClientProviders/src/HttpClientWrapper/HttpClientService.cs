/*
 * Sends JSON requests to a server and its backups through one HttpClient per object, and keeps a
 * bearer token between calls. SendAsync gets the token first when a token server is set and none
 * is held, then calls SendToAsync, which builds the URL, body and headers for each endpoint in
 * turn and turns the first reply into an HttpClientResponse. The token field is the only state
 * that carries from one call to the next.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using HttpClientWrapper.Configurations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using NLog;

namespace HttpClientWrapper
{
    /// <summary>
    /// Sends JSON requests to a server. When a token server is given, a bearer token is fetched
    /// from it (POST {token server}/api/v1/Token, reply {"access_token": ...}) before the first
    /// request and again after a 401. A call never throws: a server that cannot be reached, or
    /// its backups, gives a failed response.
    /// </summary>
    public class HttpClientService
    {
        private static readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        private static readonly JsonSerializerSettings jsonSettings = new() { Converters = { new ExpandoObjectConverter() } };
        private readonly HttpEndpointConfiguration server;
        private readonly HttpEndpointConfiguration tokenServer;
        private readonly HttpClient httpClient;
        private string token;

        public HttpClientService(HttpEndpointConfiguration server, HttpEndpointConfiguration tokenServer, TimeSpan timeout)
        {
            this.server = server;
            this.tokenServer = tokenServer;
            // Each attempt gets the full timeout, so a server with two backups can take three
            // times it before the call fails.
            httpClient = new HttpClient { Timeout = timeout };
        }

        /// <summary>
        /// A string body is sent as it is (it is already JSON); any other body is serialized.
        /// </summary>
        public async Task<HttpClientResponse<T>> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            if (tokenServer != null && token == null)
            {
                // A POST with no body and, as token is still null, no Authorization header;
                // AddHeaders still runs for it.
                var tokenResponse = await SendToAsync<JObject>(tokenServer, HttpMethod.Post, "/api/v1/Token", null).ConfigureAwait(false);
                if (!tokenResponse.IsSuccess)
                {
                    // Only the status goes back; it is 0 when neither the token server nor any of
                    // its backups answered.
                    return new HttpClientResponse<T> { StatusCode = tokenResponse.StatusCode };
                }
                token = (string)tokenResponse.Result?["access_token"];
            }

            var response = await SendToAsync<T>(server, method, path, body).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // This call still returns the 401; only the next one fetches a new token.
                token = null;
            }
            return response;
        }

        protected virtual void AddHeaders(HttpRequestHeaders headers)
        {
        }

        private async Task<HttpClientResponse<T>> SendToAsync<T>(HttpEndpointConfiguration endpoint, HttpMethod method, string path, object body)
        {
            // The endpoint itself is tried first, then its backups by ascending precedence. Only
            // an exception moves on to the next one: any HTTP reply, even a 500, ends the loop.
            foreach (var target in endpoint.backUpEndpoints.OrderBy(x => x.precedence).Prepend(endpoint))
            {
                // One slash joins the parts: base 'srv/' with path '/api/v1/Token' gives
                // 'srv/api/v1/Token'.
                using var request = new HttpRequestMessage(method, target.QueryEndPoint?.TrimEnd('/') + "/" + path.TrimStart('/'));
                if (body != null)
                {
                    request.Content = new StringContent(body as string ?? JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }
                // A reference comparison: the token goes to the main server and its backups, never
                // to the token server.
                if (endpoint != tokenServer && token != null)
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }
                AddHeaders(request.Headers);

                HttpResponseMessage reply;
                try
                {
                    reply = await httpClient.SendAsync(request).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    _logger.Error("{Class} : {Method}, {Url} : {Message}", nameof(HttpClientService), nameof(SendAsync), request.RequestUri, exception.Message);
                    continue;
                }

                using (reply)
                {
                    var response = new HttpClientResponse<T> { StatusCode = reply.StatusCode, IsSuccess = reply.IsSuccessStatusCode };
                    try
                    {
                        if (response.IsSuccess)
                        {
                            response.Result = JsonConvert.DeserializeObject<T>(await reply.Content.ReadAsStringAsync().ConfigureAwait(false), jsonSettings);
                        }
                    }
                    catch (JsonException exception)
                    {
                        _logger.Error("{Class} : {Method}, {Url} : {Message}", nameof(HttpClientService), nameof(SendAsync), request.RequestUri, exception.Message);
                        // StatusCode keeps the success code, so a body that is not valid JSON can
                        // be told apart from an error status.
                        response.IsSuccess = false;
                    }
                    return response;
                }
            }
            return new HttpClientResponse<T>();
        }
    }
}
