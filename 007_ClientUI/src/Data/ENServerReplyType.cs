namespace Client.UI.Data
{
    /// <summary>
    /// Kind of server reply: none, warning, question, error, success or info.
    /// </summary>
    public enum ENServerReplyType
    {
        SERVER_REPLY_NONE = 0,
        SERVER_REPLY_WARNING,
        SERVER_REPLY_QUESTION,
        SERVER_REPLY_ERROR,
        SERVER_REPLY_SUCCESS,
        SERVER_REPLY_INFO
    }
}
