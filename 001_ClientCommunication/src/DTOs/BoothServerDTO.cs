/*
 * Links one booth to one server by their IDs, with its own ID, as a three-field protobuf-net
 * message.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class BoothServerDTO
{
    [ProtoMember(1)] public string BoothID { get; set; } = null!;

    [ProtoMember(2)] public string ServerID { get; set; } = null!;

    [ProtoMember(3)] public string ID { get; set; } = null!;
}
