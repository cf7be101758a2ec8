/*
 * Runs a NetMQ subscriber inside an actor whose poller thread owns the socket, subscribing to "HB"
 * plus every topic requested so far. When the heartbeat timer elapses, the subscriber is disposed
 * and a new one is connected with all recorded topics. Subscribe passes topics to the actor
 * through its shim, so the subscriber socket is only touched on the poller thread.
 */
using NetMQ;
using NetMQ.Sockets;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Client.Communication.Sockets
{
    public partial class SubscriberHeartbeatSocket : IDisposable
    {
        private readonly string address;
        private readonly int highWaterMark;
        private readonly string HeartbeatMessage = "HB";
        private readonly NetMQActor actor;
        private NetMQPoller poller;
        private readonly NetMQTimer heartbeatTimer;
        private SubscriberSocket subscriberSocket;
        /// <summary>
        /// Recorded so that each new subscriber created by Connect subscribes to them again.
        /// </summary>
        private readonly List<byte[]> topics = new List<byte[]>();
        /// <summary>
        /// Holds Run back until the constructor has stored the actor, because Connect adds
        /// this.actor to the poller.
        /// </summary>
        private readonly ManualResetEventSlim actorCreated = new ManualResetEventSlim(false);

        public SubscriberHeartbeatSocket(string address, TimeSpan heartbeatInterval, int highWaterMark)
        {
            this.address = address;
            this.highWaterMark = highWaterMark;
            this.heartbeatTimer = new NetMQTimer(heartbeatInterval);
            this.actor = NetMQActor.Create(Run);
            this.actorCreated.Set();
        }

        private void Run(PairSocket shim)
        {
            shim.ReceiveReady += Shim_ReceiveReady;
            this.heartbeatTimer.Elapsed += HeartbeatTimer_Elapsed;

            this.poller = new NetMQPoller { shim, this.heartbeatTimer };

            shim.SignalOK();

            // Without this wait, Connect could read this.actor before NetMQActor.Create has
            // returned it.
            this.actorCreated.Wait();

            Connect();

            this.poller.Run();

            this.subscriberSocket?.Dispose();
        }

        private void Connect()
        {
            // Disabled while the socket is rebuilt and restarted by EnableAndReset, so the next
            // elapse comes a full interval after reconnecting.
            this.heartbeatTimer.Enable = false;

            this.subscriberSocket = new SubscriberSocket();
            this.subscriberSocket.Options.ReceiveHighWatermark = this.highWaterMark;
            this.subscriberSocket.Connect(this.address);
            this.subscriberSocket.Subscribe(this.HeartbeatMessage);
            foreach (byte[] topic in this.topics)
            {
                this.subscriberSocket.Subscribe(topic);
            }
            this.subscriberSocket.ReceiveReady += SubscriberSocket_ReceiveReady;
            this.poller.Add(this.subscriberSocket);
            this.poller.Add(this.actor);

            this.heartbeatTimer.EnableAndReset();
        }

        private void HeartbeatTimer_Elapsed(object sender, NetMQTimerEventArgs e)
        {
            // dispose and create a new one
            this.poller.Remove(this.actor);
            this.poller.Remove(this.subscriberSocket);
            // Zero linger lets disposal drop pending messages instead of waiting.
            this.subscriberSocket.Options.Linger = TimeSpan.Zero;
            this.subscriberSocket.Dispose();
            this.subscriberSocket = null;

            // create new poller and connect
            Connect();
        }

        private void Shim_ReceiveReady(object sender, NetMQSocketEventArgs e)
        {
            string command = e.Socket.ReceiveFrameString();

            // Subscribe sends an empty frame first, so any command other than the end-shim message
            // is followed by the topic message, whose first frame alone becomes the topic.
            if (command == NetMQActor.EndShimMessage)
            {
                this.poller.Stop();
            }
            else
            {
                NetMQMessage subscribeMessage = e.Socket.ReceiveMultipartMessage();

                this.topics.Add(subscribeMessage.First.Buffer);
                this.subscriberSocket?.Subscribe(subscribeMessage.First.Buffer);
            }
        }

        public void Subscribe(NetMQMessage topic)
        {
            this.actor.SendMoreFrameEmpty().SendMultipartMessage(topic);
        }
    }
}
