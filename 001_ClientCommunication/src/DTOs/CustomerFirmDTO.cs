/*
 * Holds a named customer firm Value with its ID and SeekInfo, using the same four fields and
 * numbers as SelvatroDTO.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class CustomerFirmDTO
{
    [ProtoMember(1)] public string Name { get; set; } = null!;

    [ProtoMember(2)] public string Value { get; set; } = null!;

    [ProtoMember(3)] public long SeekInfo { get; set; }

    [ProtoMember(4)] public string ID { get; set; } = null!;
}
