using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Client.Communication.Interfaces;
using NLog;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// TCP accept loop: each client gets its own THandler, which then serves it on its own thread.
    /// StartListening blocks until Dispose.
    /// </summary>
    public class AcceptorSocket : IDisposable
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        private readonly List<ServerSocket> clients = new List<ServerSocket>();
        private TcpListener listener;
        private volatile bool disposed;

        /// <summary>
        /// A heartbeat interval above zero turns on the handlers' heartbeat checks, in seconds.
        /// </summary>
        public void StartListening<THandler>(int port, int hbInterval, IMessageHandler<byte[], byte[]> handler, IProtocolChannel channel) where THandler : ServerSocket
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            _logger.Info("{Class} : {Method}, Listening on port {Port}.", nameof(AcceptorSocket), nameof(StartListening), port);

            while (!disposed)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception) when (disposed)
                {
                    break;
                }

                var client = (THandler)Activator.CreateInstance(typeof(THandler), handler);
                client.HeartBeatInterval = hbInterval;
                client.HeartBeatEnabled = hbInterval > 0;
                lock (clients)
                {
                    clients.Add(client);
                }
                client.OnClientConnected(socket);
            }
        }

        public void Dispose()
        {
            disposed = true;
            listener?.Stop();
            lock (clients)
            {
                clients.ForEach(client => client.Close());
                clients.Clear();
            }
        }
    }

    /// <summary>
    /// Serves one order connection: each message goes to the handler, and the client is answered
    /// "ACK" when the handler took it, "NAK" when it threw. A reply the handler returns is sent
    /// instead of the "ACK".
    /// </summary>
    public class OrderExecSocketHandler : ServerSocket
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");

        public OrderExecSocketHandler(IMessageHandler<byte[], byte[]> messageHandler) : base(messageHandler)
        {
        }

        protected override void DataReceived(byte[] data)
        {
            m_LastHearbeatReceivedAt = DateTime.Now;
            m_bTestRequestSent = false;

            byte[] reply;
            try
            {
                reply = messageHandler.ProcessMessage(data, null) ?? Encoding.ASCII.GetBytes("ACK");
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                reply = Encoding.ASCII.GetBytes("NAK");
            }
            Send(reply);
        }
    }
}
