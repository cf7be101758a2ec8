/*
 * Protobuf-net contract for one risk limit record, keyed by ID, BoothID, Account and ClientID,
 * with an integer Mode and decimal totals such as ConsumedBP, TotalBP, TotalPnL and the long and
 * short position members. Its decimal members use protobuf-net's nested decimal format, and zero
 * values are left out of the message.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class RiskLimitDTO
    {
        [ProtoMember(1)]
        public string ID { get; set; }
        [ProtoMember(2)]
        public string BoothID { get; set; }
        [ProtoMember(3)]
        public string Account { get; set; }
        [ProtoMember(4)]
        public string ClientID { get; set; }
        [ProtoMember(5)]
        public long SeekInfo { get; set; }
        [ProtoMember(6)]
        public int Mode { get; set; }
        [ProtoMember(7)]
        public decimal ConsumedBP { get; set; }
        [ProtoMember(8)]
        public decimal TotalBP { get; set; }
        [ProtoMember(9)]
        public decimal TotalPnL { get; set; }
        [ProtoMember(10)]
        public decimal PositionLong { get; set; }
        [ProtoMember(11)]
        public decimal PositionShort { get; set; }
        [ProtoMember(12)]
        public decimal PositionExpLong { get; set; }
        [ProtoMember(13)]
        public decimal PositionExpShort { get; set; }
    }
}
