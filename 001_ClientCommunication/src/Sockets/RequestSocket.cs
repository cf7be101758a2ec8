/*
 * Sends one request over a short-lived NetMQ dealer socket and returns the reply frames joined
 * into one byte array, or null on timeout or on any exception. Each call creates, connects and
 * disposes its own socket, so calls share no connection state; Run and Dispose do nothing.
 */
using System;
using System.Linq;
using NetMQ;
using NetMQ.Sockets;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// Dealer Socket for Sending Request and Listen for the Response
    /// </summary>
    public class RequestSocket
    {
        private readonly string address;
        private readonly TimeSpan timeout; 

        public RequestSocket(string address, TimeSpan timeout)
        {
            this.address = address;
            this.timeout = timeout;
        }

        public void Run()
        { }

        public byte[] SendRequest(byte[] request)
        {
            try
            {
                using (DealerSocket socket = new DealerSocket())
                {
                    socket.Options.ReceiveHighWatermark = 100000;
                    socket.Options.SendHighWatermark = 100000;
                    // Zero linger lets disposal return at once instead of waiting to flush unsent
                    // frames.
                    socket.Options.Linger = TimeSpan.Zero;
                    // A new GUID identity on every call gives each request its own routing id at
                    // the peer.
                    socket.Options.Identity = System.Text.Encoding.ASCII.GetBytes(Guid.NewGuid().ToString());
                    socket.Connect(address);

                    // The empty frame ahead of the payload is the delimiter a REQ socket would
                    // add, so router and reply peers see the usual envelope.
                    socket.SendMoreFrameEmpty().SendFrame(request);

                    NetMQMessage message = new NetMQMessage(4);
                    if (socket.TryReceiveMultipartMessage(timeout, ref message, 4))
                    {
                        // Frame boundaries are lost here: the bytes of every received frame are
                        // appended in order, and the empty delimiter frame adds nothing.
                        return message.SelectMany(x => x.Buffer).ToArray();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        { }
        #endregion
    }
}
