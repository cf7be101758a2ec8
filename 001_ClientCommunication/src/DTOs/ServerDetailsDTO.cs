/*
 * Protobuf-net contract pairing a ServerID with a ServerName, plus SeekInfo and ID, each bound to
 * a fixed ProtoMember tag.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class ServerDetailsDTO
    {
        [ProtoMember(1)]
        public string ServerID { get; set; }
        [ProtoMember(2)]
        public string ServerName { get; set; }
        [ProtoMember(3)]
        public long SeekInfo { get; set; }
        [ProtoMember(4)]
        public string ID { get; set; }
    }
}
