/*
 * Defines a protobuf-net message holding one account's aggregated figures: start-of-day and
 * current equity, P&L and its ratio, and long and short market values for stock, options and
 * trades. Every number is a decimal, so the values are carried exactly rather than as binary
 * floating point. Peers must agree on field numbers 1 to 12.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class AmsAccountAggregatedPositionDTO
    {
        [ProtoMember(1)]
        public string Account { get; set; }

        [ProtoMember(2)]
        public string Name { get; set; }

        [ProtoMember(3)]
        public decimal SodEquity { get; set; }

        [ProtoMember(4)]
        public decimal Pnl { get; set; }

        [ProtoMember(5)]
        public decimal CurrentEquity { get; set; }

        [ProtoMember(6)]
        public decimal PnlRatio { get; set; }

        [ProtoMember(7)]
        public decimal LongMarketValueStock { get; set; }

        [ProtoMember(8)]
        public decimal ShortMarketValueStock { get; set; }

        [ProtoMember(9)]
        public decimal LongMarketValueOptions { get; set; }

        [ProtoMember(10)]
        public decimal ShortMarketValueOptions { get; set; }

        [ProtoMember(11)]
        public decimal TradeLongMarketValue { get; set; }

        [ProtoMember(12)]
        public decimal TradeShortMarketValue { get; set; }
    }
}
