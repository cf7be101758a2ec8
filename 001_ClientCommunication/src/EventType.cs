namespace Client.Communication;

/// <summary>
/// CurrentState (-1) marks an initial snapshot rather than a change event.
/// </summary>
public enum EventType
{
    CurrentState = -1,
    Created = 0,
    Updated = 1,
    Removed = 2,
    // Event codes of the query streams, as the providers compare them: 1 is a full snapshot,
    // 2 an insert, 3 an update, 5 a removal and 9 the end of the query (PositionsProvider,
    // OrderProvider).
    CompleteData = 1,
    Insert = 2,
    Update = 3,
    Delete = 5,
    ILEvent = 6,
    EndOfInitial = 7,
    Completed = 9,
    Progress = 10,
    Error = 11,
    Fatal = 12
}
