using System;
using System.Collections.Generic;

namespace HttpClientWrapper.Configurations
{
    /// <summary>
    /// An HTTP server: its base URL, request timeout and the backups tried in precedence order
    /// when it cannot be reached.
    /// </summary>
    public class HttpEndpointConfiguration
    {
        public string Name { get; set; }
        public int precedence { get; set; }
        public string QueryEndPoint { get; set; }
        public TimeSpan QueryTimeout { get; set; }
        public List<HttpEndpointConfiguration> backUpEndpoints { get; set; } = new();
    }
}
