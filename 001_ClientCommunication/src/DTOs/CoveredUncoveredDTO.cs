using ProtoBuf;

namespace Client.Communication.DTOs;

/// <summary>
/// Same layout as SelvatroDTO, but a separate contract; edits do not carry over.
/// </summary>
[ProtoContract]
public class CoveredUncoveredDTO
{
    [ProtoMember(1)] public string Name { get; set; } = null!;

    [ProtoMember(2)] public string Value { get; set; } = null!;

    [ProtoMember(3)] public long SeekInfo { get; set; }

    [ProtoMember(4)] public string ID { get; set; } = null!;
}
