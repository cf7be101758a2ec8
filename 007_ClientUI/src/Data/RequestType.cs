namespace Client.UI.Data
{
    /// <summary>
    /// Query request kinds as the subscriber end points read them: a snapshot, a snapshot with
    /// updates, or an unsubscribe.
    /// </summary>
    public enum RequestType
    {
        OneTime = 1,
        Continuos = 2,
        Unsubscribe = 4
    }
}
