using NetMQ;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// Any message on the subscription, heartbeat or data, proves the publisher alive and restarts
    /// the countdown after which the subscriber socket is rebuilt.
    /// </summary>
    public partial class SubscriberHeartbeatSocket
    {
        private void SubscriberSocket_ReceiveReady(object sender, NetMQSocketEventArgs e)
        {
            NetMQMessage message = null;
            while (e.Socket.TryReceiveMultipartMessage(ref message))
            {
                this.heartbeatTimer.EnableAndReset();
            }
        }

        /// <summary>
        /// Ending the actor stops its poller; the actor thread then disposes the subscriber socket.
        /// </summary>
        public void Dispose()
        {
            this.actor.Dispose();
            this.poller?.Dispose();
        }
    }
}
