/*
 * Serves requests on the server side. A response socket, created and started in the constructor,
 * is given this object as its message handler. ProcessMessage takes incoming bytes with the
 * sender's identity and deserializes them with the configured protocol channel. It lets the
 * injected handler build a response and returns that response serialized. SendMessageToClient
 * pushes a response to one client, chosen by identity, through the same socket.
 */
using System;
using NLog;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;
using Client.Communication.Configurations;


namespace Client.Communication.EndPoints
{
    public class QueryServiceEndPoint<TKey, TRequest, TResponse> : 
        IMessageHandler<byte[], byte[]>, IServiceEndPoint<TResponse>
    {
        protected bool disposed = false;
        protected readonly ResponseSocket responseSocket;
        protected readonly QueryEndPointConfiguration<TKey, TRequest, TResponse> queryEndPointConfiguration;
        protected readonly IMessageHandler<TRequest, TResponse> requestHandler;
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");

        public IProtocolChannel Channel => queryEndPointConfiguration.ProtocolChannel;

        public QueryServiceEndPoint(QueryEndPointConfiguration<TKey, TRequest, TResponse> configuration,
                                    IMessageHandler<TRequest, TResponse> requestHandler, NetMqClientDisconnectEventWrapper eventWrapper)
        {
            queryEndPointConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            // Both arguments are checked before any socket is created.
            this.requestHandler = requestHandler ?? throw new ArgumentNullException(nameof(requestHandler)); ;
            // Failures are logged and swallowed. If creating ResponseSocket throws, responseSocket
            // stays null, which SendMessageToClient allows through its null-conditional call.
            try
            {
                responseSocket = new ResponseSocket(
                        queryEndPointConfiguration.QueryEndpoint,
                        queryEndPointConfiguration.Name,
                        this,
                        eventWrapper,
                        queryEndPointConfiguration.HeartbeatInterval,
                        queryEndPointConfiguration.HeartbeatTimeout);
                responseSocket.Run();
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }
        /// <summary>
        /// Returns null for a null request and for any exception in deserializing, handling or
        /// serializing. A failed request therefore yields no reply bytes and no thrown exception.
        /// </summary>
        public virtual byte[] ProcessMessage(byte[] request, byte[] identity)
        {
            if (request == null)
            {
                return null;
            }

            try
            {
                var actualRequest = Channel.Deserialize<TRequest>(request);
                TResponse response = requestHandler.ProcessMessage(actualRequest, identity);
                return Channel.Serialize(response);
            }
            catch (Exception exception)
            {
                // The raw request is logged as text in the system default encoding, so the failing
                // message can be traced.
                _logger.Error(exception, "Error while processing request: {Request}", System.Text.Encoding.Default.GetString(request));
                _logger.Error(exception, exception.Message);
                return null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes any later Dispose call do nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (disposed)
            {
                return;
            }

            if (isDisposing)
            {
                responseSocket.Dispose();
            }

            disposed = true;
        }

        public void SendMessageToClient(TResponse message, byte[] identity)
        {
            byte[] bytes = Channel.Serialize(message);
            // Serialization happens first, so a channel error throws even when there is no socket.
            responseSocket?.SendResponse(bytes, identity);
        }
    }
}
