/*
 * Service side: a protocol channel plus sending a message to a client identified by bytes.
 */
using Client.Communication.ProtocolChannel;

namespace Client.Communication.Interfaces;

public interface IServiceEndPoint<TRequest>
{
    IProtocolChannel Channel { get; }

    void SendMessageToClient(TRequest message, byte[] identity);
}
