namespace Client.UI.Data
{
    /// <summary>
    /// What the client does after a server reply: nothing, resend, roll back or fail.
    /// </summary>
    public enum ENActionOnServerReply
    {
        ACTION_NONE = 0,
        ACTION_RESEND_TO_SERVER,
        ACTION_ROLLBACK_OPERATION,
        ACTION_FAILED
    }
}
