namespace Client.UI.Data
{
    /// <summary>
    /// Numbered fields of a server reply, counting upward from 1 to 5.
    /// </summary>
    public enum ENServerReplyFields
    {
        SERVER_REPLY_TYPE = 1,
        SERVER_REPLY_ON_OPERATION,
        SERVER_REPLY_MESSAGE,
        SERVER_REPLY_EXTRA_PARAMS,
        SERVER_REPLY_VALUE_TO_VALIDATE,
    }
}
