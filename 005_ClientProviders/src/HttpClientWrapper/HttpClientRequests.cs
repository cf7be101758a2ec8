/*
 * Specializes HttpClientService for single services: each class passes its server, optional token
 * server and timeout straight to the base, then either adds headers to every request or wraps
 * SendAsync with a fixed or caller-built path. Every path is joined onto the base URL of whichever
 * endpoint is being tried.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using HttpClientWrapper.Configurations;

namespace HttpClientWrapper
{
    public class HttpClientRequestForFeeAndCommission(HttpEndpointConfiguration server, HttpEndpointConfiguration tokenServer, TimeSpan timeout)
        : HttpClientService(server, tokenServer, timeout)
    {
    }

    /// <summary>
    /// Every archive request carries the user and booth as the headers "UserName" and "BoothId".
    /// </summary>
    public class HttpClientRequestForArchiveApi(HttpEndpointConfiguration server, HttpEndpointConfiguration tokenServer, TimeSpan timeout)
        : HttpClientService(server, tokenServer, timeout)
    {
        /// <summary>
        /// Read each time a request is built, so a change applies from the next request on,
        /// including requests sent to the token server, since AddHeaders runs for those too.
        /// </summary>
        public string Username { get; set; }
        public string BoothId { get; set; }

        protected override void AddHeaders(HttpRequestHeaders headers)
        {
            headers.TryAddWithoutValidation("UserName", Username);
            headers.TryAddWithoutValidation("BoothId", BoothId);
        }
    }

    /// <summary>
    /// Settings are read from the URL the caller builds and saved to /api/v1/Settings.
    /// </summary>
    public class HttpClientRequestForSetting(HttpEndpointConfiguration server, HttpEndpointConfiguration tokenServer, TimeSpan timeout)
        : HttpClientService(server, tokenServer, timeout)
    {
        /// <summary>
        /// The url is appended to the server's base URL as the path, after any leading slash is
        /// dropped.
        /// </summary>
        public Task<HttpClientResponse<T>> GetSettingAsync<T>(string url) => SendAsync<T>(HttpMethod.Get, url);

        /// <summary>
        /// The json text is sent unchanged as the body, with the method chosen by the caller, for
        /// example POST or PUT.
        /// </summary>
        public Task<HttpClientResponse<object>> SaveSettingAsync(HttpMethod method, string json) => SendAsync<object>(method, "/api/v1/Settings", json);
    }

    public class HttpClientRequestForMarketHolidays(HttpEndpointConfiguration server, HttpEndpointConfiguration tokenServer, TimeSpan timeout)
        : HttpClientService(server, tokenServer, timeout)
    {
        public Task<HttpClientResponse<T>> GetMarketHolidaysAsync<T>() => SendAsync<T>(HttpMethod.Get, "/api/v1/MarketHolidays");
    }

    public class HttpClientRequestForSymbolLookup(HttpEndpointConfiguration server, HttpEndpointConfiguration tokenServer, TimeSpan timeout)
        : HttpClientService(server, tokenServer, timeout)
    {
        /// <summary>
        /// The filter string is used as the whole request path.
        /// </summary>
        public Task<HttpClientResponse<T>> GetMatchedSymbolsAsync<T>(string filter) => SendAsync<T>(HttpMethod.Get, filter);
    }
}
