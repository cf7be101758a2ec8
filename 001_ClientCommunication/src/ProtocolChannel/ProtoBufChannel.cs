/*
 * Adapts protobuf-net's Serializer to IProtocolChannel through a single lazily created instance.
 * Byte arrays are read from and written to a MemoryStream, while the text-based Deserialize
 * overloads always throw.
 */
using Client.Communication.Interfaces;
using ProtoBuf;
using System;
using System.IO;

namespace Client.Communication.ProtocolChannel
{
    public class ProtoBufChannel : IProtocolChannel
    {
        private static ProtoBufChannel protoBufChannel;
        private static readonly object _lock = new();
        /// <summary>
        /// Double-checked locking makes concurrent first calls share one instance.
        /// </summary>
        public static ProtoBufChannel Instance
        {
            get
            {
                if (protoBufChannel == null)
                {
                    lock (_lock)
                    {
                        if (protoBufChannel == null)
                        {
                            protoBufChannel = new ProtoBufChannel();
                        }
                    }
                }
                return protoBufChannel;
            }
        }
        public string ChannelName { get; set; }
        private ProtoBufChannel()
        {
        }

        public T Deserialize<T>(TextReader reader)
        {
            throw new Exception();
        }

        public T Deserialize<T>(string response)
        {
            throw new Exception();
        }
        /// <summary>
        /// The whole array is treated as one protobuf message of type T.
        /// </summary>
        public T Deserialize<T>(byte[] responseBytes)
        {
            using (var stream = new MemoryStream(responseBytes))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }
        public byte[] Serialize<T>(T request)
        {
            using (var stream = new MemoryStream())
            {
                try
                {
                    Serializer.Serialize(stream, request);
                    return stream.ToArray();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}
