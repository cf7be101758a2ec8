/*
 * Protobuf-net contract for one protocol channel entry, with six string members under tags 1 to 6;
 * a null string is simply left out of the encoded message.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class ProtocolChannelsDTO
    {
        [ProtoMember(1)]
        public string Name { get; set; }
        [ProtoMember(2)]
        public string Type { get; set; }
        [ProtoMember(3)]
        public string ProtocolChannelData { get; set; }
        [ProtoMember(4)]
        public string ProtocolChannelID { get; set; }
        [ProtoMember(5)]
        public string ConfigurationCode { get; set; }
        [ProtoMember(6)]
        public string ID { get; set; }
    }
}
