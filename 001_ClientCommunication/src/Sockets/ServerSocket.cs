/*
 * Serves one accepted TCP connection: a background thread reads length-prefixed messages and
 * passes each to an IMessageHandler, while optional heartbeat threads send keepalives and close
 * the connection after prolonged silence. OnClientConnected is the entry point, so
 * HeartBeatEnabled and HeartBeatInterval must be set before it runs. The threads share m_socket
 * and the m_ClientConnected flag; clearing the flag ends every loop, and Close clears it and shuts
 * the socket. Send, SendTestRequest and SendHeartBeatData are virtual, and the base heartbeat
 * bodies send nothing, with LOCK_SEND keeping writes from different threads apart.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Client.Communication.Interfaces;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// TCP server socket which runs in its own thread, implement callback in MessageHandler
    /// </summary>
    public class ServerSocket
    {
        #region member_variable
        private readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientCommLogger");
        protected Socket m_socket = null;
        private Thread m_ClientHandlerThread = null;
        private Thread HeartBeatSendingThread = null;
        private Thread HeartBeatDelayThread = null;
        public string m_RemoteEndPoint = "";
        protected bool m_bTestRequestSent = false;
        /// <summary>
        /// Starts true; Close, a dropped read, a negative length or a send timeout clear it, which
        /// ends the read and heartbeat loops and makes Send return -2.
        /// </summary>
        protected bool m_ClientConnected = true;

        /// <summary>
        /// HeartBeatDelayProc measures silence from this time, which starts at construction.
        /// </summary>
        protected DateTime m_LastHearbeatReceivedAt = DateTime.Now;
        private bool m_HeartBeatEnabled = false;
        /// <summary>
        /// In seconds; used as the heartbeat send period and, plus 5 s, as the silence limit.
        /// </summary>
        private int m_HeartBeatInterval = 10;
        /// <summary>
        /// Serializes Send calls so bytes written by the heartbeat thread and other senders do not
        /// interleave on the socket.
        /// </summary>
        private object LOCK_SEND = new object();
        protected IMessageHandler<byte[], byte[]> messageHandler;

        public bool HeartBeatEnabled
        {
            get { return m_HeartBeatEnabled; }
            set { m_HeartBeatEnabled = value; }
        }
        
        public int HeartBeatInterval
        {
            get { return m_HeartBeatInterval; }
            set { m_HeartBeatInterval = value; }
        }

        #endregion

        #region Constructor


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="messageHandler">Interface Callback for Message</param>
        public ServerSocket(IMessageHandler<byte[], byte[]> messageHandler)
        {
            try
            {
                this.messageHandler = (messageHandler != null ? messageHandler : throw new ArgumentNullException("messageHandler"));
            }
            catch(ArgumentNullException ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Stores the accepted socket, sets a 30 s send timeout (a send blocked longer raises
        /// TimedOut, which Send maps to -3), starts the heartbeat threads if enabled, then starts
        /// the read thread and returns at once.
        /// </summary>
        public virtual void OnClientConnected(Socket socket)
        {
            m_socket = socket;
            m_socket.SendTimeout = 30000;
            m_RemoteEndPoint = m_socket.RemoteEndPoint.ToString();

            if (m_HeartBeatEnabled)
            {
                StartHeartBeatThread();
            }

            m_ClientHandlerThread = new Thread(new ThreadStart(Service));
            m_ClientHandlerThread.Name = "ServiceThread for " + m_RemoteEndPoint;
            m_ClientHandlerThread.IsBackground = true;
            m_ClientHandlerThread.Start();
        }

        /// <summary>
        /// Reads messages framed as a 4-byte length followed by that many payload bytes, looping
        /// until the connection ends and then closing the socket.
        /// </summary>
        protected virtual void Service()
        {
            byte[] len = new byte[4];
            int ret = 0;
            int dataReceived = 0;

            try
            {
                while (m_ClientConnected)
                {
                    int lenRead = 0;
                    // Receive can return fewer bytes than asked, so the header is gathered until
                    // all 4 bytes arrive or a receive returns 0 because the peer closed.
                    while (lenRead < 4 && (ret = m_socket.Receive(len, lenRead, 4 - lenRead, SocketFlags.None)) > 0)
                    {
                        lenRead += ret;
                    }
                    // ret is positive only when the last header read succeeded, which means all 4
                    // length bytes were read.
                    if (ret > 0)
                    {
                        int MessageRead = 0;
                        ret = 0;

                        // BitConverter uses the host's byte order; on a little-endian host the
                        // bytes 10 00 00 00 give a length of 16.
                        dataReceived = BitConverter.ToInt32(len, 0);
                        // A zero length passes this check: the chunk is empty, the read loop is
                        // skipped and an empty array goes to DataReceived.
                        if (dataReceived < 0)
                        {
                            _logger.Info("{Class} : {Method}, Invalid message length {Length}.", "ServerSocket", "Service", dataReceived);
                            m_ClientConnected = false;
                            break;
                        }

                        byte[] data;
                        using (MemoryStream buffer = new MemoryStream())
                        {
                            // The chunk is capped at 8192 bytes, so a 20000-byte message is read
                            // in pieces of at most 8192, 8192 and 3616 bytes, smaller if the
                            // socket returns less.
                            byte[] chunk = new byte[Math.Min(dataReceived, 8192)];

                            //read message
                            while (MessageRead < dataReceived)
                            {
                                // A 0 return means the peer closed mid-message; the check after
                                // the loop then discards the partial data.
                                if ((ret = m_socket.Receive(chunk, 0, Math.Min(chunk.Length, dataReceived - MessageRead), SocketFlags.None)) == 0)
                                {
                                    m_ClientConnected = false;
                                    break;
                                }
                                buffer.Write(chunk, 0, ret);
                                MessageRead += ret;
                            }

                            data = buffer.ToArray();
                        }

                        // A truncated message ends the outer loop, and Close below still runs.
                        if (MessageRead < dataReceived)
                        {
                            _logger.Info("{Class} : {Method}, Connection dropped.", "ServerSocket", "Service");
                            break;
                        }

                        DataReceived(data);
                    }
                    else if (ret == -1 || ret == 0) // connection dropped
                    {
                        _logger.Info("{Class} : {Method}, Connection dropped.", "ServerSocket", "Service");
                        m_ClientConnected = false;
                        break;
                    }
                }

                // Every loop exit reaches this call, so ordinary disconnects and bad lengths close
                // the socket here.
                Close();
            }
            catch (SocketException ex)
            {
                // Both special codes return without calling Close and leave m_ClientConnected
                // unchanged; every other socket error is logged and closes the connection.
                if (ex.ErrorCode == 10060)
                { // Connection time out.
                    m_socket.Send(Encoding.ASCII.GetBytes("Timeout"));
                    _logger.Error(ex, ex.Message);
                    return;
                }
                else if (ex.ErrorCode == 10004)
                { //A previous call to Close has been made - 10004
                    _logger.Error("{Class} : {Method}, Exception: Close called explicitly {se}.", "ServerSocket", "Service", ex);
                    return;
                }
                else
                {
                    _logger.Error(ex, ex.Message);
                    Close();
                }
            }
            catch (Exception ex)
            {
                // Other exceptions, such as one thrown by the message handler, are only logged;
                // the loop has already ended and Close is not called.
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// Returns the number of bytes sent, -2 when the connection is marked closed or the socket
        /// is disconnected, -3 on a send timeout (which also marks the connection closed) and -1 on
        /// any other socket error.
        /// </summary>
        protected virtual int Send(byte[] data)
        {
            lock (LOCK_SEND)
            {
                try
                {
                    if (!m_ClientConnected || !m_socket.Connected)
                    {
                        return -2;
                    }

                    return m_socket.Send(data);
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        m_ClientConnected = false;
                        _logger.Error("{Class} : {Method}, Exception: Connection timed out: {ex}.", "ServerSocket", "Send", ex);
                        return -3;
                    }
                    else
                    {
                        _logger.Error("{Class} : {Method}, Exception: {ex}.", "ServerSocket", "Send", ex);
                        return -1;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the read thread for each complete payload; the handler is called synchronously,
        /// so the next message is not read until it returns.
        /// </summary>
        protected virtual void DataReceived(byte[] data)
        {
            if (messageHandler == null)
            {
                _logger.Info("{Class} : {Method}, {Data}.", "ServerSocket", "Send", Encoding.UTF8.GetString(data, 0, data.Length));
            }
            //This indicates that the socket is connected and has data for us
            messageHandler.ProcessMessage(data, null);
        }

        /// <summary>
        /// Clears the connection flag first so the loops stop, shuts down both directions only
        /// while still connected, then closes the socket; errors are logged and 0 is returned in
        /// every case.
        /// </summary>
        public virtual int Close()
        {
            try
            {
                m_ClientConnected = false;

                if (m_socket != null)
                {
                    if (m_socket.Connected)
                    {
                        m_socket.Shutdown(SocketShutdown.Both);
                    }

                    m_socket.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return 0;
        }

        #region HeartBeat

        /// <summary>
        /// Both threads are background threads, so they do not keep the process alive.
        /// </summary>
        private void StartHeartBeatThread()
        {
            HeartBeatSendingThread = new Thread(new ThreadStart(HeartBeatProc));
            HeartBeatSendingThread.Name = "HeartBeat Sending Thread for " + m_RemoteEndPoint;
            HeartBeatSendingThread.IsBackground = true;
            HeartBeatSendingThread.Start();

            HeartBeatDelayThread = new Thread(new ThreadStart(HeartBeatDelayProc));
            HeartBeatDelayThread.Name = "HeartBeat Delay Thread for " + m_RemoteEndPoint;
            HeartBeatDelayThread.IsBackground = true;
            HeartBeatDelayThread.Start();
        }

        /// <summary>
        /// Checks every 5 s. With an interval of 10, silence longer than 15 s triggers
        /// SendTestRequest; if the next check, 5 s later, still finds the silence too long, the
        /// connection is closed.
        /// </summary>
        private void HeartBeatDelayProc()
        {
            TimeSpan iTimeSpan;            

            while (m_ClientConnected)
            {
                iTimeSpan = DateTime.Now.Subtract(m_LastHearbeatReceivedAt);

                if (iTimeSpan.TotalSeconds > m_HeartBeatInterval + 5)
                {
                    // The base SendTestRequest sets m_bTestRequestSent; an override that does not
                    // set it keeps sending test requests instead of ever closing.
                    if (!m_bTestRequestSent)
                    {
                        SendTestRequest();
                    }
                    else
                    {
                        Close();
                        break;
                    }
                }

                Thread.Sleep(5000);
            }
        }

        protected virtual int SendTestRequest()
        {
            m_bTestRequestSent = true;

            _logger.Info("{Class} : {Method}, Sent TestRequest to Client [{RemoteEndPoint}].", "ServerSocket", "SendTestRequest", m_RemoteEndPoint);

            return 0;
        }

        /// <summary>
        /// HeartBeatProc calls this once per interval while the connection is up.
        /// </summary>
        protected virtual void SendHeartBeatData()
        {
           //implement this in child class thread
        }

        private void HeartBeatProc()
        {
           // Read once when the thread starts, so a later change to HeartBeatInterval does not
           // alter the send period, and the sleep can delay noticing a cleared flag by up to one
           // interval.
           int sendInterval = m_HeartBeatInterval * 1000;
            
           while (m_ClientConnected)
           {
                if (!m_socket.Connected)
                {
                    break;
                }

                SendHeartBeatData();

                Thread.Sleep(sendInterval);
            }
        }
        #endregion
    }
}
