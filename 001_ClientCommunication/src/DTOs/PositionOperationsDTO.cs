/*
 * Four flags under protobuf-net tags 1 to 4. Any flag the sender omits reads as false.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class PositionOperationsDTO
{
	[ProtoMember(1)] public bool Create { get; set; }

	[ProtoMember(2)] public bool Modify { get; set; }

	[ProtoMember(3)] public bool Delete { get; set; }

	[ProtoMember(4)] public bool IsFirmPositionAllowed { get; set; }
}
