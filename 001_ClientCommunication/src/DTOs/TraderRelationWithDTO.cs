/*
 * Protobuf-net contract linking a Username to a BoothID, with RecordID, SeekInfo and ID; it is one
 * of the payload types listed on both RequestData and DataItem.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class TraderRelationWithDTO
    {        
        [ProtoMember(1)]
        public string Username { get; set; }
        [ProtoMember(2)]
        public string BoothID { get; set; }
        [ProtoMember(3)]
        public string RecordID { get; set; }
        [ProtoMember(4)]
        public long SeekInfo { get; set; }
        [ProtoMember(5)]
        public string ID { get; set; }
    }
}
