namespace Client.UI.Data
{
    /// <summary>
    /// Header tags of the order messages: a new order is 68 ('D'), a control message such as a
    /// replace is 510 with the action in the sub tag (71, 'G', for a replace).
    /// </summary>
    public static class MessageTag
    {
        public const int CreateComplexOrder = 68;
        public const int OrderControlComplex = 510;
    }

    public static class SubMessageTag
    {
        public const int None = 0;
        public const int ReplaceComplexOrder = 71;
    }

    /// <summary>
    /// Message kinds of the chart's order calls, sent as their char codes.
    /// </summary>
    public enum ENMessageType
    {
        Order = 'D'
    }

    public enum ENSubMessageType
    {
        PlaceOrder = 0
    }
}
