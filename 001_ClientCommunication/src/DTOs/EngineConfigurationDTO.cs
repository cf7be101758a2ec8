/*
 * Carries an SQL connection string and an optional VtID under an ID, as a protobuf-net message.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class EngineConfigurationDTO
{
    [ProtoMember(1)] public string SQLConnectionString { get; set; } = null!;

    [ProtoMember(2)] public string? VtID { get; set; }

    [ProtoMember(3)] public string ID { get; set; } = null!;
}
