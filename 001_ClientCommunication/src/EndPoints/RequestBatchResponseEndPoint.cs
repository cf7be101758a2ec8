/*
 * Sends requests whose replies arrive as several messages and gathers those messages, by key, into
 * one observable per request. Send registers a subject under the request's key, wraps it in a
 * replay, and sends the serialized request. The socket's DataReceived handler deserializes each
 * incoming message, takes its key with ReplyKeySelector and forwards the message to the matching
 * subject. A message that meets BatchEndPredicate closes the batch and removes the key. Run starts
 * the socket and a backup manager that shares its dealer socket and poller.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using NLog;
using Client.Communication.BackUps;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;


namespace Client.Communication.EndPoints
{
    public class RequestBatchResponseEndPoint<TKey, TRequest, TResponse> : ICommunicationEndPoint<TRequest, TResponse>
    {
        private RequestBatchResponseEndPointBackUpManager<TKey, TRequest, TResponse> _backUpManager;

        /// <summary>
        /// Keyed by request key. Two requests in flight with the same key share one subject, so
        /// both see the same replies.
        /// </summary>
        private ConcurrentDictionary<TKey, Subject<TResponse>> Requests = new ConcurrentDictionary<TKey, Subject<TResponse>>();
        private bool disposed = false;
        private readonly RequestPullSocket requestSocket;
        private RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> queryEndPointConfiguration;
        /// <summary>
        /// Both configuration fields start as the same object. Both are handed to the backup
        /// manager in Run.
        /// </summary>
        private RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> defaultQueryEndPointConfiguration;
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");

        public RequestBatchResponseEndPoint(RequestBatchResponseEndPointConfiguration<TKey, TRequest, TResponse> configuration)
        {
            queryEndPointConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            try
            {
                defaultQueryEndPointConfiguration = configuration;
                requestSocket =
                    new RequestPullSocket(queryEndPointConfiguration.QueryEndPoint, queryEndPointConfiguration.QueyTimeout, queryEndPointConfiguration.HeartbeatInterval, queryEndPointConfiguration.HeartbeatTimeout);

                requestSocket.DataReceived += RequestSocket_DataReceived;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        private void RequestSocket_DataReceived(object sender, byte[] e)
        {
            var result = queryEndPointConfiguration.ProtocolChannel.Deserialize<TResponse>(e);

            TKey reference = queryEndPointConfiguration.ReplyKeySelector(result);
            Subject<TResponse> subject;

            // Replies whose key is not registered are dropped, including any that arrive after
            // their batch ended.
            if (!Requests.TryGetValue(reference, out subject))
            {
                return;
            }

            // A matching end message completes the subject and removes its key, so later messages
            // with that key are dropped.
            if (queryEndPointConfiguration.BatchEndPredicate(result))
            {
                subject.OnCompleted();
                Subject<TResponse> _;
                Requests.TryRemove(reference, out _);
            }

            subject.OnNext(result);
        }

        public virtual void Run()
        {
            requestSocket.Run();
            // Built after requestSocket.Run(), from the running socket's dealerSocket and poller.
            _backUpManager = new RequestBatchResponseEndPointBackUpManager<TKey, TRequest, TResponse>(requestSocket.dealerSocket, requestSocket.poller, queryEndPointConfiguration, defaultQueryEndPointConfiguration);
            _backUpManager.Start();
        }

        public virtual IObservable<TResponse> Send(TRequest request)
        {
            var reference = queryEndPointConfiguration.RequestsKeySelector(request);
            // The subject is registered before the request leaves, so fast replies find their key
            // and are not dropped.
            var subject = Requests.GetOrAdd(reference, _ => new Subject<TResponse>());
            // Each call gets its own Replay with no size limit, which keeps every reply for as
            // long as the returned observable lives.
            var replies = subject.Replay();
            replies.Connect();
            byte[] data = queryEndPointConfiguration.ProtocolChannel.Serialize(request);
            // Replies are buffered from before the request is sent, so a caller that subscribes
            // late still receives them.
            requestSocket.SendRequest(data);
            return replies;
        }

        public virtual IObservable<object> Send(object request)
        {
            // The cast throws InvalidCastException for a request of another type.
            return Send((TRequest)request).Select(x => (object)x);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When called from Dispose, this releases the request socket.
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
