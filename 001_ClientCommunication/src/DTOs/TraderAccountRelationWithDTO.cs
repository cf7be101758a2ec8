/*
 * Protobuf-net contract linking a Username to a BoothID and an Account, with RecordID, SeekInfo
 * and ID; adding Account at tag 3 shifts the tags of the members it shares with
 * TraderRelationWithDTO.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class TraderAccountRelationWithDTO
    {        
        [ProtoMember(1)]
        public string Username { get; set; }
        [ProtoMember(2)]
        public string BoothID { get; set; }
        [ProtoMember(3)]
        public string Account { get; set; }
        [ProtoMember(4)]
        public string RecordID { get; set; }
        [ProtoMember(5)]
        public long SeekInfo { get; set; }
        [ProtoMember(6)]
        public string ID { get; set; }
    }
}
