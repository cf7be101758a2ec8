/*
 * Has the same four fields and tag numbers as MarketTopPerfCatgDTO, so both messages share one
 * wire layout.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class MarketTopPerfExchangeDTO
{
	[ProtoMember(1)] public string Name { get; set; }

	[ProtoMember(2)] public string Value { get; set; }

	[ProtoMember(3)] public long SeekInfo { get; set; }

	[ProtoMember(4)] public string ID { get; set; }
}
