/*
 * Forwards config requests to the "Config" communication endpoint and hands back its first reply.
 * Initialize must succeed before SendData is called, because SendData uses the endpoint that
 * Initialize stores.
 */
using System.Reactive.Linq;
using Client.Communication.DTOs;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Providers.Interfaces;
using NLog;
using IServiceProvider = Client.Providers.Interfaces.IServiceProvider;

namespace Client.Providers.ServiceProviders
{
    /// <summary>
    /// Client Config Provider.
    /// </summary>
    public class ConfigServiceProvider : IServiceProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        private ICommunicationEndPoint<LogonRequestDTO, ResponseDTO> endPoint;

        public string ProviderID => "Config";

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            _logger.Info("{Class} : {Method}, Initialize Config Provider.", nameof(ConfigServiceProvider), "Initialize");
            // The pattern match fails both for a missing endpoint and for one with other request
            // or response types. Both cases are logged and return false.
            if (endPointManager.GetEndPoint("Config") is ICommunicationEndPoint<LogonRequestDTO, ResponseDTO> configEndPoint)
            {
                endPoint = configEndPoint;
                return true;
            }

            _logger.Error("{Class} : {Method}, ConfigEndpoint is null.", nameof(ConfigServiceProvider), "Initialize");
            return false;
        }

        public object SendData<TData>(TData data)
        {
            // FirstOrDefault blocks until the reply stream yields its first item or ends. An empty
            // stream gives null, which is reported as the string "Request timeout".
            var value = endPoint.Send(data).FirstOrDefault();
            return value == null ? "Request timeout" : value;
        }
    }
}
