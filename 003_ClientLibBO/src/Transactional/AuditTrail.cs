/*
 * Holds one audit-trail entry for an order as a bindable object: its DevExpress BindableBase base
 * class raises PropertyChanged from the setters, most of them only after an inequality check. Raw
 * codes come in as strings such as MsgType, ExecType, OrdType and TimeInForce. Read-only
 * properties near the end turn these codes into display text, and Action builds its label from the
 * message type, the execution type, the transaction type and the first character of PropExecType.
 * Two int setters also refresh a paired description through HelperMethods, and OptionDesc
 * announces IsOption. Every other computed value is worked out again on each read.
 */
using System;
using Client.LibBO.Helper;
using DevExpress.Mvvm;

namespace Client.LibBO.Transactional
{
    /// <summary>
    /// Nothing here checks how fields relate to each other, for example CumQty against OrderQty or
    /// LeavesQty. Each value is stored exactly as it is assigned.
    /// </summary>
    public class AuditTrail : BindableBase
    {
        /// <summary>
        /// Each guarded setter compares with != before it calls SetValue, so assigning the current
        /// value raises no notification. For double fields the test is exact: 1.0 and 1.0000001
        /// count as different and do notify.
        /// </summary>
        private long _VersionMin;
        public long VersionMin
        {
            get => _VersionMin;
            set { if (_VersionMin != value) SetValue(ref _VersionMin, value, nameof(VersionMin)); }
        }

        private long _VersionMaj;
        public long VersionMaj
        {
            get => _VersionMaj;
            set { if (_VersionMaj != value) SetValue(ref _VersionMaj, value, nameof(VersionMaj)); }
        }

        private long _MajVersionid;
        public long MajVersionid
        {
            get => _MajVersionid;
            set { if (_MajVersionid != value) SetValue(ref _MajVersionid, value, nameof(MajVersionid)); }
        }

        private long _Quantity;
        public long Quantity
        {
            get => _Quantity;
            set { if (_Quantity != value) SetValue(ref _Quantity, value, nameof(Quantity)); }
        }

        private long _ExecutedQuantity;
        public long ExecutedQuantity
        {
            get => _ExecutedQuantity;
            set { if (_ExecutedQuantity != value) SetValue(ref _ExecutedQuantity, value, nameof(ExecutedQuantity)); }
        }

        private long _LeavesQuantity;
        public long LeavesQuantity
        {
            get => _LeavesQuantity;
            set { if (_LeavesQuantity != value) SetValue(ref _LeavesQuantity, value, nameof(LeavesQuantity)); }
        }

        private string _OrderID;
        public string OrderID
        {
            get => _OrderID;
            set { if (_OrderID != value) SetValue(ref _OrderID, value, nameof(OrderID)); }
        }

        /// <summary>
        /// Built again on every read and never announced. QOrderID 12345 with BoothID "B7" gives
        /// "12345_B7". A null BoothID is joined as empty text, giving "12345_".
        /// </summary>
        public string CompositeOrderBoothID => QOrderID + "_" + BoothID;

        /// <summary>
        /// Puts the leg reference in front of the order key. LegRefID "L1", QOrderID 12345 and
        /// BoothID "B7" give "L1_12345_B7". For a non-leg entry the string starts with "_".
        /// </summary>
        public string CompositeLegOrderBoothID => LegRefID + "_" + QOrderID + "_" + BoothID;

        private long _QOrderID;
        public long QOrderID
        {
            get => _QOrderID;
            set { if (_QOrderID != value) SetValue(ref _QOrderID, value, nameof(QOrderID)); }
        }

        /// <summary>
        /// Price is a double, while LastPx and the Complete* fields below are decimal. Comparisons
        /// and formatting therefore follow different numeric rules depending on the field.
        /// </summary>
        private double _Price;
        public double Price
        {
            get => _Price;
            set { if (_Price != value) SetValue(ref _Price, value, nameof(Price)); }
        }

        private string _Symbol;
        public string Symbol
        {
            get => _Symbol;
            set { if (_Symbol != value) SetValue(ref _Symbol, value, nameof(Symbol)); }
        }

        private string _SideDesc;
        public string SideDesc
        {
            get => _SideDesc;
            set { if (_SideDesc != value) SetValue(ref _SideDesc, value, nameof(SideDesc)); }
        }

        private string _Account;
        public string Account
        {
            get => _Account;
            set { if (_Account != value) SetValue(ref _Account, value, nameof(Account)); }
        }

        private string _ID;
        public string ID
        {
            get => _ID;
            set { if (_ID != value) SetValue(ref _ID, value, nameof(ID)); }
        }

        private string _Status;
        public string Status
        {
            get => _Status;
            set { if (_Status != value) SetValue(ref _Status, value, nameof(Status)); }
        }

        private long _Workable;
        public long Workable
        {
            get => _Workable;
            set { if (_Workable != value) SetValue(ref _Workable, value, nameof(Workable)); }
        }

        private string _Time;
        public string Time
        {
            get => _Time;
            set { if (_Time != value) SetValue(ref _Time, value, nameof(Time)); }
        }

        private string _Text;
        public string Text
        {
            get => _Text;
            set { if (_Text != value) SetValue(ref _Text, value, nameof(Text)); }
        }

        /// <summary>
        /// Stored as assigned. This class never calculates it from ExecutedQuantity or OrderQty.
        /// </summary>
        private double _PercentExecuted;
        public double PercentExecuted
        {
            get => _PercentExecuted;
            set { if (_PercentExecuted != value) SetValue(ref _PercentExecuted, value, nameof(PercentExecuted)); }
        }

        /// <summary>
        /// Side holds the raw code, and SideDesc holds the text that SideDescWithOpenClose
        /// shortens.
        /// </summary>
        private string _Side;
        public string Side
        {
            get => _Side;
            set { if (_Side != value) SetValue(ref _Side, value, nameof(Side)); }
        }

        private long _OrderQty;
        public long OrderQty
        {
            get => _OrderQty;
            set { if (_OrderQty != value) SetValue(ref _OrderQty, value, nameof(OrderQty)); }
        }

        private string _Destination;
        public string Destination
        {
            get => _Destination;
            set { if (_Destination != value) SetValue(ref _Destination, value, nameof(Destination)); }
        }

        private string _DestinationDesc;
        public string DestinationDesc
        {
            get => _DestinationDesc;
            set { if (_DestinationDesc != value) SetValue(ref _DestinationDesc, value, nameof(DestinationDesc)); }
        }

        private string _CommType;
        public string CommType
        {
            get => _CommType;
            set { if (_CommType != value) SetValue(ref _CommType, value, nameof(CommType)); }
        }

        private string _OriginatingUserDesc;
        public string OriginatingUserDesc
        {
            get => _OriginatingUserDesc;
            set { if (_OriginatingUserDesc != value) SetValue(ref _OriginatingUserDesc, value, nameof(OriginatingUserDesc)); }
        }

        /// <summary>
        /// Read by PriceDesc, StopPrice and OrderTypeDesc. Changing it raises a notification for
        /// OrdType only, not for those three.
        /// </summary>
        private string _OrdType;
        public string OrdType
        {
            get => _OrdType;
            set { if (_OrdType != value) SetValue(ref _OrdType, value, nameof(OrdType)); }
        }

        /// <summary>
        /// Shown only through StopPrice, and only when OrdType is "3" or "4".
        /// </summary>
        private double _StopPx;
        public double StopPx
        {
            get => _StopPx;
            set { if (_StopPx != value) SetValue(ref _StopPx, value, nameof(StopPx)); }
        }

        /// <summary>
        /// TIFDesc maps this raw code to its label. Codes outside "0" to "6" map to null.
        /// </summary>
        private string _TimeInForce;
        public string TimeInForce
        {
            get => _TimeInForce;
            set { if (_TimeInForce != value) SetValue(ref _TimeInForce, value, nameof(TimeInForce)); }
        }

        private string _Rule80A;
        public string Rule80A
        {
            get => _Rule80A;
            set { if (_Rule80A != value) SetValue(ref _Rule80A, value, nameof(Rule80A)); }
        }

        /// <summary>
        /// DateTime != compares ticks only. A value with the same ticks but a different Kind
        /// therefore counts as equal and raises nothing.
        /// </summary>
        private DateTime _TransactTime;
        public DateTime TransactTime
        {
            get => _TransactTime;
            set { if (_TransactTime != value) SetValue(ref _TransactTime, value, nameof(TransactTime)); }
        }

        private string _ClientID;
        public string ClientID
        {
            get => _ClientID;
            set { if (_ClientID != value) SetValue(ref _ClientID, value, nameof(ClientID)); }
        }

        private long _SeekInfo;
        public long SeekInfo
        {
            get => _SeekInfo;
            set { if (_SeekInfo != value) SetValue(ref _SeekInfo, value, nameof(SeekInfo)); }
        }

        private string _OatsInst;
        public string OatsInst
        {
            get => _OatsInst;
            set { if (_OatsInst != value) SetValue(ref _OatsInst, value, nameof(OatsInst)); }
        }

        private string _OrdertypeInst;
        public string OrdertypeInst
        {
            get => _OrdertypeInst;
            set { if (_OrdertypeInst != value) SetValue(ref _OrdertypeInst, value, nameof(OrdertypeInst)); }
        }

        private string _HandlInst;
        public string HandlInst
        {
            get => _HandlInst;
            set { if (_HandlInst != value) SetValue(ref _HandlInst, value, nameof(HandlInst)); }
        }

        private bool _IsAccepted;
        public bool IsAccepted
        {
            get => _IsAccepted;
            set { if (_IsAccepted != value) SetValue(ref _IsAccepted, value, nameof(IsAccepted)); }
        }

        private string _ClOrdID;
        public string ClOrdID
        {
            get => _ClOrdID;
            set { if (_ClOrdID != value) SetValue(ref _ClOrdID, value, nameof(ClOrdID)); }
        }

        private string _SettlmntTyp;
        public string SettlmntTyp
        {
            get => _SettlmntTyp;
            set { if (_SettlmntTyp != value) SetValue(ref _SettlmntTyp, value, nameof(SettlmntTyp)); }
        }

        private string _ExecInst;
        public string ExecInst
        {
            get => _ExecInst;
            set { if (_ExecInst != value) SetValue(ref _ExecInst, value, nameof(ExecInst)); }
        }

        private double _Commission;
        public double Commission
        {
            get => _Commission;
            set { if (_Commission != value) SetValue(ref _Commission, value, nameof(Commission)); }
        }

        private string _TargetLocationID;
        public string TargetLocationID
        {
            get => _TargetLocationID;
            set { if (_TargetLocationID != value) SetValue(ref _TargetLocationID, value, nameof(TargetLocationID)); }
        }

        private string _AccountTypeDesc;
        public string AccountTypeDesc
        {
            get => _AccountTypeDesc;
            set { if (_AccountTypeDesc != value) SetValue(ref _AccountTypeDesc, value, nameof(AccountTypeDesc)); }
        }

        private string _SettlementTypeDesc;
        public string SettlementTypeDesc
        {
            get => _SettlementTypeDesc;
            set { if (_SettlementTypeDesc != value) SetValue(ref _SettlementTypeDesc, value, nameof(SettlementTypeDesc)); }
        }

        private string _CommisionTypeDesc;
        public string CommisionTypeDesc
        {
            get => _CommisionTypeDesc;
            set { if (_CommisionTypeDesc != value) SetValue(ref _CommisionTypeDesc, value, nameof(CommisionTypeDesc)); }
        }

        private string _StatusDesc;
        public string StatusDesc
        {
            get => _StatusDesc;
            set { if (_StatusDesc != value) SetValue(ref _StatusDesc, value, nameof(StatusDesc)); }
        }

        private double _AvgPx;
        public double AvgPx
        {
            get => _AvgPx;
            set { if (_AvgPx != value) SetValue(ref _AvgPx, value, nameof(AvgPx)); }
        }

        private long _CumQty;
        public long CumQty
        {
            get => _CumQty;
            set { if (_CumQty != value) SetValue(ref _CumQty, value, nameof(CumQty)); }
        }

        private long _WorkableQty;
        public long WorkableQty
        {
            get => _WorkableQty;
            set { if (_WorkableQty != value) SetValue(ref _WorkableQty, value, nameof(WorkableQty)); }
        }

        private long _LeavesQty;
        public long LeavesQty
        {
            get => _LeavesQty;
            set { if (_LeavesQty != value) SetValue(ref _LeavesQty, value, nameof(LeavesQty)); }
        }

        private string _OrderRouteStatus;
        public string OrderRouteStatus
        {
            get => _OrderRouteStatus;
            set { if (_OrderRouteStatus != value) SetValue(ref _OrderRouteStatus, value, nameof(OrderRouteStatus)); }
        }

        private string _BoothID;
        public string BoothID
        {
            get => _BoothID;
            set { if (_BoothID != value) SetValue(ref _BoothID, value, nameof(BoothID)); }
        }

        private string _PositionKey;
        public string PositionKey
        {
            get => _PositionKey;
            set { if (_PositionKey != value) SetValue(ref _PositionKey, value, nameof(PositionKey)); }
        }

        private string _SymbolSfx;
        public string SymbolSfx
        {
            get => _SymbolSfx;
            set { if (_SymbolSfx != value) SetValue(ref _SymbolSfx, value, nameof(SymbolSfx)); }
        }

        private string _ComplianceId;
        public string ComplianceId
        {
            get => _ComplianceId;
            set { if (_ComplianceId != value) SetValue(ref _ComplianceId, value, nameof(ComplianceId)); }
        }

        private string _ExternalClordId;
        public string ExternalClordId
        {
            get => _ExternalClordId;
            set { if (_ExternalClordId != value) SetValue(ref _ExternalClordId, value, nameof(ExternalClordId)); }
        }

        private long _ParentOrderid;
        public long ParentOrderid
        {
            get => _ParentOrderid;
            set { if (_ParentOrderid != value) SetValue(ref _ParentOrderid, value, nameof(ParentOrderid)); }
        }

        private string _OrigClOrdID;
        public string OrigClOrdID
        {
            get => _OrigClOrdID;
            set { if (_OrigClOrdID != value) SetValue(ref _OrigClOrdID, value, nameof(OrigClOrdID)); }
        }

        private string _ExecRefID;
        public string ExecRefID
        {
            get => _ExecRefID;
            set { if (_ExecRefID != value) SetValue(ref _ExecRefID, value, nameof(ExecRefID)); }
        }

        /// <summary>
        /// Decimal equality ignores scale: 1.0m and 1.00m are equal, so switching between them
        /// raises no notification.
        /// </summary>
        private decimal _LastPx;
        public decimal LastPx
        {
            get => _LastPx;
            set { if (_LastPx != value) SetValue(ref _LastPx, value, nameof(LastPx)); }
        }

        private string _ExecID;
        public string ExecID
        {
            get => _ExecID;
            set { if (_ExecID != value) SetValue(ref _ExecID, value, nameof(ExecID)); }
        }

        private string _ExecType;
        public string ExecType
        {
            get => _ExecType;
            set { if (_ExecType != value) SetValue(ref _ExecType, value, nameof(ExecType)); }
        }

        private string _ExecTransType;
        public string ExecTransType
        {
            get => _ExecTransType;
            set { if (_ExecTransType != value) SetValue(ref _ExecTransType, value, nameof(ExecTransType)); }
        }

        private string _ExecTransTypeDesc;
        public string ExecTransTypeDesc
        {
            get => _ExecTransTypeDesc;
            set { if (_ExecTransTypeDesc != value) SetValue(ref _ExecTransTypeDesc, value, nameof(ExecTransTypeDesc)); }
        }

        private long _LastShares;
        public long LastShares
        {
            get => _LastShares;
            set { if (_LastShares != value) SetValue(ref _LastShares, value, nameof(LastShares)); }
        }

        /// <summary>
        /// These Complete* fields are decimal, so they can hold fractions such as 0.5, which the
        /// long quantity fields above cannot.
        /// </summary>
        private decimal _CompleteLastShares;
        public decimal CompleteLastShares
        {
            get => _CompleteLastShares;
            set { if (_CompleteLastShares != value) SetValue(ref _CompleteLastShares, value, nameof(CompleteLastShares)); }
        }

        private long _ChangedShares;
        public long ChangedShares
        {
            get => _ChangedShares;
            set { if (_ChangedShares != value) SetValue(ref _ChangedShares, value, nameof(ChangedShares)); }
        }

        private DateTime _TradeDate;
        public DateTime TradeDate
        {
            get => _TradeDate;
            set { if (_TradeDate != value) SetValue(ref _TradeDate, value, nameof(TradeDate)); }
        }

        private string _ExternalExecid;
        public string ExternalExecid
        {
            get => _ExternalExecid;
            set { if (_ExternalExecid != value) SetValue(ref _ExternalExecid, value, nameof(ExternalExecid)); }
        }

        /// <summary>
        /// Read by UserName and Action. A value of "8" switches UserName to "-" and sends Action
        /// into its execution-report branch.
        /// </summary>
        private string _MsgType;
        public string MsgType
        {
            get => _MsgType;
            set { if (_MsgType != value) SetValue(ref _MsgType, value, nameof(MsgType)); }
        }

        /// <summary>
        /// Action reads only the first character of this string, and only when ExecType is "4" or
        /// "8".
        /// </summary>
        private string _PropExecType;
        public string PropExecType
        {
            get => _PropExecType;
            set { if (_PropExecType != value) SetValue(ref _PropExecType, value, nameof(PropExecType)); }
        }

        private long _MaxFloor;
        public long MaxFloor
        {
            get => _MaxFloor;
            set { if (_MaxFloor != value) SetValue(ref _MaxFloor, value, nameof(MaxFloor)); }
        }

        private decimal _CompleteQty;
        public decimal CompleteQty
        {
            get => _CompleteQty;
            set { if (_CompleteQty != value) SetValue(ref _CompleteQty, value, nameof(CompleteQty)); }
        }

        private decimal _CompleteLeaveQty;
        public decimal CompleteLeaveQty
        {
            get => _CompleteLeaveQty;
            set { if (_CompleteLeaveQty != value) SetValue(ref _CompleteLeaveQty, value, nameof(CompleteLeaveQty)); }
        }

        private decimal _CompleteCumQty;
        public decimal CompleteCumQty
        {
            get => _CompleteCumQty;
            set { if (_CompleteCumQty != value) SetValue(ref _CompleteCumQty, value, nameof(CompleteCumQty)); }
        }

        private decimal _CompleteAvgPx;
        public decimal CompleteAvgPx
        {
            get => _CompleteAvgPx;
            set { if (_CompleteAvgPx != value) SetValue(ref _CompleteAvgPx, value, nameof(CompleteAvgPx)); }
        }

        private string _MaturityMonthYear;
        public string MaturityMonthYear
        {
            get => _MaturityMonthYear;
            set { if (_MaturityMonthYear != value) SetValue(ref _MaturityMonthYear, value, nameof(MaturityMonthYear)); }
        }

        private string _MaturityMonthYearDesc;
        public string MaturityMonthYearDesc
        {
            get => _MaturityMonthYearDesc;
            set { if (_MaturityMonthYearDesc != value) SetValue(ref _MaturityMonthYearDesc, value, nameof(MaturityMonthYearDesc)); }
        }

        private int _PutOrCall;
        public int PutOrCall
        {
            get => _PutOrCall;
            set { if (_PutOrCall != value) SetValue(ref _PutOrCall, value, nameof(PutOrCall)); }
        }

        private double _StrikePrice;
        public double StrikePrice
        {
            get => _StrikePrice;
            set { if (_StrikePrice != value) SetValue(ref _StrikePrice, value, nameof(StrikePrice)); }
        }

        /// <summary>
        /// The raw value is stored and announced first. After that, the description is computed
        /// from the new value and announced on its own. A listener reacting to CoveredOrUncovered
        /// therefore still sees the previous description at that moment.
        /// </summary>
        private int _CoveredOrUncovered;
        public int CoveredOrUncovered
        {
            get => _CoveredOrUncovered;
            set
            {
                // The description is recomputed only when the value changes. Because the field
                // starts at 0, assigning 0 changes nothing, and CoveredOrUncoveredDescription
                // stays null until a different value arrives.
                if (_CoveredOrUncovered != value)
                {
                    SetValue(ref _CoveredOrUncovered, value, nameof(CoveredOrUncovered));
                    SetValue(ref _CoveredOrUncoveredDescription, HelperMethods.GetCoveredOrUncoveredDescription(value), nameof(CoveredOrUncoveredDescription));
                }
            }
        }

        /// <summary>
        /// Follows the same steps as CoveredOrUncovered. Assigning the starting value 0 leaves
        /// CustomerOrFirmDescription null, and any other value refreshes it after CustomerOrFirm
        /// itself is announced.
        /// </summary>
        private int _CustomerOrFirm;
        public int CustomerOrFirm
        {
            get => _CustomerOrFirm;
            set
            {
                if (_CustomerOrFirm != value)
                {
                    SetValue(ref _CustomerOrFirm, value, nameof(CustomerOrFirm));
                    SetValue(ref _CustomerOrFirmDescription, HelperMethods.GetCustomerOrFirmDescription(value), nameof(CustomerOrFirmDescription));
                }
            }
        }

        private int _MaturityDay;
        public int MaturityDay
        {
            get => _MaturityDay;
            set { if (_MaturityDay != value) SetValue(ref _MaturityDay, value, nameof(MaturityDay)); }
        }

        private string _Selvatro;
        public string Selvatro
        {
            get => _Selvatro;
            set { if (_Selvatro != value) SetValue(ref _Selvatro, value, nameof(Selvatro)); }
        }

        /// <summary>
        /// Also raises IsOption, because IsOption is computed from this field. Without that call,
        /// bindings to IsOption would keep their old value.
        /// </summary>
        private string _OptionDesc;
        public string OptionDesc
        {
            get => _OptionDesc;
            set { if (_OptionDesc != value) { SetValue(ref _OptionDesc, value, nameof(OptionDesc)); RaisePropertyChanged(nameof(IsOption)); } }
        }

        /// <summary>
        /// Assigned independently. It is not tied to CustomerOrFirmDescription, which only the
        /// CustomerOrFirm setter fills.
        /// </summary>
        private string _CustomerOrFirmDesc;
        public string CustomerOrFirmDesc
        {
            get => _CustomerOrFirmDesc;
            set { if (_CustomerOrFirmDesc != value) SetValue(ref _CustomerOrFirmDesc, value, nameof(CustomerOrFirmDesc)); }
        }

        /// <summary>
        /// Has no setter. The backing field is written only inside the CustomerOrFirm setter.
        /// </summary>
        private string _CustomerOrFirmDescription;
        public string CustomerOrFirmDescription => _CustomerOrFirmDescription;

        private string _CoveredOrUncoveredDesc;
        public string CoveredOrUncoveredDesc
        {
            get => _CoveredOrUncoveredDesc;
            set { if (_CoveredOrUncoveredDesc != value) SetValue(ref _CoveredOrUncoveredDesc, value, nameof(CoveredOrUncoveredDesc)); }
        }

        private string _CoveredOrUncoveredDescription;
        public string CoveredOrUncoveredDescription => _CoveredOrUncoveredDescription;

        /// <summary>
        /// Read by SideDescWithOpenClose, which compares it with 79.
        /// </summary>
        private int _OpenClose;
        public int OpenClose
        {
            get => _OpenClose;
            set { if (_OpenClose != value) SetValue(ref _OpenClose, value, nameof(OpenClose)); }
        }

        private string _OptionSymbol;
        public string OptionSymbol
        {
            get => _OptionSymbol;
            set { if (_OptionSymbol != value) SetValue(ref _OptionSymbol, value, nameof(OptionSymbol)); }
        }

        private DateTime _ExpireTime;
        public DateTime ExpireTime
        {
            get => _ExpireTime;
            set { if (_ExpireTime != value) SetValue(ref _ExpireTime, value, nameof(ExpireTime)); }
        }

        /// <summary>
        /// True for any non-empty OptionDesc, false for null or "".
        /// </summary>
        public bool IsOption => !string.IsNullOrEmpty(_OptionDesc);

        /// <summary>
        /// From here on, setters pass every assignment straight to SetValue, without the != check
        /// used above.
        /// </summary>
        private bool _IsOptionTrade;
        public bool IsOptionTrade
        {
            get => _IsOptionTrade;
            set => SetValue(ref _IsOptionTrade, value, nameof(IsOptionTrade));
        }

        private bool _IsComplexTrade;
        public bool IsComplexTrade
        {
            get => _IsComplexTrade;
            set => SetValue(ref _IsComplexTrade, value, nameof(IsComplexTrade));
        }

        /// <summary>
        /// IsLeg, CompositeLegOrderBoothID, PriceDesc and Action all read this value on each get.
        /// Its setter announces only LegRefID.
        /// </summary>
        private string _LegRefID;
        public string LegRefID
        {
            get => _LegRefID;
            set => SetValue(ref _LegRefID, value, nameof(LegRefID));
        }

        private int _LegRatio;
        public int LegRatio
        {
            get => _LegRatio;
            set => SetValue(ref _LegRatio, value, nameof(LegRatio));
        }

        private string _DebitCredit;
        public string DebitCredit
        {
            get => _DebitCredit;
            set => SetValue(ref _DebitCredit, value, nameof(DebitCredit));
        }

        /// <summary>
        /// A null or empty LegRefID means not a leg. Any other text, even " ", counts as a leg.
        /// </summary>
        public bool IsLeg => !string.IsNullOrEmpty(LegRefID);

        /// <summary>
        /// The match is exact and case-sensitive: "Debit" gives "DB", "Credit" gives "CR", and
        /// "debit", null or anything else gives "".
        /// </summary>
        public string DisplayDebitCredit =>
            DebitCredit switch
            {
                "Debit" => "DB",
                "Credit" => "CR",
                _ => ""
            };

        /// <summary>
        /// Complex parent orders (IsComplexTrade and not a leg) are checked first and skip OrdType
        /// entirely: Price 0 shows "EVN", and any other price is formatted. For all other entries,
        /// OrdType "1" shows "MKT", "3" shows "STOP", and every other code, "4" included, shows the
        /// price. The format uses group separators and two to six decimals in the current culture,
        /// so 1234.5 shows "1,234.50" and 0.1234567 shows "0.123457".
        /// </summary>
        public string PriceDesc
        {
            get
            {
                if (IsComplexTrade && !IsLeg)
                    return Price == 0 ? "EVN" : Price.ToString("#,##0.00####");

                return OrdType switch
                {
                    "1" => "MKT",
                    "3" => "STOP",
                    _ => Price.ToString("#,##0.00####")
                };
            }
        }

        public string StopPrice =>
            OrdType switch
            {
                "3" or "4" =>
                    $"@{StopPx.ToString("#,##0.00####")}",
                _ => null
            };

        /// <summary>
        /// Covers only the four codes listed. Any other value, or a null OrdType, gives null.
        /// </summary>
        public string OrderTypeDesc =>
            OrdType switch
            {
                "1" => "MKT",
                "2" => "LMT",
                "3" => "STOP",
                "4" => "STOP LMT",
                _ => null
            };

        public string TIFDesc =>
            TimeInForce switch
            {
                "0" => "DAY",
                "1" => "GTC",
                "2" => "OPG",
                "3" => "IOC",
                "4" => "FOK",
                "5" => "GTX",
                "6" => "GTD",
                _ => null
            };

        /// <summary>
        /// Entries with MsgType "8" show "-". Every other entry shows OriginatingUserDesc as
        /// stored, null included.
        /// </summary>
        public string UserName => MsgType == "8" ? "-" : OriginatingUserDesc;

        /// <summary>
        /// Reads the backing fields and takes the first matching arm. For MsgType "68", legs get
        /// "Leg Created" and other entries "Order Created". For "8", ExecType chooses the next
        /// step: "1" and "2" then check ExecTransType, so "2" with "1" gives "Bust". "4" gives
        /// "Manual Cancelled" if PropExecType starts with a newline, otherwise "Cancellation
        /// Accepted". "8" checks PropExecType's first character: (char)22 gives "Modification
        /// Rejected", and null or empty gives null. The IsLeg-guarded arms come before their
        /// unguarded twins, and any unmatched code gives null.
        /// </summary>
        public string Action =>
            _MsgType switch
            {
                "68" when IsLeg => "Leg Created",
                "68" => "Order Created",
                "70" => "Cancellation Requested",
                "71" => "Modification Requested",
                "8" => _ExecType switch
                {
                    "0" when IsLeg => "Leg Accepted",
                    "0" => "Order Accepted",
                    "1" => _ExecTransType switch
                    {
                        "0" => "Partial Fill",
                        "1" => "Bust",
                        "2" => "Modify Fill",
                        _ => null
                    },
                    "2" => _ExecTransType switch
                    {
                        "0" => "Fill",
                        "1" => "Bust",
                        "2" => "Modify Fill",
                        _ => null
                    },
                    "4" when _PropExecType != null && _PropExecType[0] == '\n' => "Manual Cancelled",
                    "4" => "Cancellation Accepted",
                    "5" => "Modification Accepted",
                    "6" => "Pending Cancellation",
                    "8" => string.IsNullOrEmpty(_PropExecType) ? null : _PropExecType[0] switch
                    {
                        (char)7 when IsLeg => "Leg Rejected",
                        (char)7 => "Order Rejected",
                        (char)22 => "Modification Rejected",
                        (char)6 => "Cancellation Rejected",
                        _ => null
                    },
                    "A" => "Pending New",
                    "E" => "Pending Modification",
                    _ => null
                },
                _ => null
            };

        /// <summary>
        /// Takes the first character of SideDesc and adds 'O' when OpenClose equals 79, otherwise
        /// 'C'. So SideDesc "Buy" with OpenClose 79 gives "BO", and with 0 gives "BC". Substring(0,
        /// 1) throws unless SideDesc is non-null and at least one character long.
        /// </summary>
        public string SideDescWithOpenClose => 
            SideDesc.Substring(0, 1) + (OpenClose.Equals(79) ? 'O' : 'C');
    }
}
