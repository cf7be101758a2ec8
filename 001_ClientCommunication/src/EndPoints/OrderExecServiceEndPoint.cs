/*
 * Runs a receive-only inbound endpoint. The constructor starts a background thread that opens an
 * AcceptorSocket on the configured port and heartbeat interval, passing this object as the raw
 * byte handler and the configured protocol channel. Each incoming byte request reaches
 * ProcessMessage, where the channel deserializes it into TMessage and the injected handler
 * processes it. No reply is produced, and outbound sends are only logged. Disposing closes the
 * acceptor socket.
 */
using NLog;
using System;
using System.Net.Sockets;
using System.Threading;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Communication.Sockets;

namespace Client.Communication.EndPoints
{
    /// <summary>
    /// class that is used by OrderExec EndPoint
    /// </summary>
    /// <typeparam name="TMessage"></typeparam>
    /// <typeparam name="TRespose"></typeparam>
    public class OrderExecServiceEndPoint<TMessage, TRespose> : IMessageHandler<byte[], byte[]>, IServiceEndPoint<TRespose>, IDisposable
    {
        /// <summary>
        /// Lets Dispose release the socket at most once, even if it is called repeatedly.
        /// </summary>
        protected bool disposed = false;
        protected readonly OrderExecServiceEndPointConfiguration endPointConfiguration;
        protected readonly IMessageHandler<TMessage, object> messageHandler;
        protected readonly AcceptorSocket acceptorSocket;
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        private Thread listenThread;
        public IProtocolChannel Channel => endPointConfiguration.ProtocolChannel;

        /// <summary>
        /// OrderExecServiceEndPoint constructor
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="messageHandler"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public OrderExecServiceEndPoint(OrderExecServiceEndPointConfiguration configuration, IMessageHandler<TMessage, object> messageHandler)
        {
            endPointConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.messageHandler = messageHandler ?? throw new ArgumentNullException(nameof(messageHandler));

            // Failures while creating the socket or starting the thread are logged and not
            // rethrown, so construction can complete without a running listener.
            try
            {
                acceptorSocket = new AcceptorSocket();
                listenThread = new Thread(ListnerThreadProc);
                listenThread.Name = "ServerThread";
                listenThread.IsBackground = true;
                // The configuration is passed as the thread argument, so ListnerThreadProc
                // receives it as object and must cast it back.
                listenThread.Start(configuration);
            }
            catch (Exception v)
            {
                _logger.Error(v, v.Message);
            }
        }

        /// <summary>
        /// Thread function
        /// </summary>
        /// <param name="configuration"></param>
        private void ListnerThreadProc(object? configuration)
        {
            try
            {
                var endpointConfig = configuration as OrderExecServiceEndPointConfiguration;
                if (endpointConfig == null)
                    _logger.Info("{Class} : {Method}, Invalid Configuration for orderExecServiceEndPoint.", nameof(OrderExecServiceEndPoint<TMessage, TRespose>), nameof(ListnerThreadProc));
                
                // Port and HeartbeatInterval are cast to int here. If the cast above produced
                // null, this dereference throws, and the general catch below logs the exception.
                acceptorSocket.StartListening<OrderExecSocketHandler>((int)endpointConfig!.Port, (int)endpointConfig.HeartbeatInterval, this, Channel);
            }
            catch (SocketException socketException)
            {
                // Only the Windows "address already in use" socket error (10048) is rethrown. Any
                // other socket error is logged, and the listener thread then ends.
                if (socketException.ErrorCode == 10048)
                    throw;

                _logger.Error(socketException, socketException.Message);
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        public byte[] ProcessMessage(byte[] request, byte[] identity)
        {
            try
            {
                // The result may be null, and it is passed on with the null-forgiving operator, so
                // the injected handler must tolerate that.
                var obj = Channel.Deserialize<TMessage>(request);
                messageHandler.ProcessMessage(obj!, identity);
            }
            catch (Exception)
            {
                // BitConverter.ToString renders the raw request as dash-separated hex pairs, for
                // example bytes 1 and 10 become "01-0A".
                _logger.Error("{Class} : {Method}, Error while processing request: {Request}.", nameof(OrderExecServiceEndPoint<TMessage, TRespose>), nameof(ProcessMessage), BitConverter.ToString(request));
                _logger.Error("{Class} : {Method}, Invalid Configuration for orderExecServiceEndPoint.", nameof(OrderExecServiceEndPoint<TMessage, TRespose>), nameof(ProcessMessage));
                // Rethrows the original exception to the socket layer that called this method,
                // after both log entries are written.
                throw;
            }

            // Always returns null, meaning no response bytes go back to the sender.
            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When isDisposing is false, the managed socket is left alone, but the object is still
        /// marked disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (disposed) return;

            if (isDisposing)
            {
                acceptorSocket.Dispose();
            }

            disposed = true;
        }

        /// <summary>
        /// OrderExec shouldnt be responding to any kind of message
        /// </summary>
        /// <param name="request"></param>
        /// <param name="identity"></param>
        public void SendMessageToClient(TRespose request, byte[] identity)
        {
            // Sends nothing; any call only produces an error log entry.
            _logger.Error("{Class} : {Method}, OrderExec is not supposed to send message to.", nameof(OrderExecServiceEndPoint<TMessage, TRespose>), nameof(SendMessageToClient));
        }
    }
}
