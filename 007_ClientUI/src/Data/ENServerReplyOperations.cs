namespace Client.UI.Data
{
    /// <summary>
    /// Checks or requests a server reply refers to, such as ETB, restricted symbol, limit or
    /// locate.
    /// </summary>
    public enum ENServerReplyOperations
    {
        OPERATION_NONE = 0,
        OPERATION_ETB_VALIDATION,
        OPERATION_RESTRICTED_SYMBOL_VALIDATION,
        OPERATION_LIMIT_VALIDATION,
        OPERATION_LOCATE_QUOTE,
        OPERATION_LOCATE
    }
}
