namespace Client.Communication;

/// <summary>
/// Connection states published through the backup manager subjects.
/// </summary>
public enum EndPointState
{
    NotConnected,
    Connecting,
    Connected,
    Reconnecting,
    Disconnected,
    Shutdown,
    Badlink,
    // Names the providers start their state with before the endpoint reports; all mean not
    // connected yet.
    Offline = NotConnected,
    Idle = NotConnected,
    Initializing = NotConnected,
    NotInitialized = NotConnected,
    Closed = NotConnected,
    Down = NotConnected,
    left = NotConnected,
    Off = NotConnected,
    Disconnect = NotConnected,
    CONNECTION_NOT_ESTABLISHED = NotConnected
}
