/*
 * Protobuf-net contract for one lookup entry, carrying Name, Value, ShortDesc and LongDesc strings
 * plus SeekInfo and ID under tags 1 to 6.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class SideDTO
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(2)]
        public string Value { get; set; }
        [ProtoMember(3)]
        public string ShortDesc { get; set; }
        [ProtoMember(4)]
        public string LongDesc { get; set; }
        [ProtoMember(5)]
        public long SeekInfo { get; set; }
        [ProtoMember(6)]
        public string ID { get; set; }
    }
}
