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
    Disconnected
}
