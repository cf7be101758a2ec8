using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using NetMQ;
using NLog;

namespace Client.Communication.Sockets
{
    /// <summary>
    /// TPC client Socket to send message to the TCP Server
    /// </summary>
    public class StreamRequestSocket
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        private readonly string address;
        private IPEndPoint remoteEP;
        private IPAddress ipAddress;
        /// <summary>
        /// Milliseconds, used for the connect wait and for send and receive timeouts;
        /// TimeSpan.FromMinutes(1) becomes 60000.
        /// </summary>
        private int timeout;

        /// <summary>
        /// Writer for TCP Socket Client
        /// </summary>
        /// <param name="address">Ex: tcp://0.0.0.0:7778</param>
        /// Tmeout is in milliseconds
        /// variable type converted from TimeSpan to Int32(int) in milliseconds
        /// <param name="timeout">Timespan.fromminutes(1)</param>
        public StreamRequestSocket(string address, TimeSpan timeout)
        {
            // Any parse failure is only logged, leaving ipAddress and remoteEP null; Send then
            // fails inside its outer catch and returns null.
            try
            {
                this.timeout = (int)timeout.TotalMilliseconds;
                this.address = address;
                int delimiterIndex = this.address.IndexOf("://", StringComparison.Ordinal);
                string scheme = this.address.Substring(0, delimiterIndex);
                string strPart1 = this.address.Substring(delimiterIndex + "://".Length);

                if (scheme != "tcp")
                {
                    throw new InvalidOperationException("Only support TCP Connection");
                }

                // The last colon is used so colons inside an IPv6 host stay in the host:
                // "[::1]:7778" splits into "[::1]" and "7778", and the brackets are then stripped.
                int index = strPart1.LastIndexOf(':');
                if (index < 0)
                {
                    throw new InvalidException(
                        $"TcpAddress.Resolve, delimiter ({index}) must be non-negative.");
                }

                string host = strPart1.Substring(0, index);
                string portText = strPart1.Substring(index + 1);

                if (host.Length >= 2 && host[0] == '[' && host[host.Length - 1] == ']')
                {
                    host = host.Substring(1, host.Length - 2);
                }

                int port;
                // "*" and "0" both give port 0; any other text must parse to a nonzero integer,
                // and non-numeric text makes Convert throw a FormatException.
                if (portText == "*" || portText == "0")
                {
                    port = 0;
                }
                else
                {
                    port = Convert.ToInt32(portText);
                    if (port == 0)
                    {
                        throw new InvalidException($"TcpAddress.Resolve, port ({portText}) must be a valid nonzero integer.");
                    }
                }

                // "*" maps to the wildcard address, a literal address is parsed directly, and any
                // other name is resolved by DNS, keeping the first IPv4 address.
                if (host == "*")
                {
                    ipAddress = IPAddress.Any;
                }
                else if (!IPAddress.TryParse(host, out ipAddress))
                {
                    IPAddress[] hostEntry = Dns.GetHostEntry(host).AddressList;
                    ipAddress = hostEntry.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);

                    if (ipAddress == null)
                    {
                        throw new InvalidException($"TcpAddress.Resolve, unable to find an IP address for {this.address}");
                    }
                }
                remoteEP = new IPEndPoint(ipAddress, port);
            }
            catch(InvalidOperationException ios)
            {
                _logger.Error(ios, ios.Message);
            }
            catch(InvalidException ie)
            {
                _logger.Error(ie, ie.Message);
            }
            catch(Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// To send message to the TCP Server
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public byte[] Send(byte[] request)
        {
            List<byte> reply = new List<byte>();
            int read = 0;

            try
            {
                // The socket is disposed at the end of the call, so each Send uses a new
                // connection.
                using (Socket socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.ReceiveTimeout = timeout;
                    socket.SendTimeout = timeout;

                    try
                    {
                        //Connect the socket 
                        IAsyncResult result = socket.BeginConnect(remoteEP, null, null);

                        // If the connect does not finish within timeout milliseconds, null is
                        // returned and the using block disposes the socket.
                        if (result.AsyncWaitHandle.WaitOne(timeout))
                        {
                            socket.EndConnect(result);
                        }
                        else
                        {
                            return null;
                        }

                        _logger.Info("{Class} : {Method}, Socket connected to {RemoteEndPoint}.", "StreamRequestSocket", "Send", socket.RemoteEndPoint);
                        // sending the scan request
                        socket.Send(request);

                        // receiving the response 
                        byte[] recvBytes = new byte[1024];
                        //Blocks until there is an error or a Response from the server
                        while ((read = socket.Receive(recvBytes, 0, 1024, SocketFlags.None)) > 0)
                        {
                            // Reads in 1024-byte steps: a 2500-byte reply already buffered arrives
                            // as 1024, 1024 and 452 bytes, stopping when Available is 0; a 0 from
                            // Receive means the server closed.
                            reply.AddRange(recvBytes.Take(read));
                            // The server may keep the connection open after its reply, so reading
                            // stops once no more bytes are waiting.
                            if (socket.Available == 0)
                                break;
                        }

                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                    }
                    catch(ArgumentNullException ex)
                    {
                        _logger.Error(ex, ex.Message);
                        // read = -1 marks failure; bytes already collected are still returned.
                        read = -1;
                    }
                    catch(SocketException ex)
                    {
                        _logger.Error(ex, ex.Message);
                        read = -1;
                    }
                    catch(Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                        read = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                read = -1;
            }

            // Null only when an error occurred and nothing was received; a reply cut short by an
            // error is returned as is, and a call that got no reply returns an empty array.
            if (read == -1 && reply.Count == 0)
            {
                return null;
            }

            return reply.ToArray();
        }
    }
}
