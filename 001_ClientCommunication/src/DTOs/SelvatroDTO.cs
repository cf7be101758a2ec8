/*
 * Holds a Name and Value with SeekInfo and ID as a four-field protobuf-net message. Changing a
 * ProtoMember number here breaks peers that still use the old number.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class SelvatroDTO
{
    [ProtoMember(1)] public string Name { get; set; } = null!;

    [ProtoMember(2)] public string Value { get; set; } = null!;

    [ProtoMember(3)] public long SeekInfo { get; set; }

    [ProtoMember(4)] public string ID { get; set; } = null!;
}
