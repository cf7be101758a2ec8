namespace Client.UI.Data
{
    /// <summary>
    /// Order request message types stored as the char codes of 'D', 'F' and 'G'.
    /// </summary>
    public enum ENMsgType
    {
        OrderCreationRequest = 'D',
        OrderCancellationRequest = 'F',
        OrderModificationRequest = 'G'
    }
}
