using System.IO;
using Client.Communication.Interfaces;
using MessagePack;

namespace Client.Communication.ProtocolChannel
{
    /// <summary>
    /// MessagePack with the standard resolver. Requests (Dictionary&lt;uint, string&gt;) go out as
    /// maps, and replies asked for as an enumerable of tag/value pairs are read as the map that
    /// holds them.
    /// </summary>
    public class MessagePackChannel : IProtocolChannel
    {
        private static readonly Lazy<MessagePackChannel> instance = new(() => new MessagePackChannel());

        public static MessagePackChannel Instance => instance.Value;

        public string ChannelName { get; set; }

        private MessagePackChannel()
        {
        }

        public byte[] Serialize<TRequest>(TRequest request)
        {
            return MessagePackSerializer.Serialize(request);
        }

        public T Deserialize<T>(byte[] responseBytes)
        {
            if (typeof(T) == typeof(IEnumerable<KeyValuePair<uint, object>>))
            {
                return (T)(object)MessagePackSerializer.Deserialize<Dictionary<uint, object>>(responseBytes);
            }
            return MessagePackSerializer.Deserialize<T>(responseBytes);
        }

        public T Deserialize<T>(TextReader reader)
        {
            throw new NotSupportedException();
        }

        public T Deserialize<T>(string response)
        {
            throw new NotSupportedException();
        }
    }
}
