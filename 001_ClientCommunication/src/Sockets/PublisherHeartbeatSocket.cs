using System;
using System.Threading.Tasks;
using NetMQ;
using NetMQ.Sockets;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// Publisher side of SubscriberHeartbeatSocket: binds a publisher and sends the "HB" topic
    /// every heartbeat interval, so subscribers can tell a quiet stream from a dead one. Messages
    /// are published from the poller thread, in the order given.
    /// </summary>
    public class PublisherHeartbeatSocket : IDisposable
    {
        private readonly string address;
        private readonly string HeartbeatMessage = "HB";
        private readonly NetMQTimer heartbeatTimer;
        private PublisherSocket publisherSocket;
        private NetMQPoller poller;

        public PublisherHeartbeatSocket(string address, TimeSpan heartbeatInterval)
        {
            this.address = address;
            this.heartbeatTimer = new NetMQTimer(heartbeatInterval);
        }

        /// <summary>
        /// Binds on the calling thread, so a bad address throws here.
        /// </summary>
        public void Run()
        {
            publisherSocket = new PublisherSocket();
            publisherSocket.Bind(address);
            heartbeatTimer.Elapsed += (sender, e) => publisherSocket.SendFrame(HeartbeatMessage);
            poller = new NetMQPoller { heartbeatTimer };
            poller.RunAsync();
        }

        public void Publish(NetMQMessage message)
        {
            new Task(() => publisherSocket.SendMultipartMessage(message)).Start(poller);
        }

        public void Dispose()
        {
            poller?.Dispose();
            publisherSocket?.Dispose();
        }
    }
}
