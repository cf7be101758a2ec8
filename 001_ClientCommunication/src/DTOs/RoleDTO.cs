/*
 * Protobuf-net contract for a role with a Value string, SeekInfo and ID, plus nested
 * PositionOperationsDTO and WindowRoleDTO objects that are encoded as sub-messages and left out
 * when null.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class RoleDTO
    {
        [ProtoMember(1)]
        public long SeekInfo { get; set; }
        [ProtoMember(2)]
        public string Value { get; set; }
        [ProtoMember(3)]
        public PositionOperationsDTO PositionOperations { get; set; }
        [ProtoMember(4)]
        public WindowRoleDTO WindowRole { get; set; }
        [ProtoMember(5)]
        public string ID { get; set; }
    }
}
