/*
 * Drives one position ticker tile: a symbol with its unrealised P&L, dollar and percent values,
 * and colours. Colours are copied once from the shared ticker settings at construction, and Create
 * builds instances through ViewModelSource so the virtual properties get change notification. The
 * hand-written streaming properties raise PropertyChanged themselves through BindableBase.
 * PreviewKeyDown on a tile holding a PositionWithMKTData sends a "PopulateOE" command through the
 * action manager.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Collections.Concurrent;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Client.Communication;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm.DataAnnotations;
using static System.Net.Mime.MediaTypeNames;
using Client.LibBO;
using System.Linq.Expressions;
using System.Text.Json;
using DevExpress.Data.Filtering;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class PositionSymbolTickerViewModel : BindableBase, ISupportParentViewModel
    {
        public virtual string ProfitForeground { get; set; }
        public virtual string LossForeground { get; set; }
        public virtual string ShortBackground { get; set; }
        public virtual string LongBackground { get; set; }

        public object ParentViewModel { get; set; }
        /// <summary>
        /// The settings are read only in the constructor; later changes to them do not reach an
        /// existing tile.
        /// </summary>
        private PositionTickerSettings PosTickersettings;

        public PositionSymbolTickerViewModel()
        {
            PosTickersettings = TickerSettingManager.Instance.PosTickerSettings;
            SymbolColor = PosTickersettings.SymbolForeground;
            ProfitForeground = PosTickersettings.ProfitForeground;
            LossForeground = PosTickersettings.LossForeground;
            ShortBackground = PosTickersettings.ShortBackground;
            LongBackground = PosTickersettings.LongBackground;

        }
        /// <summary>
        /// Factory that produces the POCO proxy, which the plain constructor does not.
        /// </summary>
        public static PositionSymbolTickerViewModel Create()
        {
            return ViewModelSource.Create(() => new PositionSymbolTickerViewModel());
        }
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel == null) return;
            _ = ParentViewModel as SymbolTickerViewModel;
        }

        /// <summary>
        /// Does nothing unless param is a PositionWithMKTData; null and other types are ignored.
        /// </summary>
        public void PreviewKeyDown(object param)
        {
            if (param != null)
            {
                if (param is PositionWithMKTData tickerSymbol)
                {
                    // Args order: the source name "PositionTicker", the position, then whether
                    // order creation is allowed for the "mktTickerBorderlessWindow" key according
                    // to the package permission lookup.
                    CommandInfo commandInfo = new CommandInfo { Command = "PopulateOE", Args = new object[] {
                    "PositionTicker", tickerSymbol,
                    PackageManager.Instance.WindowPermissionIsEnable("mktTickerBorderlessWindow", "IsOrderCreationAllowed")
                } };
                    // The created ticket view model is not kept, so it is disposed at once; the order
                    // entry is opened through the action dispatched next.
                    ViewModelSource.Create(() => new TicketWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo) }).Dispose();
                    // The command is dispatched only after the ticket view model has been created
                    // and disposed.
                    ActionManager.Instance.PerformAction(commandInfo);
                }
            }


        }


        #region Streaming Properties
        /// <summary>
        /// The backing fields pair with properties that raise PropertyChanged on every set, even
        /// when the value is unchanged.
        /// </summary>
        private double? unRealpnl;
        /// <summary>
        /// Virtual auto-properties like this one get their notification from the POCO proxy
        /// instead.
        /// </summary>
        public virtual string PositionString { get; set; }
        public double? UnRealpnl
        {
            get
            {
                return this.unRealpnl;
            }
            set
            {
                this.unRealpnl = value;
                RaisePropertyChanged("UnRealpnl");
            }
        }

        private string symbolId;
        public string SymbolId
        {
            get
            {
                return this.symbolId;
            }
            set
            {
                this.symbolId = value;
                RaisePropertyChanged("SymbolId");
            }
        }

        public virtual string Symbol { get; set; }
        private string symbAttribute;
        public string SymbAttribute
        {
            get
            {
                return this.symbAttribute;
            }
            set
            {
                // A null value is ignored, so the previous attribute stays displayed.
                if (value == null)
                    return;
                this.symbAttribute = value;
                RaisePropertyChanged("SymbAttribute");
            }
        }

        private string dollarValue;
        public string DollarValue
        {
            get
            {
                return this.dollarValue;
            }
            set
            {
                this.dollarValue = value;
                RaisePropertyChanged("DollarValue");
            }

        }

        private string percentValue;
        public string PercentValue
        {
            get
            {
                return this.percentValue;
            }
            set
            {
                this.percentValue = value;
                RaisePropertyChanged("PercentValue");
            }
        }

        private String symbolColor;
        public String SymbolColor
        {
            get
            {
                return this.symbolColor;
            }
            set
            {
                this.symbolColor = value;
                RaisePropertyChanged("SymbolColor");
            }

        }

        private String symbAttributeColor;
        public String SymbAttributeColor
        {
            get
            {
                return this.symbAttributeColor;
            }
            set
            {
                this.symbAttributeColor = value;
                RaisePropertyChanged("SymbAttributeColor");
            }

        }
        #endregion
        public event EventHandler SymbolClickEvent;
        public object TickerParamter { get; set; }
        public object TickerParamter2 { get; set; }

    }

}
