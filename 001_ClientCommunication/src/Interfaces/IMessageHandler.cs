/*
 * Turns a request plus a byte-array identity into a response.
 */
namespace Client.Communication.Interfaces;

public interface IMessageHandler<in TRequest, out TResponse>
{
    TResponse ProcessMessage(TRequest request, byte[] identity);
}
