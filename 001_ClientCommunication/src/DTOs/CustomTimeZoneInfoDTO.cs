/*
 * Describes a time zone as a protobuf-net message. It gives a Value with short and long display
 * names, a separate WindowsValue, and an ID and SeekInfo.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class CustomTimeZoneInfoDTO
{
    [ProtoMember(1)] public string Value { get; set; } = null!;
    [ProtoMember(2)] public string ShortName { get; set; } = null!;
    [ProtoMember(3)] public string LongName { get; set; } = null!;
    [ProtoMember(4)] public string WindowsValue { get; set; } = null!;
    [ProtoMember(5)] public long SeekInfo { get; set; }
    [ProtoMember(6)] public string ID { get; set; } = null!;
}
