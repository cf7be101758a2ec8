using Client.Communication.Interfaces;

namespace Client.Communication;

/// <summary>
/// The server links whose connection state the main bar shows, each the end point registered
/// under the link's name; a link without such an end point has no communicator (null).
/// </summary>
public class CommunicationManager
{
    public enum KnownComm
    {
        ServerTrdCommunicator,
        ServerChnCommunicator,
        ServerLocateCommunicator
    }

    public static CommunicationManager Instance { get; } = new CommunicationManager();

    public Communicator GetCommunicator(KnownComm comm) =>
        EndPointManager.Instance.GetEndPoint(comm.ToString()) is IServerState state ? new Communicator(state) : null;

    public class Communicator
    {
        public Communicator(IServerState state) => EndPointStateObservable = state.ConnectionState;

        public IObservable<EndPointState> EndPointStateObservable { get; }
    }
}
