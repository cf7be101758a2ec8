using Client.Global.Enums;
using static Client.MktLibBO.BusinessObjects.MktLibCommAndBOEnums;

namespace Client.MktLibBO
{
    /// <summary>
    /// The option market-data message keys under the names the reports use.
    /// </summary>
    public enum MessageKeys
    {
        // Key 0: the market-data endpoints treat a request under it as a one-time snapshot.
        TRANSACTIONID = 0,
        QUERY_KEY = CFEQueryCommand.L1QueryData,
        SYMBOL = EncoderRequestQueryKeys.L1QueryResponse,
        CLOSE_PRICE = FlexBufferProtocolField.Close
    }
}
