/*
 * Connection callbacks: connect and message events carry the socket, while disconnect carries only
 * the identifier.
 */
namespace Client.Communication.Sockets;

public interface IConnCallback
{
    void OnConnected(string firmID, StreamClientSocket connection);

    void OnDisconnected(string firmID);

    void OnMessageReceived(string message, StreamClientSocket connection);
}
