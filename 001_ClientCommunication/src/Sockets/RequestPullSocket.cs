using System;
using System.Linq;
using System.Threading.Tasks;
using NetMQ;
using NetMQ.Sockets;
using NLog;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// One long-lived Dealer Socket on its own poller: requests go out as [empty][payload], and
    /// every message from the server, answer or not, is raised as DataReceived with the frames
    /// after the empty one joined. The dealer and poller exist from Run on, so backup managers
    /// can attach to them.
    /// </summary>
    public class RequestPullSocket : IDisposable
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        private readonly string address;
        private readonly TimeSpan timeout;
        private readonly TimeSpan heartbeatInterval;
        private readonly TimeSpan heartbeatTimeout;

        public NetMQSocket dealerSocket;
        public NetMQPoller poller;

        public event EventHandler<byte[]> DataReceived;

        public RequestPullSocket(string address, TimeSpan timeout, TimeSpan heartbeatInterval, TimeSpan heartbeatTimeout)
        {
            this.address = address;
            this.timeout = timeout;
            this.heartbeatInterval = heartbeatInterval;
            this.heartbeatTimeout = heartbeatTimeout;
        }

        public void Run()
        {
            dealerSocket = new DealerSocket();
            dealerSocket.Options.Identity = System.Text.Encoding.ASCII.GetBytes(Guid.NewGuid().ToString());
            dealerSocket.Options.Linger = TimeSpan.Zero;
            dealerSocket.Options.HeartbeatInterval = heartbeatInterval;
            dealerSocket.Options.HeartbeatTimeout = heartbeatTimeout;
            dealerSocket.ReceiveReady += DealerSocket_ReceiveReady;
            dealerSocket.Connect(address);

            poller = new NetMQPoller { dealerSocket };
            poller.RunAsync();
        }

        /// <summary>
        /// Sent from the poller thread, which owns the socket. A send that cannot complete within
        /// the timeout is logged and dropped; the caller's own wait then runs out.
        /// </summary>
        public void SendRequest(byte[] request)
        {
            new Task(() =>
            {
                var message = new NetMQMessage(2);
                message.AppendEmptyFrame();
                message.Append(request);
                if (!dealerSocket.TrySendMultipartMessage(timeout, message))
                {
                    _logger.Warn("{Class} : {Method}, Request not sent to [{Address}] within {Timeout}.", nameof(RequestPullSocket), nameof(SendRequest), address, timeout);
                }
            }).Start(poller);
        }

        private void DealerSocket_ReceiveReady(object sender, NetMQSocketEventArgs e)
        {
            NetMQMessage message = null;
            while (e.Socket.TryReceiveMultipartMessage(ref message))
            {
                try
                {
                    DataReceived?.Invoke(this, message.Skip(1).SelectMany(x => x.Buffer).ToArray());
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
            }
        }

        public void Dispose()
        {
            poller?.Dispose();
            dealerSocket?.Dispose();
        }
    }
}
