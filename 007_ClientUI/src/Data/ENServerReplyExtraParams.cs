namespace Client.UI.Data
{
    /// <summary>
    /// Keys for extra values in a server reply; the only key is quantity, with value 1.
    /// </summary>
    public enum ENServerReplyExtraParams
    {
        EXTRA_PARAM_QTY = 1
    }
}
