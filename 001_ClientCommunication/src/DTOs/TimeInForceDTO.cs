/*
 * Protobuf-net contract holding Name, Value and ShortName strings together with SeekInfo and ID
 * under ProtoMember tags 1 to 5.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class TimeInForceDTO
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(2)]
        public string Value { get; set; }
        [ProtoMember(3)]
        public string ShortName { get; set; }
        [ProtoMember(4)]
        public long SeekInfo { get; set; }
        [ProtoMember(5)]
        public string ID { get; set; }
    }
}
