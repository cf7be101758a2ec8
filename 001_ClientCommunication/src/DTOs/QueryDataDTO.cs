/*
 * Protobuf-net envelope pairing a Provider string and an integer QueryType with a nested
 * QueryRequestDTO, which is encoded as a sub-message under tag 3.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class QueryDataDTO
    {
        [ProtoMember(1)]
        public string Provider { get; set; }
        [ProtoMember(2)]
        public int QueryType { get; set; }
        [ProtoMember(3)]
        public QueryRequestDTO QueryObject { get; set; }
    }
}
