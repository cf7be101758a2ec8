/*
 * Holds the fields of one leg (symbol, side, ratio, quantities, prices, option terms, status and
 * destination) as bindable properties. Each setter passes through BindableBase.SetValue with the
 * property's own name, so PropertyChanged reaches any binding to that property. No property is
 * derived from another. MaturityDay, MaturityDate and ExpiryMonthYear are assigned separately, as
 * are LegQuantity, LegCumQty and LegLeavesQty, and whoever fills the leg must keep them
 * consistent.
 */
using DevExpress.Mvvm;
using System;

namespace Client.LibBO.Transactional {
    public class ComplexLeg : BindableBase {
        private string _LegType;
        public string LegType {
            get => _LegType;
            // nameof keeps the notified name equal to the property name even after a rename, so
            // bindings keep receiving the notice.
            set => SetValue(ref _LegType, value, nameof(LegType));
        }

        private string _Symbol;
        public string Symbol {
            get => _Symbol;
            set => SetValue(ref _Symbol, value, nameof(Symbol));
        }

        private string _UnderlyingSymbol;
        public string UnderlyingSymbol {
            get => _UnderlyingSymbol;
            set => SetValue(ref _UnderlyingSymbol, value, nameof(UnderlyingSymbol));
        }

        private string _ExpiryMonthYear;
        public string ExpiryMonthYear {
            get => _ExpiryMonthYear;
            set => SetValue(ref _ExpiryMonthYear, value, nameof(ExpiryMonthYear));
        }



        /// <summary>
        /// Zero until assigned, so a leg without option terms shows a strike of 0 rather than an
        /// empty value.
        /// </summary>
        private double _StrikePrice;
        public double StrikePrice {
            get => _StrikePrice;
            set => SetValue(ref _StrikePrice, value, nameof(StrikePrice));
        }

        private string _PositionEffect;
        public string PositionEffect {
            get => _PositionEffect;
            set => SetValue(ref _PositionEffect, value, nameof(PositionEffect));
        }

        private int _MaturityDay;
        public int MaturityDay {
            get => _MaturityDay;
            set => SetValue(ref _MaturityDay, value, nameof(MaturityDay));
        }

        /// <summary>
        /// Holds default(DateTime) until set, and nothing fills it from MaturityDay or
        /// ExpiryMonthYear.
        /// </summary>
        private DateTime _MaturityDate;
        public DateTime MaturityDate {
            get => _MaturityDate;
            set => SetValue(ref _MaturityDate, value, nameof(MaturityDate));
        }

        private string _LegCFICode;
        public string LegCFICode {
            get => _LegCFICode;
            set => SetValue(ref _LegCFICode, value, nameof(LegCFICode));
        }
        private string _LegSide;
        public string LegSide {
            get => _LegSide;
            set => SetValue(ref _LegSide, value, nameof(LegSide));
        }

        /// <summary>
        /// Ratio and quantities are double here, so a fractional ratio such as 0.5 is kept as
        /// given, not rounded.
        /// </summary>
        private double _LegRatio;
        public double LegRatio {
            get => _LegRatio;
            set => SetValue(ref _LegRatio, value, nameof(LegRatio));
        }

        private double _LegQuantity;
        public double LegQuantity {
            get => _LegQuantity;
            set => SetValue(ref _LegQuantity, value, nameof(LegQuantity));
        }

        private double _LegAvgPx;
        public double LegAvgPx {
            get => _LegAvgPx;
            set => SetValue(ref _LegAvgPx, value, nameof(LegAvgPx));
        }

        private double _LegPrice;
        public double LegPrice {
            get => _LegPrice;
            set => SetValue(ref _LegPrice, value, nameof(LegPrice));
        }

        private double _LegCumQty;
        public double LegCumQty {
            get => _LegCumQty;
            set => SetValue(ref _LegCumQty, value, nameof(LegCumQty));
        }

        /// <summary>
        /// Not recomputed from LegQuantity and LegCumQty. With a quantity of 10 and a cumulative
        /// quantity of 4, the value stays 0 until a caller sets 6.
        /// </summary>
        private double _LegLeavesQty;
        public double LegLeavesQty {
            get => _LegLeavesQty;
            set => SetValue(ref _LegLeavesQty, value, nameof(LegLeavesQty));
        }
        /// <summary>
        /// An int code that defaults to 0. The meaning of each value is not defined in this class.
        /// </summary>
        private int _PutOrCall;
        public int PutOrCall {
            get => _PutOrCall;
            set => SetValue(ref _PutOrCall, value, nameof(PutOrCall));
        }


        /// <summary>
        /// An integer status, unlike the string OrdStatus on Execution. StatusDesc is a separate
        /// property and is not refreshed when this code changes.
        /// </summary>
        private int _OrdStatus;
        public int OrdStatus {
            get => _OrdStatus;
            set => SetValue(ref _OrdStatus, value, nameof(OrdStatus));
        }

        private string _StatusDesc;
        public string StatusDesc {
            get => _StatusDesc;
            set => SetValue(ref _StatusDesc, value, nameof(StatusDesc));
        }

        private string _SideDesc;
        public string SideDesc {
            get => _SideDesc;
            set => SetValue(ref _SideDesc, value, nameof(SideDesc));
        }
        private string _SymbolDescription;
        public string SymbolDescription {
            get => _SymbolDescription;
            set => SetValue(ref _SymbolDescription, value, nameof(SymbolDescription));
        }

        private string _LegRefID;
        public string LegRefID {
            get => _LegRefID;
            set => SetValue(ref _LegRefID, value, nameof(LegRefID));
        }

        private string _LegDestination;
        public string LegDestination {
            get => _LegDestination;
            set => SetValue(ref _LegDestination, value, nameof(LegDestination));
        }

        /// <summary>
        /// An int that defaults to 0 until assigned.
        /// </summary>
        private int _DTCC;
        public int DTCC {
            get => _DTCC;
            set => SetValue(ref _DTCC, value, nameof(DTCC));
        }

    }
}
