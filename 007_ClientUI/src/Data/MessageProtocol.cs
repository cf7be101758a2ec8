using Client.Global.Extensions;

namespace Client.UI.Data
{
    /// <summary>
    /// Header of the order-control messages (cancel, replace): tag 510 with the FIX message type
    /// as sub tag, like the manual cancel that writes its own 510/572.
    /// </summary>
    public static class MessageProtocol
    {
        public static void GetHeaderTags(ref IDictionary<string, object> orderData, string msgType)
        {
            orderData.AddOrUpdate("MessageTag", (short)510);
            orderData.AddOrUpdate("MsgType", 510);
            orderData.AddOrUpdate("SubMessageTag", (short)msgType[0]);
            orderData.AddOrUpdate("ByteOrder", '\u0001');
            orderData.AddOrUpdate("BoothIdent", 'B');
        }
    }
}
