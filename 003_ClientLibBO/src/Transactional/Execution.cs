/*
 * Holds one execution record's fields as bindable properties for views. Every setter first
 * compares the new value with the stored one and calls BindableBase.SetValue only when they
 * differ, so an equal assignment raises no PropertyChanged. Only the CoveredOrUncovered and
 * CustomerOrFirm setters do more: each also refreshes a read-only description property through
 * HelperMethods. All other properties are independent. Look-alike pairs such as LeavesQuantity and
 * LeavesQty, Quantity and OrderQty, or the long quantities and their decimal Complete variants are
 * not kept in step here.
 */
using HelperMethods = Client.LibBO.Helper.HelperMethods;
using DevExpress.Mvvm;
using System;

namespace Client.LibBO.Transactional {
	/// <summary>
	/// To add a property, follow the same compare-then-SetValue pattern. The name string must match
	/// the property exactly, because a mismatched literal raises PropertyChanged for a name that no
	/// binding listens to.
	/// </summary>
	public class Execution : BindableBase {
		private long _Quantity;
		public long Quantity {
			get {
				return _Quantity;
			}
			set {
				// An equal assignment returns without calling SetValue. Setting Quantity from 100
				// to 100 is silent, while setting it from 100 to 150 raises one notice for
				// Quantity.
				if (_Quantity != value) {
					SetValue(ref _Quantity, value, "Quantity");
				}
			}
		}

		private long _ExecutedQuantity;
		public long ExecutedQuantity {
			get {
				return _ExecutedQuantity;
			}
			set {
				if (_ExecutedQuantity != value) {
					SetValue(ref _ExecutedQuantity, value, "ExecutedQuantity");
				}
			}
		}

		/// <summary>
		/// Separate from LeavesQty further down. Assigning one leaves the other unchanged.
		/// </summary>
		private long _LeavesQuantity;
		public long LeavesQuantity {
			get {
				return _LeavesQuantity;
			}
			set {
				if (_LeavesQuantity != value) {
					SetValue(ref _LeavesQuantity, value, "LeavesQuantity");
				}
			}
		}

		private string _OrderID;
		public string OrderID {
			get {
				return _OrderID;
			}
			set {
				// String != compares characters ordinally. "A1" to "a1" counts as a change, null
				// to null is silent, and null to "" raises a notice.
				if (_OrderID != value) {
					SetValue(ref _OrderID, value, "OrderID");
				}
			}
		}

		private long _QOrderID;
		public long QOrderID {
			get {
				return _QOrderID;
			}
			set {
				if (_QOrderID != value) {
					SetValue(ref _QOrderID, value, "QOrderID");
				}
			}
		}

		private double _Price;
		public double Price {
			get {
				return _Price;
			}
			set {
				// The double comparison is exact. Assigning 0.1 + 0.2 over a stored 0.3 counts as
				// a change and notifies, because the sum is 0.30000000000000004.
				if (_Price != value) {
					SetValue(ref _Price, value, "Price");
				}
			}
		}

		private string _Symbol;
		public string Symbol {
			get {
				return _Symbol;
			}
			set {
				if (_Symbol != value) {
					SetValue(ref _Symbol, value, "Symbol");
				}
			}
		}

		private string _Side;
		public string Side {
			get {
				return _Side;
			}
			set {
				if (_Side != value) {
					SetValue(ref _Side, value, "Side");
				}
			}
		}

		private string _Account;
		public string Account {
			get {
				return _Account;
			}
			set {
				if (_Account != value) {
					SetValue(ref _Account, value, "Account");
				}
			}
		}

		private string _ID;
		public string ID {
			get {
				return _ID;
			}
			set {
				if (_ID != value) {
					SetValue(ref _ID, value, "ID");
				}
			}
		}

		private string _Status;
		public string Status {
			get {
				return _Status;
			}
			set {
				if (_Status != value) {
					SetValue(ref _Status, value, "Status");
				}
			}
		}

		private long _Workable;
		public long Workable {
			get {
				return _Workable;
			}
			set {
				if (_Workable != value) {
					SetValue(ref _Workable, value, "Workable");
				}
			}
		}

		/// <summary>
		/// A free-form string kept apart from TransactTime, and setting either one does not touch
		/// the other.
		/// </summary>
		private string _Time;
		public string Time {
			get {
				return _Time;
			}
			set {
				if (_Time != value) {
					SetValue(ref _Time, value, "Time");
				}
			}
		}

		private string _Text;
		public string Text {
			get {
				return _Text;
			}
			set {
				if (_Text != value) {
					SetValue(ref _Text, value, "Text");
				}
			}
		}

		/// <summary>
		/// Stored exactly as passed, never computed from ExecutedQuantity and Quantity. With 40 of
		/// 200 executed, the caller must supply the figure itself, and this class fixes no scale
		/// such as 20 versus 0.2.
		/// </summary>
		private double _PercentExecuted;
		public double PercentExecuted {
			get {
				return _PercentExecuted;
			}
			set {
				if (_PercentExecuted != value) {
					SetValue(ref _PercentExecuted, value, "PercentExecuted");
				}
			}
		}

		private DateTime _TransactTime;
		public DateTime TransactTime {
			get {
				return _TransactTime;
			}
			set {
				// DateTime != compares ticks only and ignores Kind, so a UTC value and a Local
				// value with the same ticks count as equal and raise no notice.
				if (_TransactTime != value) {
					SetValue(ref _TransactTime, value, "TransactTime");
				}
			}
		}

		private long _SeekInfo;
		public long SeekInfo {
			get {
				return _SeekInfo;
			}
			set {
				if (_SeekInfo != value) {
					SetValue(ref _SeekInfo, value, "SeekInfo");
				}
			}
		}

		/// <summary>
		/// Held as a string here, unlike the int OrdStatus on ComplexLeg, so code that copies
		/// between the two must convert.
		/// </summary>
		private string _OrdStatus;
		public string OrdStatus {
			get {
				return _OrdStatus;
			}
			set {
				if (_OrdStatus != value) {
					SetValue(ref _OrdStatus, value, "OrdStatus");
				}
			}
		}

		private string _TargetLocationID;
		public string TargetLocationID {
			get {
				return _TargetLocationID;
			}
			set {
				if (_TargetLocationID != value) {
					SetValue(ref _TargetLocationID, value, "TargetLocationID");
				}
			}
		}

		private string _OriginatingUserDesc;
		public string OriginatingUserDesc {
			get {
				return _OriginatingUserDesc;
			}
			set {
				if (_OriginatingUserDesc != value) {
					SetValue(ref _OriginatingUserDesc, value, "OriginatingUserDesc");
				}
			}
		}

		private string _ClientID;
		public string ClientID {
			get {
				return _ClientID;
			}
			set {
				if (_ClientID != value) {
					SetValue(ref _ClientID, value, "ClientID");
				}
			}
		}

		private string _ExecBroker;
		public string ExecBroker {
			get {
				return _ExecBroker;
			}
			set {
				if (_ExecBroker != value) {
					SetValue(ref _ExecBroker, value, "ExecBroker");
				}
			}
		}

		private string _TimeInForce;
		public string TimeInForce {
			get {
				return _TimeInForce;
			}
			set {
				if (_TimeInForce != value) {
					SetValue(ref _TimeInForce, value, "TimeInForce");
				}
			}
		}

		private string _Rule80A;
		public string Rule80A {
			get {
				return _Rule80A;
			}
			set {
				if (_Rule80A != value) {
					SetValue(ref _Rule80A, value, "Rule80A");
				}
			}
		}

		private string _OrdType;
		public string OrdType {
			get {
				return _OrdType;
			}
			set {
				if (_OrdType != value) {
					SetValue(ref _OrdType, value, "OrdType");
				}
			}
		}

		/// <summary>
		/// Independent of Quantity. The two can hold different numbers unless the filler sets both.
		/// </summary>
		private long _OrderQty;
		public long OrderQty {
			get {
				return _OrderQty;
			}
			set {
				if (_OrderQty != value) {
					SetValue(ref _OrderQty, value, "OrderQty");
				}
			}
		}

		/// <summary>
		/// A long, while OrderID is a string, so linking a child to its parent requires a
		/// conversion outside this class.
		/// </summary>
		private long _ParentOrderid;
		public long ParentOrderid {
			get {
				return _ParentOrderid;
			}
			set {
				if (_ParentOrderid != value) {
					SetValue(ref _ParentOrderid, value, "ParentOrderid");
				}
			}
		}

		private string _Destination;
		public string Destination {
			get {
				return _Destination;
			}
			set {
				if (_Destination != value) {
					SetValue(ref _Destination, value, "Destination");
				}
			}
		}

		private string _DestinationDesc;
		public string DestinationDesc {
			get {
				return _DestinationDesc;
			}
			set {
				if (_DestinationDesc != value) {
					SetValue(ref _DestinationDesc, value, "DestinationDesc");
				}
			}
		}

		private string _SettlmntTyp;
		public string SettlmntTyp {
			get {
				return _SettlmntTyp;
			}
			set {
				if (_SettlmntTyp != value) {
					SetValue(ref _SettlmntTyp, value, "SettlmntTyp");
				}
			}
		}

		private string _OrigClOrdID;
		public string OrigClOrdID {
			get {
				return _OrigClOrdID;
			}
			set {
				if (_OrigClOrdID != value) {
					SetValue(ref _OrigClOrdID, value, "OrigClOrdID");
				}
			}
		}

		private string _ExecRefID;
		public string ExecRefID {
			get {
				return _ExecRefID;
			}
			set {
				if (_ExecRefID != value) {
					SetValue(ref _ExecRefID, value, "ExecRefID");
				}
			}
		}

		private double _LastPx;
		public double LastPx {
			get {
				return _LastPx;
			}
			set {
				if (_LastPx != value) {
					SetValue(ref _LastPx, value, "LastPx");
				}
			}
		}

		private string _ExecID;
		public string ExecID {
			get {
				return _ExecID;
			}
			set {
				if (_ExecID != value) {
					SetValue(ref _ExecID, value, "ExecID");
				}
			}
		}

		private string _ExecType;
		public string ExecType {
			get {
				return _ExecType;
			}
			set {
				if (_ExecType != value) {
					SetValue(ref _ExecType, value, "ExecType");
				}
			}
		}

		private string _ExecTransType;
		public string ExecTransType {
			get {
				return _ExecTransType;
			}
			set {
				if (_ExecTransType != value) {
					SetValue(ref _ExecTransType, value, "ExecTransType");
				}
			}
		}

		private string _ExecTransTypeDesc;
		public string ExecTransTypeDesc {
			get {
				return _ExecTransTypeDesc;
			}
			set {
				if (_ExecTransTypeDesc != value) {
					SetValue(ref _ExecTransTypeDesc, value, "ExecTransTypeDesc");
				}
			}
		}

		private long _LeavesQty;
		public long LeavesQty {
			get {
				return _LeavesQty;
			}
			set {
				if (_LeavesQty != value) {
					SetValue(ref _LeavesQty, value, "LeavesQty");
				}
			}
		}

		private long _LastShares;
		public long LastShares {
			get {
				return _LastShares;
			}
			set {
				if (_LastShares != value) {
					SetValue(ref _LastShares, value, "LastShares");
				}
			}
		}

		private long _CumQty;
		public long CumQty {
			get {
				return _CumQty;
			}
			set {
				if (_CumQty != value) {
					SetValue(ref _CumQty, value, "CumQty");
				}
			}
		}

		/// <summary>
		/// Not recomputed from LastPx and LastShares. Fills of 100 at 10 and 50 at 13 give an
		/// average of 11 only if a caller sets it.
		/// </summary>
		private double _AvgPx;
		public double AvgPx {
			get {
				return _AvgPx;
			}
			set {
				if (_AvgPx != value) {
					SetValue(ref _AvgPx, value, "AvgPx");
				}
			}
		}

		private long _ChangedShares;
		public long ChangedShares {
			get {
				return _ChangedShares;
			}
			set {
				if (_ChangedShares != value) {
					SetValue(ref _ChangedShares, value, "ChangedShares");
				}
			}
		}

		/// <summary>
		/// Holds default(DateTime) until assigned, and it is separate from TransactTime.
		/// </summary>
		private DateTime _TradeDate;
		public DateTime TradeDate {
			get {
				return _TradeDate;
			}
			set {
				if (_TradeDate != value) {
					SetValue(ref _TradeDate, value, "TradeDate");
				}
			}
		}

		private string _ExternalClordid;
		public string ExternalClordid {
            get {
                return _ExternalClordid;
            }
            set {
                if (_ExternalClordid != value) {
                    SetValue(ref _ExternalClordid, value, "ExternalClordid");
                }
            }
        }

		private string _ExternalExecid;
		public string ExternalExecid {
            get {
                return _ExternalExecid;
            }
            set {
                if (_ExternalExecid != value) {
                    SetValue(ref _ExternalExecid, value, "ExternalExecid");
                }
            }
        }

		private string _PositionKey;
		public string PositionKey {
            get {
                return _PositionKey;
            }
            set {
                if (_PositionKey != value) {
                    SetValue(ref _PositionKey, value, "PositionKey");
                }
            }
        }

		private string _BoothID;
		public string BoothID {
            get {
                return _BoothID;
            }
            set {
                if (_BoothID != value) {
                    SetValue(ref _BoothID, value, "BoothID");
                }
            }
        }

		private string _SymbolSfx;
		public string SymbolSfx {
            get {
                return _SymbolSfx;
            }
            set {
                if (_SymbolSfx != value) {
                    SetValue(ref _SymbolSfx, value, "SymbolSfx");
                }
            }
        }

		private string _SideDesc;
		public string SideDesc {
            get {
                return _SideDesc;
            }
            set {
                if (_SideDesc != value) {
					SetValue(ref _SideDesc, value, "SideDesc");
				}
			}
		}
		/// <summary>
		/// Commission and fee are decimal, so money sums stay exact in base 10. Combining them with
		/// the double Price or LastPx requires an explicit cast, because C# has no implicit
		/// conversion between double and decimal.
		/// </summary>
		private decimal _ExecutionCommission;
		public decimal ExecutionCommission {
			get {
				return _ExecutionCommission;
			}
			set {
				if (_ExecutionCommission != value) {
					SetValue(ref _ExecutionCommission, value, "ExecutionCommission");
				}
			}
		}

		private decimal _ExecutionTradeFee;
		public decimal ExecutionTradeFee {
			get {
				return _ExecutionTradeFee;
			}
			set {
				if (_ExecutionTradeFee != value) {
					SetValue(ref _ExecutionTradeFee, value, "ExecutionTradeFee");
				}
			}
		}

		private string _MaturityMonthYear;
		public string MaturityMonthYear {
			get {
				return _MaturityMonthYear;
			}
			set {
				if (_MaturityMonthYear != value) {
					SetValue(ref _MaturityMonthYear, value, "MaturityMonthYear");
				}
			}
		}

		private string _MaturityMonthYearDesc;
		public string MaturityMonthYearDesc {
			get {
				return _MaturityMonthYearDesc;
			}
			set {
				if (_MaturityMonthYearDesc != value) {
					SetValue(ref _MaturityMonthYearDesc, value, "MaturityMonthYearDesc");
				}
			}
		}

		private int _MaturityDay;
		public int MaturityDay {
			get {
				return _MaturityDay;
			}
			set {
				if (_MaturityDay != value) {
					SetValue(ref _MaturityDay, value, "MaturityDay");
				}
			}
		}

		/// <summary>
		/// An int code that defaults to 0. This class attaches no description to it.
		/// </summary>
		private int _PutOrCall;
		public int PutOrCall {
			get {
				return _PutOrCall;
			}
			set {
				if (_PutOrCall != value) {
					SetValue(ref _PutOrCall, value, "PutOrCall");
				}
			}
		}

		private double _StrikePrice;
		public double StrikePrice {
			get {
				return _StrikePrice;
			}
			set {
				if (_StrikePrice != value) {
					SetValue(ref _StrikePrice, value, "StrikePrice");
				}
			}
		}

		private int _CoveredOrUncovered;
		public int CoveredOrUncovered {
			get {
				return _CoveredOrUncovered;
			}
			set {
				if (_CoveredOrUncovered != value) {
					SetValue(ref _CoveredOrUncovered, value, "CoveredOrUncovered");
					// This writes the backing field of the read-only
					// CoveredOrUncoveredDescription and raises its notice under the name
					// CoveredOrUncoveredDescription. The description is
					// refreshed only if the code actually changes, so it stays null until the
					// first value that differs from 0.
					SetValue(ref _CoveredOrUncoveredDescription, HelperMethods.GetCoveredOrUncoveredDescription(value), "CoveredOrUncoveredDescription");
				}
			}
		}

		private int _CustomerOrFirm;
		public int CustomerOrFirm {
			get {
				return _CustomerOrFirm;
			}
			set {
				if (_CustomerOrFirm != value) {
					SetValue(ref _CustomerOrFirm, value, "CustomerOrFirm");
					// Follows the same pairing as CoveredOrUncovered: the code and its read-only
					// CustomerOrFirmDescription change together in one setter call. HelperMethods
					// alone decides the text for each code.
					SetValue(ref _CustomerOrFirmDescription, HelperMethods.GetCustomerOrFirmDescription(value), "CustomerOrFirmDescription");
				}
			}
		}

		/// <summary>
		/// A char that defaults to '\0'. Assigning '\0' before any other value is therefore silent.
		/// </summary>
		private char _OptAttribute;
		public char OptAttribute {
			get {
				return _OptAttribute;
			}
			set {
				if (_OptAttribute != value) {
					SetValue(ref _OptAttribute, value, "OptAttribute");
				}
			}
		}

		private char _OpenClose;
		public char OpenClose {
			get {
				return _OpenClose;
			}
			set {
				if (_OpenClose != value) {
					SetValue(ref _OpenClose, value, "OpenClose");
				}
			}
		}

		private string _Selvatro;
		public string Selvatro {
			get {
				return _Selvatro;
			}
			set {
				if (_Selvatro != value) {
					SetValue(ref _Selvatro, value, "Selvatro");
				}
			}
		}

		private string _OptionDesc;
		public string OptionDesc {
			get {
				return _OptionDesc;
			}
			set {
				if (_OptionDesc != value) {
					SetValue(ref _OptionDesc, value, "OptionDesc");
				}
			}
		}

		private string _OptionsFields;
		public string OptionsFields {
			get {
				return _OptionsFields;
			}
			set {
				if (_OptionsFields != value) {
					SetValue(ref _OptionsFields, value, "OptionsFields");
				}
			}
		}

		private string _OptionsSymbolList;
		public string OptionsSymbolList {
			get {
				return _OptionsSymbolList;
			}
			set {
				if (_OptionsSymbolList != value) {
					SetValue(ref _OptionsSymbolList, value, "OptionsSymbolList");
				}
			}
		}

		private string _OptionsSymbolSiries;
		public string OptionsSymbolSiries {
			get {
				return _OptionsSymbolSiries;
			}
			set {
				if (_OptionsSymbolSiries != value) {
					SetValue(ref _OptionsSymbolSiries, value, "OptionsSymbolSiries");
				}
			}
		}

		private string _OptionSymbol;
		public string OptionSymbol {
			get {
				return _OptionSymbol;
			}
			set {
				if (_OptionSymbol != value) {
					SetValue(ref _OptionSymbol, value, "OptionSymbol");
				}
			}
		}

		private bool _IsOptionTrade;
		public bool IsOptionTrade {
			get {
				return _IsOptionTrade;
			}
			set {
				if (_IsOptionTrade != value) {
					SetValue(ref _IsOptionTrade, value, "IsOptionTrade");
				}
			}
		}

		/// <summary>
		/// This settable property is never written by the CoveredOrUncovered setter, so it can
		/// differ from CoveredOrUncoveredDescription.
		/// </summary>
		private string _CoveredOrUncoveredDesc;
		public string CoveredOrUncoveredDesc {
			get {
				return _CoveredOrUncoveredDesc;
			}
			set {
				if (_CoveredOrUncoveredDesc != value) {
					SetValue(ref _CoveredOrUncoveredDesc, value, "CoveredOrUncoveredDesc");
				}
			}
		}

		/// <summary>
		/// Read-only. Its field is written only through SetValue in the CoveredOrUncovered setter,
		/// which also raises this property's notice so bindings refresh.
		/// </summary>
		private string _CoveredOrUncoveredDescription;
		public string CoveredOrUncoveredDescription {
			get {
				return _CoveredOrUncoveredDescription;
			}
		}

		/// <summary>
		/// Like CoveredOrUncoveredDesc, this is independent of the derived
		/// CustomerOrFirmDescription and keeps whatever text a caller assigns.
		/// </summary>
		private string _CustomerOrFirmDesc;
		public string CustomerOrFirmDesc {
			get {
				return _CustomerOrFirmDesc;
			}
			set {
				if (_CustomerOrFirmDesc != value) {
					SetValue(ref _CustomerOrFirmDesc, value, "CustomerOrFirmDesc");
				}
			}
		}

		/// <summary>
		/// Read-only, and filled only when CustomerOrFirm changes. It stays null while the code
		/// remains at its default 0.
		/// </summary>
		private string _CustomerOrFirmDescription;
		public string CustomerOrFirmDescription {
			get {
				return _CustomerOrFirmDescription;
			}
		}

		private long _FractionalQty;
		public long FractionalQty {
			get {
				return _FractionalQty;
			}
			set {
				if (_FractionalQty != value) {
					SetValue(ref _FractionalQty, value, "FractionalQty");
				}
			}
		}

		/// <summary>
		/// The decimal Complete properties are not synchronised with the long quantities. Setting
		/// CumQty to 150 leaves CompleteCumQty at 0 until it is assigned too.
		/// </summary>
		private decimal _CompleteQty;
		public decimal CompleteQty {
			get {
				return _CompleteQty;
			}
			set {
				if (_CompleteQty != value) {
					SetValue(ref _CompleteQty, value, "CompleteQty");
				}
			}
		}

		private decimal _CompleteLastShares;
		public decimal CompleteLastShares {
			get {
				return _CompleteLastShares;
			}
			set {
				if (_CompleteLastShares != value) {
					SetValue(ref _CompleteLastShares, value, "CompleteLastShares");
				}
			}
		}

		private decimal _CompleteAvgPx;
		public decimal CompleteAvgPx {
			get {
				return _CompleteAvgPx;
			}
			set {
				if (_CompleteAvgPx != value) {
					SetValue(ref _CompleteAvgPx, value, "CompleteAvgPx");
				}
			}
		}

		private decimal _CompleteLeaveQty;
		public decimal CompleteLeaveQty {
			get {
				return _CompleteLeaveQty;
			}
			set {
				if (_CompleteLeaveQty != value) {
					SetValue(ref _CompleteLeaveQty, value, "CompleteLeaveQty");
				}
			}
		}

		private decimal _CompleteCumQty;
		public decimal CompleteCumQty {
			get {
				return _CompleteCumQty;
			}
			set {
				if (_CompleteCumQty != value) {
					SetValue(ref _CompleteCumQty, value, "CompleteCumQty");
				}
			}
		}

	}
}
