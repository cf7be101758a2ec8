/*
 * Sends serialized order requests over a stream socket and returns the server's reply as an ASCII
 * string inside a one-element observable. A missing or empty reply makes Send move to the backup
 * endpoint whose precedence is one above the current one, rebuild the socket and protocol channel,
 * and try again. When no such backup exists, Send publishes Disconnected and yields a null string.
 * A successful reply publishes Connected. The configuration object passed in is overwritten on
 * each switch, so its precedence always names the endpoint in use.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using NLog;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;
using Client.Communication.Configurations;

namespace Client.Communication.EndPoints
{
    public class OrderExecEndPoint<TRequest> : ICommunicationEndPoint<TRequest, string>, IServerState
    {
        /// <summary>
        /// A new socket is created on each endpoint switch; the old one is not reused.
        /// </summary>
        private StreamRequestSocket streamRequest;
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        private IProtocolChannel protocolChannel;
        private QueryEndPointConfiguration queryEndPointConfiguration;
        // Each send tells whether the order server answered; the main bar's trading light shows it.
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.NotConnected);
        /// <summary>
        /// The BehaviorSubject starts as NotConnected and hands its latest state to each new
        /// subscriber at once.
        /// </summary>
        public IObservable<EndPointState> ConnectionState => connectionState;
        public OrderExecEndPoint(QueryEndPointConfiguration queryEndPointConfiguration)
        {
            // A failure while building the socket is logged and swallowed, so construction still
            // succeeds.
            try
            {
                this.queryEndPointConfiguration = queryEndPointConfiguration;
                streamRequest = new StreamRequestSocket(queryEndPointConfiguration.QueryEndPoint, queryEndPointConfiguration.QueyTimeout);
                protocolChannel = queryEndPointConfiguration.ProtocolChannel;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        public void Run()
        {

        }
        /// <summary>
        /// The socket call finishes before the observable is returned, so this blocks the caller's
        /// thread. The observable only carries the finished result.
        /// </summary>
        public IObservable<string> Send(TRequest request)
        {
            var response = streamRequest.Send(protocolChannel.Serialize(request));
            // A null reply and a zero-length reply are both treated as a dead endpoint.
            if((response?.Length ?? 0) == 0)
            {
                _logger.Info("{Class} : {Method} Received null response from the OrderExecEndpoint", "OrderExecEndPoint", "Send");
                _logger.Info("{Class} : {Method} Trying to switch to a backup live OrderExecEndpoint", "OrderExecEndPoint", "Send");
                if (SwitchEndPoint(request))
                {
                    // The request is serialized again with the new channel. Example: backups have
                    // precedences 1, 2 and 3, and the current precedence is 0. At most three
                    // switches happen, because after the third the lookup for 4 finds nothing.
                    return Send(request);
                }
                connectionState.OnNext(EndPointState.Disconnected);
                // Callers get a single null element, not an error, so they must check the value.
                return Observable.Return<string>(null);
            }
            connectionState.OnNext(EndPointState.Connected);
            // ASCII decoding turns any byte above 127 into '?'.
            return Observable.Return(Encoding.ASCII.GetString(response));
        }
        public IObservable<object> Send(object request)
        {
            // The cast throws InvalidCastException if request is not a TRequest.
            return Send((TRequest)request).Select(x => (object)x);
        }

        private bool SwitchEndPoint(TRequest request)
        {
            if(queryEndPointConfiguration.backUpEndpoints != null)
            {
                // Only an exact precedence of current plus one is accepted. With backups 1 and 3
                // and current 1, the search ends even though 3 exists. A backup entry that is not
                // a QueryEndPointConfiguration becomes null through 'as' and ends the search too.
                var nextEndpoint = queryEndPointConfiguration.backUpEndpoints.FirstOrDefault(x => x.precedence == ( queryEndPointConfiguration.precedence + 1)) as QueryEndPointConfiguration;
                if(nextEndpoint == null)
                {
                    _logger.Info("{Class} : {Method} All backup OrderExecEndpoint tried, none found live", "OrderExecEndPoint", "SwitchEndPoint");
                    return false;
                }
                // The backup's values are copied into the shared configuration, so the next switch
                // searches from the new precedence. Nothing here moves back to the primary.
                queryEndPointConfiguration.QueryEndPoint = nextEndpoint.QueryEndPoint;
                queryEndPointConfiguration.precedence = nextEndpoint.precedence;
                queryEndPointConfiguration.QueyTimeout = nextEndpoint.QueyTimeout;
                streamRequest = new StreamRequestSocket(nextEndpoint.QueryEndPoint, nextEndpoint.QueyTimeout);
                protocolChannel = nextEndpoint.ProtocolChannel;
                _logger.Info("{Class} : {Method} OrderExecEndpoint switched to [{Name}]", "OrderExecEndPoint", "SwitchEndPoint", nextEndpoint.QueryEndPoint);
                return true;
            }
            return false;
        }

        public void Dispose() {}
    }
}
