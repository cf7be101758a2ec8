/*
 * Connects to a risk server over a stream socket, subscribes for a firm once connected, and turns
 * incoming messages into TMessage values passed to the wrapped handler. The constructor sets up
 * the socket with this object as its callback, so the socket drives OnConnected and
 * OnMessageReceived. Both received strings and raw byte requests are deserialized through the
 * configured protocol channel and forwarded with no reply. Sending toward clients is not supported
 * and only logs an error.
 */
using System;
using Client.Communication.Configurations;
using Client.Communication.EndPoints;
using Client.Communication.Interfaces;
using NLog;
using Client.Communication.Sockets;
using Client.Communication.ProtocolChannel;

namespace Client.Communication.EndPoints
{
    /// <summary>
    /// This class connects to the risk server as a stream client.
    /// It subscribes for a firm and forwards the received messages to the message handler.
    /// </summary>
    public class RiskServiceEndPoint<TMessage, TRespose> : IMessageHandler<byte[], byte[]>, IServiceEndPoint<TRespose>, IDisposable,
        IConnCallback
    {
        /// <summary>
        /// To detect redundant dispose calls.
        /// </summary>
        protected bool disposed;

        #region Protected Data Members
        protected readonly OrderExecServiceEndPointConfiguration endPointConfiguration;
        protected readonly IMessageHandler<TMessage, object> messageHandler;
        protected readonly StreamClientSocket connectorSocket;
        #endregion

        #region Private Data Member

        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        #endregion

        #region Public Member Functions
        /// <summary>
        /// Read from the configuration on every access, so it reflects whatever channel the
        /// configuration currently holds.
        /// </summary>
        public IProtocolChannel Channel => endPointConfiguration.ProtocolChannel;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="messageHandler"></param>
        public RiskServiceEndPoint(OrderExecServiceEndPointConfiguration configuration, IMessageHandler<TMessage, object> messageHandler)
        {
            endPointConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.messageHandler = messageHandler ?? throw new ArgumentNullException(nameof(messageHandler));

            // Socket setup failures are logged and not rethrown, so the instance is still created
            // even when the connection cannot be initialized.
            try
            {
                connectorSocket = new StreamClientSocket();
                connectorSocket.Init(configuration.RiskBranch, configuration.IP, configuration.Port, this);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        #region IMessageHandler Interface Implementation
        /// <summary>
        /// Deserializes the raw request with the channel and hands it on together with the caller
        /// identity; always returns null because this end point sends no reply.
        /// </summary>
        public byte[]? ProcessMessage(byte[]? request, byte[]? identity)
        {
            TMessage? deserializedMessage = Channel.Deserialize<TMessage>(request);
            messageHandler.ProcessMessage(deserializedMessage, identity);

            return null;
        }
        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag turns repeated calls into no-ops; the socket is released only on the
        /// explicit Dispose path, not when called with false.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (disposed)
            {
                return;
            }

            if (isDisposing)
            {
                // Deallocate all the managed resource.
                connectorSocket.Dispose();
            }

            disposed = true;
        }
        #endregion

        #region IConnCallBack

        public void OnConnected(string firmID, StreamClientSocket connection)
        {
            // Builds the subscription as separator-delimited key=value fields carrying the firm ID
            // supplied by the socket, closed by the message terminator.
            string subscribeMessage = $"0=2103.000000{Global.FieldSeparator}1=SUBS" +
                                      $"{Global.FieldSeparator}4=192.168.0.101{Global.FieldSeparator}5={firmID}" +
                                      $"{Global.FieldSeparator}171=28{Global.FieldSeparator}{Global.MessageTerminator}";
            connection.Send(subscribeMessage);
        }

        public void OnDisconnected(string firmID)
        {
            
        }

        /// <summary>
        /// A RiskChannel can deserialize the string directly, while any other channel gets the text
        /// as ASCII bytes first. No identity exists on this path, so null is passed to the handler.
        /// </summary>
        public void OnMessageReceived(string message, StreamClientSocket connection)
        {
            if (Channel is RiskChannel riskChannel)
            {
                var deseriralizedMessage = riskChannel.Deserialize<TMessage>(message);
                messageHandler.ProcessMessage(deseriralizedMessage, null);
            }
            else
            {
                var asciiRequestMessage = System.Text.Encoding.ASCII.GetBytes(message);
                var deseriralizedMessage = Channel.Deserialize<TMessage>(asciiRequestMessage);
                messageHandler.ProcessMessage(deseriralizedMessage, null);
            }
        }

        #endregion

        #region Public Member Functions
        public void SendMessageToClient(TRespose message, byte[] identity)
        {
            _logger.Error("{Class} : {Method}, Risk Service EndPoint is not supposed to send message to.", 
                nameof(RiskServiceEndPoint<TMessage, TRespose>), nameof(SendMessageToClient));
        }
        #endregion
    }
}
