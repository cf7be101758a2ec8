namespace Client.UI.Data
{
    /// <summary>
    /// The order server's reply, split into its numbered fields by UIHelper.ProcessServerResponse.
    /// </summary>
    public class ServerResponse
    {
        public ENServerReplyType ReplyType { get; set; }
        public ENServerReplyOperations Operation { get; set; }
        public string Message { get; set; }
        public bool ExtraParamsAvailable { get; set; }
        public string ExtraParams { get; set; }
    }
}
