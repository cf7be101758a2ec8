/*
 * Carries the logon reply as a protobuf-net message that mixes plain string fields with the nested
 * Data, Status, UserDetails and LoggedInUser fields.
 */
using System;
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class LogonResponseDTO
{
	[ProtoMember(1)] public string QueryKey { get; set; }

	/// <summary>
	/// Reads as 0 after deserialization when the sender omits it, because protobuf-net by default
	/// writes no zero-valued scalar.
	/// </summary>
	[ProtoMember(2)] public long SeekInfo { get; set; }

	[ProtoMember(3)] public Data Data { get; set; }

	[ProtoMember(4)] public Status Status { get; set; }

	[ProtoMember(5)] public string Reason { get; set; }

	[ProtoMember(6)] public string JWTToken { get; set; }

	[ProtoMember(7)] public string ClientLogoutTimePeriod { get; set; }

	[ProtoMember(8)] public string Environment { get; set; }

	[ProtoMember(9)] public UserDTO UserDetails { get; set; }

	[ProtoMember(10)] public LoggedInUsersDTO LoggedInUser { get; set; }

	[ProtoMember(11)] public string Message { get; set; }
}
