using System;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// Lets a service hear which client connected to or left its response socket. The identity is
    /// the client's remote address, the same on connect and disconnect.
    /// </summary>
    public class NetMqClientDisconnectEventWrapper
    {
        public event EventHandler<string> ClientConnected;

        public event EventHandler<string> ClientDisconnected;

        public void FireClientConnectEvent(object sender, string identity)
        {
            ClientConnected?.Invoke(sender, identity);
        }

        public void FireClientDisconnectEvent(object sender, string identity)
        {
            ClientDisconnected?.Invoke(sender, identity);
        }
    }
}
