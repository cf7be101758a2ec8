using Client.Communication.Interfaces;

namespace Client.Communication;

/// <summary>
/// The server links whose connection state the main bar shows, each the end point it stands for
/// under the name EnvironmentManager registers: quotes the level-1 market-data end point, locates
/// the locate end point, trading the order end point named by the caller, which the main bar looks
/// up as the server clock does: the logged-in booth's VtID. A link whose end point is not
/// registered has no communicator (null).
/// </summary>
public class CommunicationManager
{
    public enum KnownComm
    {
        ServerTrdCommunicator,
        ServerChnCommunicator,
        ServerLocateCommunicator
    }

    private static readonly Dictionary<KnownComm, string> EndPointNames = new()
    {
        [KnownComm.ServerChnCommunicator] = "MktEndPoint",
        [KnownComm.ServerLocateCommunicator] = "LocateEndPointDTO"
    };

    public static CommunicationManager Instance { get; } = new CommunicationManager();

    public Communicator GetCommunicator(KnownComm comm, string orderEndPointName = "") =>
        (comm == KnownComm.ServerTrdCommunicator ? EndPointManager.Instance.GetEndPoint(orderEndPointName ?? "")
            : EndPointNames.TryGetValue(comm, out var name) ? EndPointManager.Instance.GetEndPoint(name) : null) is IServerState state ? new Communicator(state) : null;

    public class Communicator
    {
        public Communicator(IServerState state) => EndPointStateObservable = state.ConnectionState;

        public IObservable<EndPointState> EndPointStateObservable { get; }
    }
}
