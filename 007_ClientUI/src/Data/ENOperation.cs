namespace Client.UI.Data
{
    /// <summary>
    /// Result of an operation on a collection item; FAILURE is zero and so is the default.
    /// </summary>
    public enum ENOperation
    {
        FAILURE,
        ADDED,
        UPDATED,
        REMOVED,
    }
}
