namespace Client.Communication.ProtocolChannel
{
    /// <summary>
    /// On a message class: how the length is computed and where it goes. FieldName names the
    /// member that receives it when it is kept in the header or the body.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class OEChannelLengthTagAttribute : Attribute
    {
        public LengthOf LengthOf { get; set; }

        public LengthLocation LengthLocation { get; set; }

        public IncludeLengthBytes IncludeLengthBytes { get; set; }

        public string FieldName { get; set; }
    }

    /// <summary>
    /// A fixed header field, written in Sequence order (from 1). ArraySize fixes the length of
    /// char[] and byte[] fields; 0 means none.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OEChannelHeaderAttribute : Attribute
    {
        public int Sequence { get; set; }

        public int ArraySize { get; set; }
    }

    /// <summary>
    /// A body field, written as [tag][type][value].
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OEChannelPropertyTagAttribute : Attribute
    {
        public int Tag { get; set; }
    }
}
