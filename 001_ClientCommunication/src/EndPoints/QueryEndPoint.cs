/*
 * Sends typed requests to a query server and returns each deserialized reply as a one-element
 * observable. Send queues the blocking SendRequest on a task factory whose scheduler caps how many
 * requests run at once. SendRequest serializes the request with the configured protocol channel.
 * On a null reply it moves, under a lock, to the next backup by precedence and retries. With no
 * backup left it returns default(TResponse). A switch rewrites the shared configuration and the
 * socket field, so every later request uses the backup.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using NLog;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;

namespace Client.Communication.EndPoints
{
    public class QueryEndPoint<TKey, TRequest, TResponse> : ICommunicationEndPoint<TRequest, TResponse>
    {
        private bool disposed = false;
        private RequestSocket requestSocket;
        private TaskFactory factory;
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");        
        private QueryEndPointConfiguration queryEndPointConfiguration;
        /// <summary>
        /// Makes concurrent requests that all saw the same dead socket switch one at a time.
        /// </summary>
        private readonly object switchLock = new object();

        public QueryEndPoint(QueryEndPointConfiguration configuration)
        {
            // A ThreadLimit of zero or less falls back to 5 concurrent requests.
            var scheduler = new LimitedConcurrencyLevelTaskScheduler(configuration.ThreadLimit > 0 ? configuration.ThreadLimit : 5);
            factory = new TaskFactory(scheduler);
            queryEndPointConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            try
            {
                requestSocket = new RequestSocket(queryEndPointConfiguration.QueryEndPoint, queryEndPointConfiguration.QueyTimeout);
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        public virtual void Run()
        {
            requestSocket.Run();
        }

        public virtual IObservable<TResponse> Send(TRequest request)
        {
            // With a limit of 5, a sixth request waits until one finishes. An exception thrown in
            // SendRequest reaches subscribers as OnError through ToObservable.
            return factory
                    .StartNew(() => SendRequest(request))
                    .ToObservable();
        }

        public virtual IObservable<object> Send(object request)
        {
            return Send((TRequest)request).Select(x => (object)x);
        }

        private TResponse SendRequest(TRequest request)
        {
            var dataBytes = queryEndPointConfiguration.ProtocolChannel.Serialize(request);
            // The socket used is captured so that, after a null reply, the code can tell whether
            // another thread has already switched.
            var usedSocket = requestSocket;
            var responseBytes = usedSocket.SendRequest(dataBytes);
            if(responseBytes == null)
            {
                _logger.Info("{Class} : {Method}, Received null response from the QueryEndpoint", "QueryEndPoint", "SendRequest");
                _logger.Info("{Class} : {Method} Trying to switch to a backup live QueryEndpoint", "QueryEndPoint", "SendRequest");
                bool switched;
                lock (switchLock)
                {
                    // If the field no longer holds the captured socket, another request already
                    // switched, so this one just retries. Example: two requests fail on the
                    // primary. The first switches to precedence 1. The second sees the changed
                    // socket and retries there instead of jumping to 2.
                    switched = !ReferenceEquals(usedSocket, requestSocket) || SwitchEndPoint();
                }
                if (switched)
                {
                    return SendRequest(request);
                }
                // With no backup left, callers get default(TResponse) as the single element, which
                // is null for reference types.
                return default;
            }
            // Only null counts as failure; an empty array still goes to Deserialize.
            return queryEndPointConfiguration.ProtocolChannel.Deserialize<TResponse>(responseBytes);
        }

        /// <summary>
        /// Runs only under switchLock. It takes the backup whose precedence is exactly one above
        /// the current one and copies that backup's address, precedence and timeout into the shared
        /// configuration. The protocol channel stays the one in the configuration.
        /// </summary>
        private bool SwitchEndPoint()
        {
            if(queryEndPointConfiguration.backUpEndpoints != null)
            {
                var nextEndpoint = queryEndPointConfiguration.backUpEndpoints.FirstOrDefault(x => x.precedence == (queryEndPointConfiguration.precedence + 1)) as QueryEndPointConfiguration;
                if (nextEndpoint == null)
                {
                    _logger.Info("{Class} : {Method} All backup QueryEndpoints tried, none found live", "QueryEndPoint", "SwitchEndPoint");
                    return false;
                }
                queryEndPointConfiguration.precedence = nextEndpoint.precedence;
                queryEndPointConfiguration.QueryEndPoint = nextEndpoint.QueryEndPoint;
                queryEndPointConfiguration.QueyTimeout = nextEndpoint.QueyTimeout;
                requestSocket = new RequestSocket(nextEndpoint.QueryEndPoint, nextEndpoint.QueyTimeout);
                _logger.Info("{Class} : {Method} QueryEndpoint switched to [{Name}]", "QueryEndPoint", "SwitchEndPoint", nextEndpoint.QueryEndPoint);
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from Dispose, this releases the socket currently held in requestSocket.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (disposed)
            {
                return;
            }

            if (isDisposing)
            {
                requestSocket.Dispose();
            }
        }
    }
}
