/*
 * Extends QueryServiceEndPoint so that handler updates are also streamed to subscribers. The
 * constructor starts a PublisherHeartbeatSocket on SubscriptionEndpoint and subscribes to the
 * request handler's OnUpdate event. Each non-null update is published as a two-frame message, key
 * first and serialized response second, so the key works as the pub/sub topic. Dispose releases
 * both the publisher socket and the inherited response socket.
 */
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;
using Client.Global.GlobalLog;
using NetMQ;
using NLog;

namespace Client.Communication.EndPoints
{
    public class StreamableQueryServiceEndPoint<TKey, TRequest, TResponse> : QueryServiceEndPoint<TKey, TRequest, TResponse>
    {
        readonly PublisherHeartbeatSocket publisherSocket;
        readonly ILogger _logger = LogManager.GetLogger(LogEnum.ClientCommLogger);

		public StreamableQueryServiceEndPoint(QueryEndPointConfiguration<TKey, TRequest, TResponse> configuration, 
            IPublishRequestHanlder<TRequest, TResponse> requestHandler, NetMqClientDisconnectEventWrapper eventWrapper)
            : base(configuration, requestHandler, eventWrapper)
        {
            // If the handler is not an IPublishHandler, the as-cast yields null and the event
            // subscription throws; like socket errors, this is logged and not rethrown.
            try
            {
                publisherSocket = new PublisherHeartbeatSocket(queryEndPointConfiguration.SubscriptionEndpoint,
                                                               queryEndPointConfiguration.HeartbeatInterval);
                publisherSocket.Run();

                (this.requestHandler as IPublishHandler<TResponse>).OnUpdate += RequestHandler_OnUpdate;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
		}

		private void RequestHandler_OnUpdate(TResponse response, string queryKey, EventType eventType)
        {
            // Non-null updates are published under the query key; null updates are only logged.
            if (response != null)
            {
                PublishMessage(response, queryKey);
            }
            else 
            {
                _logger.Info("{Class} : {Method}, OnUpdate {response}.", nameof(StreamableQueryServiceEndPoint<TKey, TRequest, TResponse>),
                    nameof(RequestHandler_OnUpdate), response);
            }
        }

        public void PublishMessage(object response)
        {
            // Only string keys are published; a selector returning any other type gives null here
            // and the response is silently not sent.
            var key = queryEndPointConfiguration.ResponseKeySelector((TResponse)response) as string;
            if (key != null)
            {
                PublishMessage((TResponse)response, key);
			}
		}

        public void PublishMessage(TResponse response, string key)
        {
            // First frame is the topic key used by subscriber filtering, second is the payload
            // serialized with the inherited Channel.
            var msg = new NetMQMessage(3);
            msg.Append(key);
            msg.Append(Channel.Serialize(response));

            publisherSocket.Publish(msg);
        }

        protected override void Dispose(bool isDisposing)
        {
            // The inherited disposed flag makes repeated Dispose calls release the sockets only
            // once.
            if (disposed)
                return;

            if (isDisposing)
            {
                publisherSocket.Dispose();
                responseSocket.Dispose();
            }

            disposed = true;
        }

    }

}
