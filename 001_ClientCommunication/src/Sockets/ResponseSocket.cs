/*
 * Runs a NetMQ router on its own thread that receives multipart requests, passes each request body
 * and sender identity to the request handler, and routes any reply back to that sender. When a
 * disconnect-event wrapper is given, a socket monitor on the same poller records each accepted
 * connection under its remote address. It reports connects and disconnects through the wrapper
 * with that address. Dispose stops the poller loop started by Run and releases the router.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using NetMQ;
using NetMQ.Monitoring;
using NetMQ.Sockets;

using Client.Communication.Interfaces;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// Router Socket for Listening Request and Sending Response to Client
    /// </summary>
    public class ResponseSocket : IDisposable
    {
        private readonly string address;
        private readonly string endPointName;
        private NetMQPoller poller;
        private readonly IMessageHandler<byte[], byte[]> requestHandler;

        /// <summary>
        /// Created with the object, so Dispose can release it even if Run was never called.
        /// </summary>
        private RouterSocket router = new RouterSocket();
        public NetMQMonitor mQMonitor;
        private PublisherSocket publisher;
        private NetMqClientDisconnectEventWrapper eventWrapper;
        // Stock NetMQ reports no client identity, so each accepted connection is named by its remote address.
        private readonly Dictionary<AsyncIO.AsyncSocket, string> clients = new Dictionary<AsyncIO.AsyncSocket, string>();
        private TimeSpan HeartbeatInterval;
        private TimeSpan HeartbeatTimeout;

        public ResponseSocket(string address, string endPointName, IMessageHandler<byte[], byte[]> requestHandler, 
                              NetMqClientDisconnectEventWrapper eventWrapper, TimeSpan HeartbeatInterval, 
                              TimeSpan HeartbeatTimeout)
        {
            this.address = address;
            this.requestHandler = requestHandler;
            this.address = address;
            this.HeartbeatInterval = HeartbeatInterval;
            this.HeartbeatTimeout = HeartbeatTimeout;
            this.eventWrapper = eventWrapper;
            this.endPointName = endPointName;
        }

        /// <summary>
        /// Bind and setup happen on the new thread, so a bind failure is thrown there rather than
        /// to Run's caller; that thread then blocks in poller.Run until Dispose stops the poller.
        /// </summary>
        public void Run()
        {          
            new Thread(() =>
                {
                    router.Bind(address);
                    // With handover, a new connection that presents an identity already in use
                    // takes over that identity from the old connection.
                    router.Options.RouterHandover = true;
                    router.Options.HeartbeatInterval = HeartbeatInterval;
                    router.Options.HeartbeatTimeout = HeartbeatTimeout;
                    router.ReceiveReady += OnRequestMessage;
                    this.poller = new NetMQPoller {router};

                    if (this.eventWrapper != null)
                    {
                        this.mQMonitor = new NetMQMonitor(this.router, $"inproc://"+this.endPointName+".inproc", SocketEvents.Disconnected | SocketEvents.Accepted); 
                        this.mQMonitor.Disconnected += (sender, e) =>
                        {
                            // Remove yields null when no Accepted entry was stored, as when the
                            // remote endpoint could not be read on accept.
                            this.eventWrapper.FireClientDisconnectEvent(this, clients.Remove(e.Socket, out var identity) ? identity : null);
                        };
                        this.mQMonitor.Accepted += (sender, e) =>
                        {
                            string identity;
                            try
                            {
                                identity = e.Socket.RemoteEndPoint.ToString();
                            }
                            catch (ObjectDisposedException)
                            {
                                // The client has already gone again, and its Disconnected event follows.
                                return;
                            }
                            // The assignment stores the address and also passes it to the connect
                            // event.
                            this.eventWrapper.FireClientConnectEvent(this, clients[e.Socket] = identity);
                        };
                        // Both monitor handlers then run on the poller thread, so the clients
                        // dictionary is only touched from that one thread.
                        this.mQMonitor.AttachToPoller(poller);
                    }
                    poller.Run();
                }).Start();
        }

        private void OnRequestMessage(object sender, NetMQSocketEventArgs e)
        {
            // 1st Part of the request message is Identity and 2 part is request Message.
            NetMQMessage request = e.Socket.ReceiveMultipartMessage(4); 
            // Skipping the identity frame and joining the rest: frames [id, empty, "ab"] give body
            // "ab", since the empty delimiter adds no bytes.
            IEnumerable<byte> body = request.Skip(1).SelectMany(x => x.Buffer);

            // A null response from the handler means SendResponse sends nothing.
            byte[] response = requestHandler.ProcessMessage(body.ToArray(), request.First.Buffer);
            SendResponse(response, request.First.Buffer);
        }

        public void SendResponse(byte[] response, byte[] identity)
        {
            if (response != null)
            {
                // The router reads the first frame as the destination identity; the empty frame
                // restores the delimiter dropped when the body was joined.
                router.SendMoreFrame(identity).SendMoreFrameEmpty().SendFrame(response);
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            // The loop is stopped before the poller and router are disposed.
            poller?.Stop();
            poller?.Dispose();
            router?.Dispose();
        }
        #endregion
    }
}
