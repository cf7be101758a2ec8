/*
 * Sends position queries over the "QueryEndPointDTO" communication endpoint and turns the reply
 * into a status or result for the caller. Initialize stores the endpoint that SendData needs.
 * SendData then blocks until the reply stream completes.
 */
using System;
using System.Reactive.Linq;
using Client.Communication.DTOs;
using Client.Communication.Interfaces;
using Client.Providers.Interfaces;
using NLog;
using IServiceProvider = Client.Providers.Interfaces.IServiceProvider;

namespace Client.Providers.ServiceProviders
{
    /// <summary>
    /// Position service Provider.
    /// </summary>
    internal class PositionServiceProvider : IServiceProvider
    {
        private ICommunicationEndPoint<QueryRequestDTO, Data> endPoint;

        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        public string ProviderID => "PositionService";

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            _logger.Info("{Class} : {Method}, Initialize OrderExec Provider.", nameof(PositionServiceProvider), "Initialize");
            // The as-cast gives null when the endpoint is missing or has other request or response
            // types, so both cases fail Initialize.
            endPoint = endPointManager.GetEndPoint("QueryEndPointDTO") as ICommunicationEndPoint<QueryRequestDTO, Data>;
            if (endPoint == null)
            {
                _logger.Error("{Class} : {Method}, QueryEndpoint is null.", nameof(PositionServiceProvider), "Initialize");
                return false;
            }

            return true;
        }

        public object SendData<TData>(TData data)
        {
            // Wait returns the stream's last item and throws if the stream ends empty.
            var value = endPoint.Send(data).Wait();
            // "ACK" becomes string.Empty, "NAK" becomes a fixed error text, and null becomes
            // "Request timeout". Anything else, including other strings, is returned as it came.
            if (value is string resp)
            {
                if (resp.Equals("ACK"))
                {
                    return string.Empty;
                }

                if (resp.Equals("NAK"))
                {
                    _logger.Error("{Class} : {Method}, Something went Wrong on server, unable to process request.", nameof(PositionServiceProvider), "SendData");
                    return "Something went wrong on server, unable to process request.";
                }
            }
            return value == null ? "Request timeout" : value;
        }
    }
}
