namespace Client.Global.Utilities;

/// <summary>
/// Event types of the locate stream, with the numbers of the query streams' snapshot (1) and
/// update (3) events.
/// </summary>
public enum MktEvents
{
    LOCATE_SNAPSHOT = 1,
    LOCATE_UPDATE = 3
}
