/*
 * Pairs visibility and enablement flags with a Name, ID and Value. A flag the sender omits reads
 * as false.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
	[ProtoContract()]
	public class PermissionDTO
	{
		[ProtoMember(1)]
		public bool IsVisible { get; set; }
		[ProtoMember(2)]
		public bool IsEnable { get; set; }
		[ProtoMember(3)]
		public string Name { get; set; }
		[ProtoMember(4)]
		public string ID { get; set; }
		[ProtoMember(5)]
		public string Value { get; set; }
	}
}
