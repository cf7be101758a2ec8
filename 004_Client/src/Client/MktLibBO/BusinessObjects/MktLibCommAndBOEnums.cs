using Client.Global.Enums;

namespace Client.MktLibBO.BusinessObjects
{
    /// <summary>
    /// Message keys of the option market-data endpoints. Requests use the same keys as the equity
    /// ones (1 subscribe, 3 stop, 4 symbol query); replies carry protocol field numbers.
    /// </summary>
    public static class MktLibCommAndBOEnums
    {
        public enum CFERequestCommand
        {
            GetL1Quote = 1,
            StopL1Quote = 3
        }

        public enum CFEQueryCommand
        {
            L1QueryData = 4
        }

        /// <summary>
        /// The symbol query answers with the feed symbol under the Symbol field.
        /// </summary>
        public enum EncoderRequestQueryKeys
        {
            L1QueryResponse = FlexBufferProtocolField.Symbol
        }

        public enum CFEEncoderRequestCommand
        {
            Invalid = 0
        }
    }
}
