/*
 * Serializer contract: request to bytes, and back from bytes, a TextReader or a string.
 */
using System.IO;

namespace Client.Communication.Interfaces;

public interface IProtocolChannel
{
    string ChannelName { get; set; }

    byte[] Serialize<TRequest>(TRequest request);

    T Deserialize<T>(byte[] responseBytes);

    T Deserialize<T>(TextReader reader);

    T Deserialize<T>(string response);
}
