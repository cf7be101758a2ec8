/*
 * A view model for a ticker control that shows the ask, bid and last price of one symbol, with
 * each value's change against a reference and an up/down flag. Setting MktTickerType loads the
 * ticker definition, which holds the quote fields to watch, and the colour settings. Setting
 * Symbol then subscribes a level-1 quote and fills each watched field, and the quote's
 * PropertyChanged events keep the values current. Each recalculation rebuilds TickerParamter as
 * [symbol, ask, bid, last]. The mouse-down handlers receive that array and, when order creation is
 * permitted, send a "PopulateOE" command. The ticker type must be set before the symbol, because
 * the calculations read mkttickersettings.
 */
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Client.Global.Enums;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Client.UI.Data;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// DevExpress POCO view model: build it through Create so the generated subclass makes the
    /// virtual properties notify and call their matching On...Changed methods; an instance made
    /// with a plain new does neither.
    /// </summary>
    [POCOViewModel]
    public class AskBidLastTickersControlViewModel:BindableBase
    {
        /// <summary>
        /// Quote property names taken from the ticker definition. Only these names are
        /// recalculated, and the list stays empty until a ticker type is set.
        /// </summary>
        public List<string> MktTickerTypeFields;
        /// <summary>
        /// Settings for the current ticker type; null until OnMktTickerTypeChanged runs. Every
        /// calculation and ApplyColorScheme dereferences it.
        /// </summary>
        public Client.UI.Settings.MktTickerSettings mkttickersettings;
        public virtual MktTickerType MktTicker { get; set; }
        /// <summary>
        /// Resolved through the DevExpress service container on each access and may be null, which
        /// ApplyColorScheme checks.
        /// </summary>
        protected IDispatcherService DispatcherService
        {
            get { return this.GetService<IDispatcherService>(); }
        }
        public AskBidLastTickersControlViewModel()
        {
            MktTickerTypeFields = new List<string>();            
        }
        public static AskBidLastTickersControlViewModel Create()
        {
            return ViewModelSource.Create(() => new AskBidLastTickersControlViewModel());
        }
        public virtual string Symbol { get;  set; }
       
        /// <summary>
        /// Called by the POCO proxy after Symbol changes. Assigning Quote first runs
        /// OnQuoteChanged, so the update handler is attached before the initial pass. That pass
        /// fills the display without waiting for the first tick.
        /// </summary>
        public void OnSymbolChanged()
        {
            Quote = RegisterSymbol(Symbol);
            foreach(string fields in MktTickerTypeFields)
            {
               SetAskBidLastAttribute(Quote,fields);
            }
            TickerParamter = new object[] { Symbol, AskValue, BidValue, LastValue };
        }
        /// <summary>
        /// Returns whatever the provider gives for the symbol, null included.
        /// </summary>
        private L1QuoteData RegisterSymbol(string symbol)
        {
            L1QuoteData quote = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);

            if (quote == null)
                return null;

            return quote;
        }
        public virtual L1QuoteData Quote { get;  set; }
       
        /// <summary>
        /// Attaches the update handler whenever Quote is set to a non-null quote.
        /// </summary>
        public void OnQuoteChanged()
        {
            if (Quote != null)
            {
                Quote.PropertyChanged+= Notify_PropertyChanged;
            }
        }
        /// <summary>
        /// Detaches the handler from the current quote and releases the provider subscription by
        /// its OMSSymbol. It does nothing when Quote is null and leaves Quote assigned.
        /// </summary>
        public void UnsubscribeSymbol()
        {
            if (Quote != null)
            {
                Quote.PropertyChanged -= Notify_PropertyChanged;
                Helper.UnSubscribeL1QuoteDataFromProvider(Quote.OMSSymbol, StaticData.Instance.MarketDataAggrementsAccepted);
            }
        }
        /// <summary>
        /// Ignores quote properties that the current ticker type does not display.
        /// </summary>
        private void Notify_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (MktTickerTypeFields.Contains(e.PropertyName))
            {
                SetAskBidLastAttribute(sender, e.PropertyName);

            }
        }
        /// <summary>
        /// Recomputes one field from the quote. In "Previous Tick" mode the change is measured
        /// against this view model's own baseline; otherwise Ask and Bid use the quote's
        /// PreviousAsk/PreviousBid. Percent divides by the new value. Example in Previous Tick
        /// mode: the first Ask of 10.0 seeds the baseline, so the change is 0. A later Ask of 10.5
        /// gives a change of 0.5 and a percent of 0.5 / 10.5 * 100 ≈ 4.76.
        /// </summary>
        private void SetAskBidLastAttribute(object sender, string propertyName)
        {
            L1QuoteData quote = sender as L1QuoteData;
            double dollarvalue;
            double percentvalue = 0.0;
            switch (propertyName)
            {
                case "Ask":
                    AskValue = quote?.Ask ?? 0;
                    percentvalue = (double)AskValue;
                    if(mkttickersettings.CalculationType== "Previous Tick") 
                    {
                        if (previousAskValue == 0)
                            previousAskValue = percentvalue;
                        dollarvalue = percentvalue - previousAskValue;
                    }
                    else
                        dollarvalue = percentvalue - (quote?.PreviousAsk ?? 0);

                    // For Ask and Bid, a zero change leaves the previous change, percent,
                    // direction and baseline as they were, so the display keeps the last real
                    // move.
                    if (dollarvalue != 0)
                    {
                        AskDollarValue = dollarvalue;
                        AskPercentValue = dollarvalue / percentvalue * 100;
                         if (dollarvalue > 0)
                            IsUpword = true;
                        else
                            IsUpword = false;
                        // The baseline only moves when the price actually changed.
                        previousAskValue = percentvalue;
                    }
                    break;
                case "Bid":
                    BidValue = quote?.Bid;
                    percentvalue = ((double?)BidValue).GetValueOrDefault();
                    if (mkttickersettings.CalculationType == "Previous Tick")
                    {
                        if (previousBidValue == 0)
                            previousBidValue = percentvalue;
                        dollarvalue = percentvalue - previousBidValue;
                    }
                    else
                        dollarvalue = percentvalue - (quote?.PreviousBid ?? 0);
                    if (dollarvalue != 0)
                    {
                        BidDollarValue = dollarvalue;
                        BidPercentValue = (double)dollarvalue / percentvalue * 100;
                        if (dollarvalue > 0)
                            IsUpword = true;
                        else
                            IsUpword = false;
                        previousBidValue = percentvalue;
                    }
                    break;
                // Last differs from Ask and Bid: outside Previous Tick mode it takes Change and
                // PercentChange directly from the quote. Direction and baseline are updated on
                // every tick, and a zero change sets IsUpword to false.
                case "DisplayLast":
                    LastValue = quote?.DisplayLast;
                    percentvalue = ((double?)LastValue).GetValueOrDefault();
                    if (mkttickersettings.CalculationType == "Previous Tick")
                    {
                        if (previousLastValue == 0)
                            previousLastValue = percentvalue;
                        LastDollarValue = percentvalue - previousLastValue;
                        LastPercentValue = (double)LastDollarValue / percentvalue * 100;
                    }
                    else
                    { LastDollarValue = quote?.Change ?? 0;
                        // A null PercentChange keeps the earlier percent instead of clearing it.
                        if(quote!=null && quote?.PercentChange != null) { LastPercentValue = quote?.PercentChange; }
                    }
                    if ((double)LastDollarValue > 0)
                        IsUpword = true;
                    else
                        IsUpword = false;
                    previousLastValue = ((double?)LastValue).GetValueOrDefault();
                    break;
            }
            // Rebuilt after every field so that bound cells hand the handlers current prices in
            // the index order they expect.
            TickerParamter = new object[] { Symbol, AskValue, BidValue, LastValue };
        }
        public virtual string MktTickerType { get; set; }
       
        /// <summary>
        /// Called by the POCO proxy when the ticker type changes.
        /// </summary>
        public void OnMktTickerTypeChanged()
        {
            // Reassigning the property re-enters this handler with "Bid/Ask/Last", so the lookups
            // below run under that name.
            if (MktTickerType == "Ask/Bid/Last")
                MktTickerType = "Bid/Ask/Last";
            MktTicker = TickerXMLReader.Deserialize().Find(x => x.TickerName == MktTickerType);
            MktTickerTypeFields = MktTicker.TickerFields;
            this.mkttickersettings = MktTickerSettingManager.Instance.Find(x => x.TickerType == MktTickerType);
            // Settings stored under the old "Ask/Bid/Last" name are used when none exist under
            // "Bid/Ask/Last".
            if (mkttickersettings == null && MktTickerType == "Bid/Ask/Last")
                mkttickersettings = MktTickerSettingManager.Instance.Find(x => x.TickerType == "Ask/Bid/Last");
            // Only the symbol colour is turned into a Brush; the other colours stay as strings for
            // the view to convert.
            SymbolColor = ConvertFromString(mkttickersettings.SymbolForeground);
            SymbAttributeColor = mkttickersettings.SymbolForeground;
            MarketValueUpColor = mkttickersettings.UpForeground;
            MarketValueDownColor = mkttickersettings.DownForeground;
        }
        /// <summary>
        /// Re-reads the colours from the current settings object on the dispatcher thread, so
        /// changes made to that object show without reloading the ticker type. Without a dispatcher
        /// service it does nothing. The catch covers only queuing the call, because the delegate
        /// runs later.
        /// </summary>
        public void ApplyColorScheme()
        {
            try
            {
                if (this.DispatcherService != null)
                {
                    DispatcherService.BeginInvoke(() =>
                    {
                        SymbolColor = ConvertFromString(mkttickersettings.SymbolForeground);
                        SymbAttributeColor = mkttickersettings.SymbolForeground;
                        MarketValueUpColor = mkttickersettings.UpForeground;
                        MarketValueDownColor = mkttickersettings.DownForeground;
                    });
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Notifying properties backed by BindableBase's GetValue/SetValue, keyed by the calling
        /// property name. They are typed object so that null can mean "no value yet".
        /// </summary>
        public object AskValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object BidValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object LastValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object AskDollarValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object AskPercentValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object BidDollarValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object BidPercentValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object LastDollarValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        public object LastPercentValue { get { return GetValue<object>(); } set { SetValue<object>(value); } }
        /// <summary>
        /// Previous Tick baselines. Zero means unset, so the next price re-seeds the baseline and
        /// that tick shows no change.
        /// </summary>
        public double previousLastValue = 0.0;
        public double previousAskValue = 0.0;
        public double previousBidValue = 0.0;
        /// <summary>
        /// Shared by all three fields, so it reflects whichever field's change was applied last.
        /// </summary>
        public virtual bool IsUpword { get; set; }

        public System.Windows.Media.Brush SymbolColor
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue<System.Windows.Media.Brush>(value); }
        }
        public string MarketValueUpColor
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }
        public string MarketValueDownColor
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }
        public string SymbAttributeColor
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }
        public System.Windows.Media.Brush TickerBackGround
        {
            get { return GetValue<System.Windows.Media.Brush>(); }
            set { SetValue<System.Windows.Media.Brush>(value); }
        }
        /// <summary>
        /// Layout read by the mouse handlers: index 0 symbol, 1 ask, 2 bid, 3 last.
        /// </summary>
        public object TickerParamter
        {
            get { return GetValue<object>(); }
            set { SetValue<object>(value); }
        }
        public object TickerParamter2
        {
            get { return GetValue<object>(); }
            set { SetValue<object>(value); }
        }
        /// <summary>
        /// Same behaviour as AskMouseDown: it pre-fills an order entry with the symbol and the ask
        /// cell. It acts only for a non-null object[] and when the ticker window's order-creation
        /// permission is enabled.
        /// </summary>
        public void MouseDown(object param)
        {
            if (param != null)
            {
                object[] cells = param as object[];
                if (cells != null)
                {
                    if (PackageManager.Instance.WindowPermissionIsEnable("mktTickerBorderlessWindow", "IsOrderCreationAllowed"))
                    {
                        CommandInfo commandInfo = new CommandInfo();
                        commandInfo.Command = "PopulateOE";
                        commandInfo.Args = new object[] { "MktTicker", cells[0], cells[1] == "-.--" ? null : cells[1] };

                        // A ticket view model is built from the same command details and disposed
                        // at the end of the block. PerformAction then dispatches the command.
                        using var vm = ViewModelSource.Create(() => new TicketWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo) });
                        ActionManager.Instance.PerformAction(commandInfo);
                    }
                   
                }
            }


        }
        public void AskMouseDown(object param)
        {
            if (param != null)
            {
                object[] cells = param as object[];
                if (cells != null)
                {
                    if (PackageManager.Instance.WindowPermissionIsEnable("mktTickerBorderlessWindow", "IsOrderCreationAllowed"))
                    {
                        CommandInfo commandInfo = new CommandInfo();
                        commandInfo.Command = "PopulateOE";
                        commandInfo.Args = new object[] { "MktTicker", cells[0], cells[1] == "-.--" ? null : cells[1] };

                        using var vm = ViewModelSource.Create(() => new TicketWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo) });
                        ActionManager.Instance.PerformAction(commandInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Same as AskMouseDown but uses the bid cell at index 2.
        /// </summary>
        public void BidMouseDown(object param)
        {
            if (param != null)
            {
                object[] cells = param as object[];
                if (cells != null)
                {
                    if (PackageManager.Instance.WindowPermissionIsEnable("mktTickerBorderlessWindow", "IsOrderCreationAllowed"))
                    {
                        CommandInfo commandInfo = new CommandInfo();
                        commandInfo.Command = "PopulateOE";
                        commandInfo.Args = new object[] { "MktTicker", cells[0], cells[2] == "-.--" ? null : cells[2] };

                        using var vm = ViewModelSource.Create(() => new TicketWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo) });
                        ActionManager.Instance.PerformAction(commandInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Same as AskMouseDown but uses the last-price cell at index 3.
        /// </summary>
        public void LastMouseDown(object param)
        {
            if (param != null)
            {
                object[] cells = param as object[];
                if (cells != null)
                {
                    if (PackageManager.Instance.WindowPermissionIsEnable("mktTickerBorderlessWindow", "IsOrderCreationAllowed"))
                    {
                        CommandInfo commandInfo = new CommandInfo();
                        commandInfo.Command = "PopulateOE";
                        commandInfo.Args = new object[] { "MktTicker", cells[0], cells[3] == "-.--" ? null : cells[3] };

                        using var vm = ViewModelSource.Create(() => new TicketWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(commandInfo) });
                        ActionManager.Instance.PerformAction(commandInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Parses a WPF colour string such as "Red" or "#FFFF0000" into a Brush; an unparsable
        /// string makes BrushConverter throw.
        /// </summary>
        private Brush ConvertFromString(string color)
        {
            var colorConverter = new BrushConverter();
            return (Brush)colorConverter.ConvertFromString(color);
        }
    }
}
