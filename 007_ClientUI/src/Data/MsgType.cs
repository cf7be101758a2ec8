namespace Client.UI.Data
{
    /// <summary>
    /// Message type codes as one-character strings. NEWORDER, CANCELREPLACEREQUEST and
    /// ORDERCANCELREQUEST use the same letters as the char values in ENMsgType.
    /// </summary>
    public struct MsgType
    {
        public const string LOGON = "A";
        public const string LOGOUT = "5";
        public const string REJECT = "3";
        public const string NEWORDER = "D";
        public const string EXECUTIONREPORT = "8";
        public const string CANCELREPLACEREQUEST = "G";
        public const string ORDERCANCELREQUEST = "F";
        public const string ORDERCANCELREJECT = "9";
    }
}
