/*
 * Records an easy-to-borrow entry for a booth and symbol as a protobuf-net message. It carries the
 * location, contact, list type and two quantities.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class EasyToBorrowDTO
{
    [ProtoMember(1)] public string BoothID { get; set; } = null!;
    [ProtoMember(2)] public string Symbol { get; set; } = null!;
    [ProtoMember(3)] public string SymbolDesc { get; set; } = null!;
    [ProtoMember(4)] public string LocationID { get; set; } = null!;
    [ProtoMember(5)] public string ContactName { get; set; } = null!;
    /// <summary>
    /// OrigQuantity and Quantity are separate longs, and nothing here ties one to the other.
    /// </summary>
    [ProtoMember(6)] public long OrigQuantity { get; set; }
    [ProtoMember(7)] public long Quantity { get; set; }
    [ProtoMember(8)] public int ETBListType { get; set; }
    [ProtoMember(9)] public long SeekInfo { get; set; }
    [ProtoMember(10)] public string ID { get; set; } = null!;
}
