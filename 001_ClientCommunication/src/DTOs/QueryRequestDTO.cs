/*
 * Protobuf-net contract for a query request with token, key, query, predicate and cache strings,
 * an integer RequestType and a Data payload; because Data is the abstract RequestData, the
 * concrete RequestData<T> travels through that class's ProtoInclude tags.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class QueryRequestDTO
    {
        [ProtoMember(1)]
        public string JWTToken { get; set; }
        [ProtoMember(2)]
        public string QueryKey { get; set; }
        [ProtoMember(3)]
        public string Query { get; set; }
        [ProtoMember(4)]
        public string Predicate { get; set; }
        [ProtoMember(5)]
        public string Cache { get; set; }
        [ProtoMember(6)]
        public int RequestType { get; set; }
        [ProtoMember(7)]
        public RequestData Data { get; set; }
        [ProtoMember(8)]
        public string Key { get; set; }
    }
}
