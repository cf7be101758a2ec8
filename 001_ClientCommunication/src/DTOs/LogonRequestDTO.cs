/*
 * Carries logon input as a protobuf-net message. The serializer identifies each of the eleven
 * fields by its ProtoMember tag, not by its name, so changing a tag number breaks exchange with
 * peers that use the old numbers.
 */
using System;
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class LogonRequestDTO
{
	[ProtoMember(1)] public string UserName { get; set; }

	[ProtoMember(2)] public string Password { get; set; }

	[ProtoMember(3)] public string RequestType { get; set; }

	[ProtoMember(4)] public string QueryKey { get; set; }

	[ProtoMember(5)] public string OTP { get; set; }

	[ProtoMember(6)] public string BoothID { get; set; }

	[ProtoMember(7)] public string PublicIp { get; set; }

	[ProtoMember(8)] public string AppVersion { get; set; }

	[ProtoMember(9)] public string ComputerIdentifier { get; set; }

	[ProtoMember(10)] public DateTime TimeStamp { get; set; }

	[ProtoMember(11)] public string Agent { get; set; }
}
