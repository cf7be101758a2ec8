/*
 * Pairs a display Name with a Value, plus an optional ShortName, as a protobuf-net message with
 * its own ID and SeekInfo.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class CommTypeDTO
{
    [ProtoMember(1)] public string Name { get; set; } = null!;

    [ProtoMember(2)] public string Value { get; set; } = null!;

    [ProtoMember(3)] public string? ShortName { get; set; }

    [ProtoMember(4)] public long SeekInfo { get; set; }

    [ProtoMember(5)] public string ID { get; set; } = null!;
}
