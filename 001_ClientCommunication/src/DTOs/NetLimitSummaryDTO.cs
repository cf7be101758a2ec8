/*
 * Reports an account's cash, margin and limit figures as a protobuf-net message, alongside ID,
 * BoothID, Account and ClientID strings.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class NetLimitSummaryDTO
{
	#region Properties
	[ProtoMember(1)]
	public string Currency { get; set; }

	[ProtoMember(2)]
	public string ID { get; set; }
	
	[ProtoMember(3)]
	public string BoothID { get; set; }

	[ProtoMember(4)]
	public string Account { get; set; }

	[ProtoMember(5)]
	public string ClientID { get; set; }

	[ProtoMember(6)]
	public long SeekInfo { get; set; }

	/// <summary>
	/// Cash and Margin are decimal, while NetLimit, NetUsedLimit and AvailableBP are double, so
	/// arithmetic across them needs an explicit cast. Nothing here derives one value from another.
	/// </summary>
	[ProtoMember(7)]
	public decimal Cash { get; set; }

	[ProtoMember(8)]
	public decimal Margin { get; set; }

	[ProtoMember(9)]
	public string OriginatingUserDesc { get; set; }
	
	[ProtoMember(10)]
	public string Firmcode { get; set; }
	
	[ProtoMember(11)]
	public string CustomerCode { get; set; }

	[ProtoMember(12)]
	public double NetLimit { get; set; }

	[ProtoMember(13)]
	public double NetUsedLimit { get; set; }
	
	[ProtoMember(14)]
	public double AvailableBP { get; set; }
	#endregion
}
