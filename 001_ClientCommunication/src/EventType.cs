namespace Client.Communication;

/// <summary>
/// CurrentState (-1) marks an initial snapshot rather than a change event.
/// </summary>
public enum EventType
{
    CurrentState = -1,
    Created = 0,
    Updated = 1,
    Removed = 2
}
