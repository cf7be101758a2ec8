/*
 * Protobuf-net contract for one position trail record, sent inside a RequestData<PositionTrailDTO>
 * or DataItem<PositionTrailDTO> wrapper. Each member is a plain auto-property identified on the
 * wire by its ProtoMember tag, so sender and receiver must keep the same tag numbers; the property
 * names and their order do not need to match.
 */
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class PositionTrailDTO
    {
        [ProtoMember(1)]
        public string Currency { get; set; }
        [ProtoMember(2)]
        public string ExchangeName { get; set; }
        [ProtoMember(3)]
        public string ExchangeID { get; set; }
        [ProtoMember(4)]
        public string Symbol { get; set; }
        [ProtoMember(5)]
        public string Rule80A { get; set; }
        [ProtoMember(6)]
        public int PositionOperation { get; set; }
        /// <summary>
        /// Tags jump from 6 to 8 here: no member uses tag 7, so PositionSide is read from field 8,
        /// and protobuf-net skips any incoming field 7 as unknown.
        /// </summary>
        [ProtoMember(8)]
        public long PositionSide { get; set; }
        [ProtoMember(9)]
        public string PositionString { get; set; }
        [ProtoMember(10)]
        public double ParentOrdPrice { get; set; }
        [ProtoMember(11)]
        public long ParentOrdQty { get; set; }
        /// <summary>
        /// protobuf-net writes decimal members like this one as its own nested decimal message, not
        /// as a native protobuf scalar, so a reader in another language needs the matching bcl
        /// definition.
        /// </summary>
        [ProtoMember(12)]
        public decimal AvgPrice { get; set; }
        [ProtoMember(13)]
        public string ClientID { get; set; }
        [ProtoMember(14)]
        public decimal TotDollarOfTrade { get; set; }
        [ProtoMember(15)]
        public long ExecQty { get; set; }
        [ProtoMember(16)]
        public decimal RealizedPnL { get; set; }
        [ProtoMember(17)]
        public decimal UnRealizedPnL { get; set; }
        [ProtoMember(18)]
        public long OpenQty { get; set; }
        [ProtoMember(19)]
        public long TotalBuyOrderQty { get; set; }
        [ProtoMember(20)]
        public long TotalSellOrderQty { get; set; }
        [ProtoMember(21)]
        public decimal BuyAvgPx { get; set; }
        [ProtoMember(22)]
        public decimal SellAvgPx { get; set; }
        [ProtoMember(23)]
        public string ID { get; set; }
        [ProtoMember(24)]
        public string BoothID { get; set; }
        [ProtoMember(25)]
        public string Account { get; set; }
        [ProtoMember(26)]
        public string SymbolSfx { get; set; }
        [ProtoMember(27)]
        public string SymbolWithoutSfx { get; set; }
        [ProtoMember(28)]
        public long SeekInfo { get; set; }
        [ProtoMember(29)]
        public string FirmID { get; set; }
        [ProtoMember(30)]
        public string OriginatingUserDesc { get; set; }
        [ProtoMember(31)]
        public long OldQty { get; set; }
        [ProtoMember(32)]
        public decimal OldQtyFrac { get; set; }
        [ProtoMember(33)]
        public decimal OldAvgPx { get; set; }
        [ProtoMember(34)]
        public string Comment { get; set; }
        [ProtoMember(35)]
        public System.DateTime TransactTime { get; set; }
        /// <summary>
        /// These decimal Frac members sit beside long or decimal members with similar names, but
        /// the class keeps no link between them, so whoever fills the record sets each one
        /// separately.
        /// </summary>
        [ProtoMember(36)]
        public decimal TotalBuyOrderQtyFrac { get; set; }
        [ProtoMember(37)]
        public decimal TotalSellOrderQtyFrac { get; set; }
        [ProtoMember(38)]
        public decimal BuyAvgPxFrac { get; set; }
        [ProtoMember(39)]
        public decimal SellAvgPxFrac { get; set; }
        [ProtoMember(40)]
        public decimal ExecQtyFrac { get; set; }
        [ProtoMember(41)]
        public decimal AvgPriceFrac { get; set; }
        [ProtoMember(42)]
        public decimal CompleteOldQty { get; set; }
        [ProtoMember(43)]
        public decimal CompleteExecQty { get; set; }
        [ProtoMember(44)]
        public decimal CompleteTotalBuyOrderQty { get; set; }
        [ProtoMember(45)]
        public decimal CompleteTotalSellOrderQty { get; set; }
        [ProtoMember(46)]
        public string OptionDesc { get; set; }
        [ProtoMember(47)]
        public string OptionsFields { get; set; }
        [ProtoMember(48)]
        public string OptionSymbol { get; set; }
        /// <summary>
        /// Like the other value-typed members, this falls back to its default, false, when the tag
        /// is absent, and protobuf-net does not write default values, so false and absent look the
        /// same on the wire.
        /// </summary>
        [ProtoMember(49)]
        public bool IsOptionTrade { get; set; }
        [ProtoMember(50)]
        public string MaturityMonthYear { get; set; }
        [ProtoMember(51)]
        public int MaturityDay { get; set; }
        [ProtoMember(52)]
        public int PutOrCall { get; set; }
        [ProtoMember(53)]
        public double StrikePrice { get; set; }
        /// <summary>
        /// Tag 54 is the highest in use here; a new member needs a number not yet taken, because a
        /// reused tag would be read into whichever property now owns it.
        /// </summary>
        [ProtoMember(54)]
        public string MaturityMonthYearDesc { get; set; }
    }
}
