/*
 * Groups a named environment with its endpoint and protocol channel configuration lists. Both
 * lists start null, so readers should handle null.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class EnvironmentConfigDTO
{
    [ProtoMember(1)] public List<EndPointConfigurationDTO> Endpoints { get; set; } = null!;

    [ProtoMember(2)] public string EnvironmentName { get; set; } = null!;

    [ProtoMember(3)] public List<ProtocolChannelConfigurationDTO> ProtocolChannel { get; set; } = null!;
}
