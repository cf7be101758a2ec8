/*
 * Holds one account-and-symbol position as a protobuf-net message: long and short market values
 * for stock and options, option counts, price, trade figures, profit and loss, and a start-of-day
 * equity value. Peers match each property by its ProtoMember number, so renaming a property is
 * harmless but renumbering it breaks exchange.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class AmsPositionDTO
{
    [ProtoMember(1)] public string Account { get; set; } = null!;

    [ProtoMember(2)] public string Symbol { get; set; } = null!;

    [ProtoMember(3)] public decimal LongMarketValueStock { get; set; }

    [ProtoMember(4)] public decimal ShortMarketValueStock { get; set; }

    /// <summary>
    /// Options put short at 5 before long at 6, the reverse of stock at 3 and 4.
    /// </summary>
    [ProtoMember(5)] public decimal ShortMarketValueOptions { get; set; }

    [ProtoMember(6)] public decimal LongMarketValueOptions { get; set; }

    [ProtoMember(7)] public decimal StockPosition { get; set; }

    [ProtoMember(8)] public int NumberOfCalls { get; set; }

    [ProtoMember(9)] public int NumberOfPuts { get; set; }

    [ProtoMember(10)] public decimal Price { get; set; }

    [ProtoMember(11)] public decimal TradeAmount { get; set; }

    [ProtoMember(12)] public decimal TradeMarketValue { get; set; }

    [ProtoMember(13)] public decimal Pnl { get; set; }

    [ProtoMember(14)] public decimal SodEquity { get; set; }

    [ProtoMember(15)] public decimal TradeLongMarketValueStock { get; set; }

    [ProtoMember(16)] public decimal TradeShortMarketValueStock { get; set; }

    [ProtoMember(17)] public decimal TradeLongMarketValueOptions { get; set; }

    [ProtoMember(18)] public decimal TradeShortMarketValueOptions { get; set; }
}
