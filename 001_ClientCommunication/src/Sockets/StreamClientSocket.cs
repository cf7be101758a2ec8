/*
 * Keeps a TCP client connected to one server and turns the server's newline-terminated text into
 * callbacks. Init starts three background threads: one connects, reconnecting after 5 s pauses,
 * and reads lines into a shared queue; one drains that queue into IConnCallback.OnMessageReceived;
 * and one sends a heartbeat every 30 s, closing the client when that send fails so the reader ends
 * and a reconnect follows. m_Shutdown stops all three, and Close sets it, closes the client and
 * joins them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime;

namespace Client.Communication.Sockets
{
    public class StreamClientSocket : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// Cleared by Init and set by Close; every thread loop exits once it is true.
        /// </summary>
        bool m_Shutdown = false;
        string m_FirmID = string.Empty;
        IConnCallback m_ConnCallback = null;
        IPEndPoint m_IPEndPoint = null;
        TcpClient m_TcpClient = null;
        /// <summary>
        /// Serializes Send calls so concurrent callers do not interleave bytes on the stream.
        /// </summary>
        private object m_lockTcpClient = null;

        /// <summary>
        /// The messages queue for processing
        /// </summary>
        SynchQueue<string> m_MsgsQueue;

        /// <summary>
        /// Thread for single connection to the Server
        /// </summary>
        Thread m_ConnectionThread;

        /// <summary>
        /// Thread working on the message queue 
        /// </summary>
        Thread m_ProcessingThread;

        Thread m_HeartBeatThread;

        #endregion

        #region Constructors

        /// <summary>
        /// The threads are only created here; Init starts them.
        /// </summary>
        public StreamClientSocket()
        {
            m_Shutdown = false;
            m_FirmID = string.Empty;
            m_ConnCallback = null;
            m_IPEndPoint = null;
            m_TcpClient = null;
            m_lockTcpClient = new object();

            m_MsgsQueue = new SynchQueue<string>();

            m_ConnectionThread = new Thread(new ThreadStart(ConnectToServer));
            m_ConnectionThread.Name = "ConnectToServer";
            m_ConnectionThread.IsBackground = true;

            m_ProcessingThread = new Thread(new ThreadStart(ProcessMessages));
            m_ProcessingThread.Name = "ProcessMessages";
            m_ProcessingThread.IsBackground = true;

            m_HeartBeatThread = new Thread(new ThreadStart(HeartBeatThread));
            m_HeartBeatThread.Name = "HeartBeatThread";
            m_HeartBeatThread.IsBackground = true;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Call once per instance: a second call would start already-started threads, which
        /// Thread.Start rejects with ThreadStateException. IPAddress.Parse throws on a host name,
        /// so ipAddress must be a literal address.
        /// </summary>
        public void Init(string firmID, string ipAddress, int port, IConnCallback connCallback)
        {
            m_Shutdown = false;
            m_FirmID = firmID;
            m_ConnCallback = connCallback;
            m_IPEndPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
            m_ConnectionThread.Start();
            m_ProcessingThread.Start();
            m_HeartBeatThread.Start();
        }

        /// <summary>
        /// Sends the text as ASCII with no terminator added, so callers supply their own framing;
        /// returns false when not connected or on any exception, including before the first
        /// connection while m_TcpClient is still null.
        /// </summary>
        public bool Send(string message)
        {
            try
            {
                lock (m_lockTcpClient)
                {
                    if (m_TcpClient.Connected)
                    {
                        byte[] messageBuffer = System.Text.Encoding.ASCII.GetBytes(message);
                        m_TcpClient.GetStream().Write(messageBuffer, 0, messageBuffer.Length);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string log = string.Format("For \"{0}\" at \"{1}\" Error sending the message {2}", m_FirmID, m_IPEndPoint.ToString(), message);
            }

            return false;
        }

        /// <summary>
        /// Clearing the callback stops further events from worker threads that check it afterwards.
        /// </summary>
        public void Close()
        {
            m_Shutdown = true;

            m_ConnCallback = null;

            try
            {
                if (m_TcpClient != null)
                {
                    m_TcpClient.Close();
                }
            }
            catch (Exception)
            { }

            // The joins can block: the connection thread may be in a 5 s retry pause and the
            // heartbeat thread in its 30 s sleep, so Close can take up to about 30 s.
            if (m_ConnectionThread.IsAlive)
            {
                m_ConnectionThread.Join();
            }

            if (m_ProcessingThread.IsAlive)
            {
                // The queue is signalled before joining the processing thread, which otherwise
                // sits in m_MsgsQueue.Wait.
                m_MsgsQueue.Signal();
                m_ProcessingThread.Join();
            }

            if (m_HeartBeatThread.IsAlive)
            {
                m_HeartBeatThread.Join();
            }
        }

        /// <summary>
        /// Closing the client makes the reader fail, so the connection thread reconnects after its
        /// 5 s pause; queued but undelivered messages are dropped.
        /// </summary>
        public void Reset()
        {
            try
            {
                if (m_TcpClient != null)
                {
                    m_TcpClient.Close();
                }
            }
            catch (Exception)
            { }

            m_MsgsQueue.Clear();
        }

        #endregion

        #region Thread Procedures

        /// <summary>
        /// Each pass builds a fresh TcpClient; a failed connect retries after 5 s, and a finished
        /// session raises OnDisconnected and pauses 5 s before reconnecting.
        /// </summary>
        private void ConnectToServer()
        {
            while (!m_Shutdown)
            {
                //1. Create a new client.
                try
                {
                    m_TcpClient = new TcpClient();

                    m_TcpClient.Connect(m_IPEndPoint);
                }
                catch (Exception ex)
                {
                    Thread.Sleep(5000);
                    continue;
                }

                try
                {
                    if (m_ConnCallback != null)
                    {
                        // OnConnected runs on this thread before reading starts, so a callback
                        // that blocks delays all incoming data.
                        m_ConnCallback.OnConnected(m_FirmID, this);
                    }

                    ListenToServer();
                }
                catch (Exception)
                {
                    // continue still runs the finally block, so failed sessions also raise
                    // OnDisconnected and pause 5 s.
                    continue;
                }
                finally
                {
                    if (m_ConnCallback != null)
                    {
                        m_ConnCallback.OnDisconnected(m_FirmID);
                    }

                    Thread.Sleep(5000);
                }
            }
        }
        
        private void ListenToServer()
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(m_TcpClient.GetStream());
                while (!m_Shutdown)
                {
                    //see http://msdn.microsoft.com/en-us/library/system.io.streamreader.readline.aspx
                    string message = sr.ReadLine();
                    // ReadLine returns null at end of stream; an empty line from the server is
                    // treated the same way and ends the session.
                    if (string.IsNullOrEmpty(message))
                    {
                        //error? The socket has been closed by the server, break out of the while.
                        break;
                    }

                    // Lines are queued without their terminator, and the processing thread
                    // delivers them in arrival order.
                    m_MsgsQueue.Enqueue(message);
                }
            }
            catch (Exception)
            {
                string log = string.Format("Connection Dropped for the firm \"{0}\" at \"{1}\"", m_FirmID, m_IPEndPoint.ToString());
            }
            finally
            {
                try
                {
                    if (sr != null)
                    {
                        sr.Close();
                    }

                    if (m_TcpClient != null)
                    {
                        m_TcpClient.Close();
                    }
                }
                catch (Exception)
                {
                    string log = string.Format("Error Closing Connections for the firm \"{0}\" at \"{1}\"", m_FirmID, m_IPEndPoint.ToString());
                }
            }
        }

        /// <summary>
        /// Drains every queued message, then waits on the queue; after shutdown, messages still
        /// queued are cleared rather than delivered.
        /// </summary>
        private void ProcessMessages()
        {
            while (!m_Shutdown)
            {
                string message = string.Empty;
                while (!m_Shutdown && m_MsgsQueue.Dequeue(out message))
                {
                    // Null-conditional because Close may clear the callback while messages are
                    // still queued.
                    m_ConnCallback?.OnMessageReceived(message, this);
                }

                if (!m_Shutdown)
                {
                    m_MsgsQueue.Wait(30000);
                }
            }

            m_MsgsQueue.Clear();
        }

        /// <summary>
        /// The first heartbeat goes out 30 s after Init; a failed send closes a still-connected
        /// client so the reader ends and the connection thread reconnects.
        /// </summary>
        private void HeartBeatThread()
        {
            string heartbeat = $"1=HBET{Global.FieldSeparator}171=67{Global.FieldSeparator}{Global.MessageTerminator}";
            var msg = System.Text.Encoding.ASCII.GetBytes(heartbeat);
            while (!m_Shutdown)
            {
                Thread.Sleep(30000);
                if (!Send(heartbeat))
                {
                    try
                    {
                        if (m_TcpClient != null && m_TcpClient.Connected)
                        {
                            m_TcpClient.Close();
                        }
                    }
                    catch (Exception)
                    {}
                }
            }
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            Close();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// False before the first connection attempt, while m_TcpClient is still null.
        /// </summary>
        public bool IsConnected => m_TcpClient?.Connected ?? false;

        #endregion
    }
}
