using System.Dynamic;
using Client.Communication.EndPoints;
using Client.Communication.Interfaces;

namespace Client.Communication;

/// <summary>
/// The server links whose connection state the main bar shows, each the end point it stands for
/// under the name EnvironmentManager registers: quotes the level-1 market-data end point, locates
/// the locate end point, trading the booth's order end point that order entry sends through
/// (registered under the booth's VtID; the first one, where the config names several). A link
/// whose end point is not registered has no communicator (null).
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

    public Communicator GetCommunicator(KnownComm comm) =>
        (comm == KnownComm.ServerTrdCommunicator ? EndPointManager.Instance.EndPoints.OfType<OrderExecEndPoint<ExpandoObject>>().FirstOrDefault()
            : EndPointNames.TryGetValue(comm, out var name) ? EndPointManager.Instance.GetEndPoint(name) : null) is IServerState state ? new Communicator(state) : null;

    public class Communicator
    {
        public Communicator(IServerState state) => EndPointStateObservable = state.ConnectionState;

        public IObservable<EndPointState> EndPointStateObservable { get; }
    }
}
