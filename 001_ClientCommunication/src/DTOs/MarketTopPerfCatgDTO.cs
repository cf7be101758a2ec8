/*
 * A name/value entry with an ID and SeekInfo, exchanged as a protobuf-net message under tags 1 to
 * 4.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
	[ProtoContract()]
	public class MarketTopPerfCatgDTO
	{
		[ProtoMember(1)]
		public string Name { get; set; }
		[ProtoMember(2)]
		public string Value { get; set; }
		[ProtoMember(3)]
		public long SeekInfo { get; set; }
		[ProtoMember(4)]
		public string ID { get; set; }
	}

}
