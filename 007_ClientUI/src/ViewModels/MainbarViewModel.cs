/*
 * Backs the main toolbar. It builds one button per configured market ticker and exposes an Open
 * method per tool window, and each of these asks WindowManager to show a window by key and then
 * logs it. Windows that need setup are cast to their view model after they are shown, and then get
 * their blotter or position type, query filter and title. Windows that take a preset view model
 * receive one created through ViewModelSource. The ticker buttons and the ticker settings window
 * share the TickerAction held by TickerCommand, which opens a borderless ticker window for the
 * ticker type passed as the command parameter.
 */
using Client.Global.CustomCollections;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;

using Client.UI.Interfaces;
using NLog;
using System;

using System.Data;
using System.Linq;

using System.Windows;
using System.Security.Cryptography;
using Client.Global.Extensions;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// With [POCOViewModel] and virtual properties, instances are meant to come from Create. The
    /// ViewModelSource subclass it builds raises change notifications for the virtual properties,
    /// and a plain new object does not.
    /// </summary>
    [POCOViewModel]
    public class MainbarViewModel : IDefaultInputBinding
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientUILogger");

        public virtual string ServerConnImg { get; set; }
        public virtual string QuotesConnImg { get; set; }
        public virtual ImageSource BrandImage { get; set; }
        /// <summary>
        /// Keyed by the Content text of each button, which loadTickerList sets to the ticker name.
        /// </summary>
        public virtual ObservableKeyedCollection<string, BarButtonItem> MktTickerList { get; set; }
        public virtual InputBindingCollection MyInputBindings { get; set; }
        public InputBindingCollection DefaultInputBindings { get; set; }

        public MainbarViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Mainbar.","MainbarViewModel",  nameof(MainbarViewModel));
            Console.WriteLine("MainBar Path:{0}",BrandManager.BrandImgPath);
            BrandImage = BrandManager.BrandImgPath;
            ServerConnImg = "../Images/connected.png";
            QuotesConnImg = "../Images/connected.png";

            // The key selector calls Content.ToString(), so every button added needs non-null
            // Content.
            MktTickerList = new ObservableKeyedCollection<string, BarButtonItem>(x=>x.Content.ToString());
            loadTickerList();
            _logger.Info("{Class} : {Method}, Loaded Mkt Tickers.", "MainbarViewModel", nameof(MainbarViewModel));
        }

        public void Onload()
        {
            // Shortcuts are fetched here rather than in the constructor, so MyInputBindings stays
            // null until the view calls Onload.
            MyInputBindings =  HotkeyManager.Instance.GetAppShortCuts();
        }

        public void loadTickerList()
        {
            // Adds one button per settings entry, all with the same icon. CommandParameter carries
            // the ticker type, which TickerAction hands on to the borderless window. The list is
            // not cleared first, so a second call appends another set.
            foreach(var entry in MktTickerSettingManager.Instance)
            {
                BarButtonItem item = new BarButtonItem();
                item.Content = entry.TickerName;
                item.Glyph = new BitmapImage(new Uri("pack://application:,,,/Client.UI;component/Images/Notes_16x16.png"));
                // Reading TickerCommand creates the shared TickerAction on first use.
                item.Command = TickerCommand;
                item.CommandParameter = entry.TickerType;
                this.MktTickerList.Add(item);
            }
        }

        public static MainbarViewModel Create()
        {
            return ViewModelSource.Create(() => new MainbarViewModel());
        }

        public void OpenLoginWindow()
        {
        }

        public void OpenClockWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("ServerClockWindow");
            this._logger.Info("{Class} : {Method}, Opened Clock.", "MainbarViewModel", nameof(OpenClockWindow));
        }

        public void OpenAboutWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("AboutWindow");
            this._logger.Info("{Class} : {Method}, Opened About.", "MainbarViewModel", nameof(OpenAboutWindow));
        }

        public void OpenMktWatchWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("MktWatchWindow");
            this._logger.Info("{Class} : {Method}, Opened Market-Watch.", "MainbarViewModel", nameof(OpenMktWatchWindow));
        }

        public void OpenOptionsMktWatchWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("OptionsMarketWatchWindow");
            this._logger.Info("{Class} : {Method}, Opened Options Market-Watch.", "MainbarViewModel", nameof(OpenOptionsMktWatchWindow));
        }

        public void OpenMktTickerWindow()
        {
            // The settings window view model is given this instance's MktTickerList and
            // TickerCommand objects themselves, not new ones.
            var managedWindow = ViewModelSource.Create(() => new MktTickerSettingWindowViewModel { MktTickerList = MktTickerList, Command = TickerCommand });
            // Uses ShowWindow on the calling thread, unlike most windows here, which go through
            // ShowWindowOnSeparateThread.
            WindowManager.Instance.ShowWindow("MktTickerSettingWindow", managedWindow, true, false, false);
            this._logger.Info("{Class} : {Method}, Opened MarketTickerWindow.", "MainbarViewModel", nameof(OpenMktTickerWindow));
        }


        public void OpenTnSWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("TnSWindow");
            this._logger.Info("{Class} : {Method}, Opened Time&Sales.", "MainbarViewModel", nameof(OpenTnSWindow));

        }

        public void OpenBlotterWindow()
        {
            // The result is cast with as. If it is null or not a BlotterWindowViewModel, the
            // method returns without setting the type, query or title and without logging.
            var window =WindowManager.Instance.ShowWindowOnSeparateThread("BlotterWindow") as BlotterWindowViewModel;
            if(window == null) return;

            window.BlotterType = BlotterViewType.OrderBlotter;                    
            window.UpdateParamQuery="Default";
            window.WindowTitle="Equity Orders";

            this._logger.Info("{Class} : {Method}, Opened Equity Order Window.", "MainbarViewModel", nameof(OpenBlotterWindow));
        }

        public void OpenHistoricalOrdersWindow()
        {
            // There is no cast here: any non-null result counts as opened, and the result is used
            // only to decide whether to log.
            var window = WindowManager.Instance.ShowWindowOnSeparateThread("HistoricalOrdersWindow");
            if (window == null) return;

            this._logger.Info("{Class} : {Method}, Opened Historical Orders Window.", "MainbarViewModel", "HistoricalOrdersWindow");
        }

        public void OpenOptionPositionsWindow()
        {
            var window =WindowManager.Instance.ShowWindowOnSeparateThread("OptionPositionWindow") as OptionPositionWindowViewModel;
            if(window == null) { return; }

            
            window.PositionViewType = PositionViewType.OptionPositionWindow;                    
            window.UpdateParamQuery="Default";

            this._logger.Info("{Class} : {Method}, Opened Option Positions window.", "MainbarViewModel", nameof(OpenOptionPositionsWindow));
        }

        public void OpenUnknownAccountBlotterWindow()
        {
            var window =WindowManager.Instance.ShowWindowOnSeparateThread("UnknownAccountBlotterWindow") as BlotterWindowViewModel;
            if(window == null) return;

            window.IsUnknownAccountBlotter=true;                    
            window.BlotterType = BlotterViewType.UnknowOrderBlotter;
            window.WindowTitle="Unknown Account Orders";

            // For each booth, matches rows with that BOOTHID whose ACCOUNT is not among the
            // accounts listed for it. For example, accounts A1 and A2 in booth B1 and A3 in booth
            // B2 give "((NOT(ACCOUNT IN ('A1','A2')) AND BOOTHID = 'B1' ) OR (NOT(ACCOUNT IN
            // ('A3')) AND BOOTHID = 'B2' ))". Single quotes inside a value are doubled, so O'K
            // becomes 'O''K'. A null value or booth becomes '', and an empty CmbAccounts yields
            // "()".
            window.UpdateParamQuery="(" + string.Join( " OR ", StaticData.Instance.CmbAccounts.GroupBy(x => x.GetValue<string>("Booth"),x=>"'"+x.GetValue<string>("Value")?.Replace("'", "''")+"'").Select(y => $"(NOT(ACCOUNT IN ({String.Join(",", y)})) AND BOOTHID = '{y.Key?.Replace("'", "''")}' )") )+")";
            
            this._logger.Info("{Class} : {Method}, Opened Unknown Account Blotter Window.", "MainbarViewModel", nameof(OpenUnknownAccountBlotterWindow));
        }

        public void OpenOptionTicketWindow()
        {
            // Each call builds a new ticket view model whose OpenTicketCommandDetails comes from
            // null command arguments.
            var managedWindow = ViewModelSource.Create(() => new OptionTicketWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(null) });
            WindowManager.Instance.ShowWindowOnSeparateThread("OptionTicketWindow", managedWindow, true);
            this._logger.Info("{Class} : {Method}, Opened Option Ticket window.", "MainbarViewModel", nameof(OpenOptionTicketWindow));
        }

        public void OpenBlotterOptionTradeWindow()
        {
            var window =WindowManager.Instance.ShowWindowOnSeparateThread("BlotterOptionTradeWindow") as BlotterOptionTradeWindowViewModel;
            if(window == null) return;

            window.UpdateParamQuery="Default";
            window.WindowTitle = "Option Orders";
            window.BlotterType = BlotterViewType.OptionOrderBlotter;

            this._logger.Info("{Class} : {Method}, Opened Blotter Option Trade Window.", "MainbarViewModel", nameof(OpenBlotterOptionTradeWindow));
        }

        public void OpenTicketWindow()
        {
            var managedWindow = ViewModelSource.Create(() => new TicketWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(null) });
            WindowManager.Instance.ShowWindowOnSeparateThread("TicketWindow", managedWindow, true);
            this._logger.Info("{Class} : {Method}, Opened Stock Ticket window.", "MainbarViewModel", nameof(OpenTicketWindow));
        }

        public void OpenComplexOrderTicketWindow()
        {
            // Passes no view model, so WindowManager decides what the window gets.
            WindowManager.Instance.ShowWindowOnSeparateThread("ComplexOrderTicketWindow", null, true);
            this._logger.Info("{Class} : {Method}, Opened Complex Order Ticket window.", "MainbarViewModel", nameof(OpenComplexOrderTicketWindow));
        }

        public void OpenLevelIIWindow()
        {
            var managedWindow = ViewModelSource.Create(() => new LevelIIWindowViewModel { OpenTicketCommandDetails = OpenTicketCommandDetails.CreateFromCommandArgs(null) });
            WindowManager.Instance.ShowWindowOnSeparateThread("LevelIIWindow", managedWindow);
            this._logger.Info("{Class} : {Method}, Opened Level-II window.", "MainbarViewModel", nameof(OpenLevelIIWindow));
        }

        public void OpenChartWindow()
        {
            // Chart, exchange agreement and chat windows use the full ShowWindow argument list on
            // the calling thread.
            WindowManager.Instance.ShowWindow("ChartWindow", null, true, false, false, "", true, null);
            _logger.Info("{Class} : {Method}, Opened Charts window.", "MainbarViewModel", nameof(OpenChartWindow));
        }

        public void OpenPositionsWindow()
        {
            // As with the blotters, a result that is not a PositionScreenViewModel ends the method
            // with no setup and no log line.
            var window =WindowManager.Instance.ShowWindowOnSeparateThread("PositionScreen") as PositionScreenViewModel;
            if(window == null) return;
            
            window.PositionViewType = PositionViewType.PositionWindow;
            window.UpdateParamQuery="Default";
            this._logger.Info("{Class} : {Method}, Opened Positions window.", "MainbarViewModel", nameof(OpenPositionsWindow));

        }

        public void OpenPositionTickerWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("PositionTickerWindow");
            this._logger.Info("{Class} : {Method}, Opened Position Ticker window.", "MainbarViewModel", nameof(OpenPositionTickerWindow));
        }

        public void OpenFilteredRecordsWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("FilteredRecordsWindow");
            this._logger.Info("{Class} : {Method}, Opened Filtered Records window.", "MainbarViewModel", nameof(OpenFilteredRecordsWindow));

        }

        public void OpenBuyingPowerWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("BuyingPowerWindow");
            this._logger.Info("{Class} : {Method}, Opened Buying Power window.", "MainbarViewModel", nameof(OpenBuyingPowerWindow));
        }

        public void OpenExchangeAggrementWindow()
        {
            WindowManager.Instance.ShowWindow("ExchangeAgreementWindow", null, true, false, false, "", true, null);
            this._logger.Info("{Class} : {Method}, Opened Exchange Agreement window.", "MainbarViewModel", nameof(OpenExchangeAggrementWindow));
        }

        public void OpenFeeAndCommissiomWindow()
        {
            var window =WindowManager.Instance.ShowWindowOnSeparateThread("FeeAndCommissionWindow");
            if(window == null) return;

            this._logger.Info("{Class} : {Method}, Opened Fee And Commission window.", "MainbarViewModel", nameof(OpenFeeAndCommissiomWindow));
        }

        public void OpenTopPerformingWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("RankingWindow");
            this._logger.Info("{Class} : {Method}, Opened Top performing window.", "MainbarViewModel", nameof(OpenTopPerformingWindow));
        }

        public void OpenLocateWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("StockLocateWindow");
            this._logger.Info("{Class} : {Method}, Opened Stock Locate window.", "MainbarViewModel", nameof(OpenLocateWindow));

        }

        public void OpenChatWindow()
        {
            WindowManager.Instance.ShowWindow("ChatWindow", null, true, false, false, "", true, null);
            this._logger.Info("{Class} : {Method}, Opened Chat window.", "MainbarViewModel", nameof(OpenChatWindow));

        }

        public void OpenSettingWindow()
        {
            // If a SettingWindow entry already exists, it is activated through its own window's
            // Dispatcher, because that window may run on another UI thread. The method then
            // returns without opening a second window and without logging. The null-conditional
            // steps skip this if the collection or window is missing.
            var settingsWindowInfo = WindowManager.Instance.WindowInfoCollection?.Where(x => x?.WindowKey == "SettingWindow")?.FirstOrDefault();
            if (settingsWindowInfo != null)
            {
                settingsWindowInfo.Window?.Dispatcher?.Invoke(() =>
                {
                    settingsWindowInfo.Window?.Activate();
                });
                return;
            }

            // Unlike the other windows, this one is shown with false as the third argument and
            // true as the fourth.
            WindowManager.Instance.ShowWindow("SettingWindow", null, false, true, false, "", true, null);
            this._logger.Info("{Class} : {Method}, Opened Settings window.", "MainbarViewModel", nameof(OpenSettingWindow));

        }

        /// <summary>
        /// Creates one TickerAction lazily and returns that same instance afterwards. Buttons made
        /// by loadTickerList keep the command they read when they were created, so the setter only
        /// changes what later reads return.
        /// </summary>
        public ICommand TickerCommand
        {
            get 
            {
                if (TickAction == null) 
                    TickAction = new TickerAction();
                return TickAction;
            }
            set
            {
                TickAction = value;
            }
        }
        private ICommand TickAction;


        public void OpenPositionATWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("PositionAuditTrailWindow");
            this._logger.Info("{Class} : {Method}, Opened Positions audit trail window.", "MainbarViewModel", nameof(OpenPositionATWindow));
        }

        public void OpenOrderAuditTrailWindow()
        {
            WindowManager.Instance.ShowWindowOnSeparateThread("OrderAuditTrailWindow");
            this._logger.Info("{Class} : {Method}, Opened Order audit trail window.", "MainbarViewModel", nameof(OpenOrderAuditTrailWindow));
        }

        public void OpenPortfolioSummaryWindow()
        {
            // Goes through ActionManager with a command name instead of opening the window
            // directly, and writes no log line here.
            ActionManager.Instance.PerformAction(new CommandInfo { Command = "OpenPortfolioSummaryWindow" });
        }


    }


    /// <summary>
    /// An ICommand that is always enabled. It routes CanExecuteChanged to the WPF
    /// CommandManager.RequerySuggested event, so handlers are added to and removed from that event.
    /// </summary>
    internal class TickerAction : ICommand
    {
        public TickerAction()
        { }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add 
            {
                CommandManager.RequerySuggested += value;
            }
            remove 
            {
                CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            // The window is shown first and TickerTypeParameter is set afterward. Setting it runs
            // OnTickerTypeParameterChanged in the borderless view model, which looks up the title.
            // parameter.ToString() needs a non-null parameter, and the ticker buttons pass their
            // TickerType.
            var managedWindow = ViewModelSource.Create(() => new mktTickerBorderlessWindowViewModel { });
            WindowManager.Instance.ShowWindowOnSeparateThread("mktTickerBorderlessWindow", managedWindow, true);
            managedWindow.TickerTypeParameter = parameter.ToString();
        }
    }

}
