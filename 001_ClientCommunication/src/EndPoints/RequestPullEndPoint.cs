/*
 * Sends serialized requests over a RequestPullSocket and pairs each reply with the caller waiting
 * on the same key; replies with no waiting caller go to the subject returned by Pull. SendRequest
 * registers a TaskCompletionSource under the key from RequestsKeySelector, sends the bytes and
 * blocks for up to QueyTimeout. RequestSocket_DataReceived completes that source when a reply's
 * ResponcesKeySelector key matches. A null result makes SendRequest switch to the backup whose
 * precedence is one higher and retry there. The sending thread and the receive callback share the
 * Requests dictionary, so every access to it takes its lock.
 */
using Client.Communication.BackUps;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;
using NLog;
using NetMQ;
using NetMQ.Sockets;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using Client.Global.GlobalLog;

namespace Client.Communication.EndPoints
{
    public class RequestPullEndPoint<TKey, TRequest, TResponse> : IRequestPullEndPoint<TRequest, TResponse>
    {
        readonly Subject<TResponse> messages = new Subject<TResponse>(); // Something that we can subscribe to
        RequestPullEndPointBackUpManager<TKey, TRequest, TResponse> _backUpManager;
        readonly ILogger _logger = LogManager.GetLogger(LogEnum.ClientCommLogger);

        /// <summary>
        /// Pending callers keyed by request key; a second request whose key is already pending
        /// reuses the same TaskCompletionSource, so both callers get the same reply.
        /// </summary>
        Dictionary<TKey, TaskCompletionSource<TResponse>> Requests = new Dictionary<TKey, TaskCompletionSource<TResponse>>();

        RequestPullEndPointConfiguration<TKey, TRequest, TResponse> queryEndPointConfiguration;
        /// <summary>
        /// Copy of the starting settings taken in the constructor; SwitchEndPoint overwrites fields
        /// of queryEndPointConfiguration in place, and this copy is what Send hands to each backup
        /// manager alongside the live configuration.
        /// </summary>
        RequestPullEndPointConfiguration<TKey, TRequest, TResponse> defaultQueryEndPointConfiguration;

		RequestPullSocket requestSocket;
		bool disposed;

		public RequestPullEndPoint(RequestPullEndPointConfiguration<TKey, TRequest, TResponse> configuration)
        {
            queryEndPointConfiguration = (configuration ?? throw new ArgumentNullException("configuration"));
            // Any failure while building the default copy or opening the socket is logged and not
            // rethrown, so construction still succeeds.
            try
            {
                // Create default parameters depending the main event endpoint
                defaultQueryEndPointConfiguration = new RequestPullEndPointConfiguration<TKey, TRequest, TResponse>()
                {
                    HeartbeatInterval = configuration.HeartbeatInterval,
                    HeartbeatIntervalStr = configuration.HeartbeatIntervalStr,
                    HeartbeatTimeout = configuration.HeartbeatTimeout,
                    precedence = configuration.precedence,
                    QueryEndPoint = configuration.QueryEndPoint,
                    QueyTimeout = configuration.QueyTimeout,
				};

                // Open query socket
                requestSocket = new RequestPullSocket(queryEndPointConfiguration.QueryEndPoint, queryEndPointConfiguration.QueyTimeout,
                                                queryEndPointConfiguration.HeartbeatInterval, queryEndPointConfiguration.HeartbeatTimeout);
                requestSocket.DataReceived += RequestSocket_DataReceived;

            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
		}

        /// <summary>
        /// Turns raw socket bytes into a TResponse with the configured ProtocolChannel, then routes
        /// it to a waiting SendRequest or to Pull subscribers.
        /// </summary>
        private void RequestSocket_DataReceived(object sender, byte[] e)
        {
            var response = queryEndPointConfiguration.ProtocolChannel.Deserialize<TResponse>(e);
            if (response == null)
            {
                // A payload that deserializes to null is logged with its bytes decoded as text by
                // Encoding.Default, and then dropped.
                _logger.Warn("{Class} : {Method}, Bytes are deserialized as null. BytesToText: {Bytes}.", nameof(RequestPullEndPoint<TKey, TRequest, TResponse>), nameof(RequestSocket_DataReceived), Encoding.Default.GetString(e ?? Array.Empty<byte>()));
                return;
            }

            var key = queryEndPointConfiguration.ResponcesKeySelector(response);
            TaskCompletionSource<TResponse> pending;
            bool found;
            // Only the lookup is locked; the completion below runs outside the lock.
            lock (Requests)
                found = Requests.TryGetValue(key, out pending);
            if (found)
            {
                // TrySetResult is used because the timeout path in SendRequest may already have
                // completed this source with default, so a late reply is ignored instead of
                // throwing.
                pending.TrySetResult(response);
            }
            else 
            {
                // Replies with no pending key, whether unsolicited or arriving after SendRequest
                // removed the key, are pushed to Pull subscribers.
                messages.OnNext(response);
            }
        }

		public virtual void Run()
        {
            requestSocket.Run();   
        }

        private TResponse SendRequest(TRequest request)
        {
            var key = queryEndPointConfiguration.RequestsKeySelector(request);
            TaskCompletionSource<TResponse> pending;
            lock (Requests)
            {
                if (!Requests.TryGetValue(key, out pending))
                {
                    pending = new TaskCompletionSource<TResponse>();
                    Requests.Add(key, pending);
                }
            }

            var byteRequest = queryEndPointConfiguration.ProtocolChannel.Serialize(request);
            requestSocket.SendRequest(byteRequest);


            // If no reply arrives within QueyTimeout, the source is completed with
            // default(TResponse), so for a reference type the result becomes null.
            if (!pending.Task.Wait(queryEndPointConfiguration.QueyTimeout))
	            pending.TrySetResult(default);

            var result = pending.Task.Result;
            // The key is removed whether the reply came or timed out, so later replies with this
            // key go to the messages subject.
            lock (Requests)
                Requests.Remove(key);

            // A null result triggers failover and a recursive retry. Example: precedence 0 fails,
            // backup 1 is tried, then backup 2; if no backup has precedence 3, SwitchEndPoint
            // returns false and null is returned.
            if (result == null && SwitchEndPoint())
                result = SendRequest(request);

            return result;
		}

        /// <summary>
        /// Runs the blocking SendRequest on the thread pool and exposes its single result as an
        /// observable. A null response returns default before any backup manager is created.
        /// </summary>
        public virtual IObservable<TResponse> Send(TRequest request)
        {
            return Task.Run<TResponse>(() =>
            	{
            		var response = SendRequest(request);

            		if (response == null) return default;

            		var manager = new RequestPullEndPointBackUpManager<TKey, TRequest, TResponse>(requestSocket.dealerSocket, requestSocket.poller, queryEndPointConfiguration, 
                                                                  defaultQueryEndPointConfiguration);
					// Swaps the new manager in atomically and disposes the one it replaces, so
					// only the latest manager keeps running.
					Interlocked.Exchange(ref _backUpManager, manager)?.Dispose();
					manager.Start();

					return response;
				}).ToObservable();
        }

        /// <summary>
        /// Picks the backup configuration whose precedence is exactly one above the current one. It
        /// copies that backup's address, heartbeat and timeout settings into the live
        /// configuration, keeping its serializer, key selectors and backup list. It then rebuilds
        /// and runs the socket.
        /// </summary>
        bool SwitchEndPoint()
        {
            if (queryEndPointConfiguration.backUpEndpoints != null)
            {
                RequestPullEndPointConfiguration<TKey, TRequest, TResponse> configuration = queryEndPointConfiguration.backUpEndpoints.FirstOrDefault(x => x.precedence == queryEndPointConfiguration.precedence + 1) as RequestPullEndPointConfiguration<TKey, TRequest, TResponse>;

                if (configuration == null)
                {
                    _logger.Info("{Class} : {Method}, All backup OrderExecEndpoint tried, none found live", nameof(RequestPullEndPoint<TKey, TRequest, TResponse>), nameof(SwitchEndPoint));
                    return false;
                }

                queryEndPointConfiguration.QueryEndPoint = configuration.QueryEndPoint;
                queryEndPointConfiguration.HeartbeatInterval = configuration.HeartbeatInterval;
                queryEndPointConfiguration.HeartbeatIntervalStr = configuration.HeartbeatIntervalStr;
                queryEndPointConfiguration.HeartbeatTimeout = configuration.HeartbeatTimeout;
                queryEndPointConfiguration.precedence = configuration.precedence;
                queryEndPointConfiguration.QueyTimeout = configuration.QueyTimeout;
                
                // The old socket is disposed before its replacement is created; the new one is
                // hooked to the same receive handler and started through Run.
                requestSocket.Dispose();
                requestSocket = new RequestPullSocket(queryEndPointConfiguration.QueryEndPoint,
                    queryEndPointConfiguration.QueyTimeout,
                    queryEndPointConfiguration.HeartbeatInterval,
                    queryEndPointConfiguration.HeartbeatTimeout);
                requestSocket.DataReceived += RequestSocket_DataReceived;

                Run();

                _logger.Info("{Class} : {Method}, OrderExecEndpoint switched to [{Name}]", nameof(RequestPullEndPoint<TKey, TRequest, TResponse>), nameof(SwitchEndPoint), configuration.QueryEndPoint);
                return true;
            }
            return false;
        }

        public virtual IObservable<object> Send(object request)
        {
            // Untyped overload: the cast happens at call time, so an object that is not a TRequest
            // throws InvalidCastException before anything is sent.
            return Send((TRequest)request).Select(x => (object)x); 
        }

		public void Dispose()
		{
            // The backup manager is disposed before the socket; the disposed flag only guards the
            // socket release.
            _backUpManager?.Dispose();
			Dispose(isDisposing: true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing)
		{
			if (disposed) return;

			if (isDisposing)
            {
                requestSocket.Dispose();
            }

            disposed = true;
		}

	    public IObservable<TResponse> Pull()
        {
            // Returns the live subject, so a subscriber sees only unmatched replies that arrive
            // after it subscribes.
            return messages;
        }
	}
}
