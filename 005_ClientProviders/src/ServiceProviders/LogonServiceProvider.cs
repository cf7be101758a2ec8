/*
 * Sends logon requests over the "Logon" request/pull endpoint and turns its string
 * acknowledgements into messages for the caller. pull exposes the endpoint's pushed responses as
 * an observable. SendData blocks for the first reply to one request. Both need Initialize to have
 * stored the endpoint first.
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
    /// Client Logon Provider.
    /// </summary>
    public class LogonServiceProvider : IServiceProvider
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        private IRequestPullEndPoint<LogonRequestDTO, LogonResponseDTO> endPoint;

        public string ProviderID => "Logon";

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            _logger.Info("{Class} : {Method}, Initialize Logon Provider.", nameof(LogonServiceProvider), "Initialize");
            if (endPointManager.GetEndPoint("Logon") is IRequestPullEndPoint<LogonRequestDTO, LogonResponseDTO> logonEndPoint)
            {
                endPoint = logonEndPoint;
                return true;
            }
            _logger.Error("{Class} : {Method}, Null or type mismatch for LogonProvider endpoint.", nameof(LogonServiceProvider), "Initialize");
            return false;
        }

        public IObservable<LogonResponseDTO> pull()
        {
            return endPoint.Pull();
        }

        public object SendData<TData>(TData data)
        {
            // First blocks until the first reply arrives and throws if the stream ends without
            // one.
            var res = endPoint.Send(data).First();
            // Result convention: an empty string means the server acknowledged with "ACK" and a
            // non-empty string is an error message. "NACK" maps to a fixed error text, other
            // strings pass through unchanged, and any other reply object is returned as is.
            if (res is string resp)
            {
                if (resp.Equals("ACK"))
                {
                    return string.Empty;
                }

                if (resp.Equals("NACK"))
                {
                    _logger.Error("{Class} : {Method}, Something went Wrong on server, unable to process request.", nameof(LogonServiceProvider), "SendData");
                    return "Something went Wrong on server, unable to process request.";
                }
            }

            return res == null ? "Request timeout" : res;
        }
    }
}
