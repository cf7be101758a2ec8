/*
 * Backs a stock order ticket as a DevExpress POCO view model, whose virtual properties raise
 * change notifications and call matching On...Changed methods by convention. When OrderInfo.Symbol
 * changes, the old symbol's quote and name feeds are released and new ones started. QuotesData and
 * QuoteInfo are then pointed at the new quote, and a title built from the security name, trading
 * status and OTC tier is written into the parent. Values from the parent view model (open-ticket
 * details, titles, color, customization flag, key, row size) are copied in when the parent is
 * assigned, and again whenever the parent raises PropertyChanged for them. Closing releases the
 * symbol and connection-state subscriptions.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Subjects;
using Client.UI.Data;
using Client.UI.Interfaces;
using System.Windows;
using Client.UI.Managers;
using Client.Communication;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.Global.Extensions;
using System.Reactive.Linq;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Settings;
using System.Dynamic;
using NLog;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class StockTicketViewModel : StateAwareViewModel, ISupportParentViewModel, IOrderAwareViewModel, IEntryConfigurationAwareViewModel, ISupportOpenTicketCommand, IQuoteAwareViewModel, ISupportWindowTitle, ITicketFontSetting
    {
        /// <summary>
        /// Held so Closing can dispose the provider's connection-state feed; it is assigned only in
        /// the constructor.
        /// </summary>
        private IDisposable connectionStateSubscription;
        /// <summary>
        /// Latest name record for the current symbol. It is null until the first non-null value
        /// arrives and again after UnRegisterSymbol, and then the title has no name part.
        /// </summary>
        private ExpandoObject merData;
        /// <summary>
        /// At most one name subscription is live at a time: RegisterSymbol disposes the previous
        /// one, and UnRegisterSymbol disposes and clears it.
        /// </summary>
        private IDisposable merDataSubscription;
        public virtual object ParentViewModel { get; set; }
        public virtual BindableOEMessage OrderInfo { get; set; }
        /// <summary>
        /// The code here keeps exactly one item in this collection: live quote data for the current
        /// symbol, or InitData.
        /// </summary>
        public virtual ObservableCollection<L1QuoteData> QuotesData { get; set; }
        public virtual StockTicketSettings StockTicketSettings { get; set; }
        /// <summary>
        /// Both read through StockTicketSettings, so they follow whichever settings object is
        /// assigned, and they would throw if read while it is null.
        /// </summary>
        public virtual TicketSettings TicketSettings { get => StockTicketSettings.TicketSettings; }
        public virtual L1MarketDataSettings L1Mktdata { get => StockTicketSettings.MktDataSettings; }
        public virtual bool IsShowSymbolAndText { get; set; }
        public virtual bool IsModify { get; set; }
        public virtual bool ForceSide { get; set; }
        public virtual bool IsCustomization { get; set; }

        public virtual Guid UniqueKey { get; set; }

        public virtual int TicketRowSize { get; set; }
        public virtual Subject<bool> RequestClearFields { get; set; }

        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox { get { return null; } }
        public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; }
        public virtual bool IsConfirmationMessageboxAllowed { get; set; }

        public virtual int ConnectionState { get; set; }

        public virtual FontSettings FontSettings { get; set; }
        public L1Quote QuoteInfo { get; set; }
        /// <summary>
        /// Shared empty quote object shown when no symbol is set or the provider returns nothing.
        /// The same instance is reused each time.
        /// </summary>
        public virtual L1QuoteData InitData { get; set; } = new L1QuoteData();
        public virtual string BaseTitle { get; set; }
        public virtual string WindowTitle { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }

        public StockTicketViewModel()
        {
            Name = "StockTicketViewModel";
            // The state is moved onto the dispatcher before it is stored, because ConnectionState
            // feeds UI bindings. The enum is kept as its integer value.
            IStreamableDataProvider l1Provider = Helper.GetL1Provider();
            connectionStateSubscription = l1Provider.ConnectionState
                                                    .ObserveOnDispatcher()
                                                    .Subscribe(x => ConnectionState = (int)x);

            OrderInfo = new BindableOEMessage();
            IsModify = false;
            IsShowSymbolAndText = true;
            StockTicketSettings = Managers.Settings.Instance.StockTicketSettings;
            RequestClearFields = new Subject<bool>();
            FontSettings = StockTicketSettings.WindowFontSettings;
            QuotesData = new ObservableCollection<L1QuoteData>();
            // QuoteInfo wraps the same InitData instance that QuotesData shows, so both start out
            // empty.
            QuotesData.Add(InitData);
            QuoteInfo = new L1Quote();
            QuoteInfo.Quote = InitData;
            QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;

            OrderInfo.PropertyChanged += OnOrderInfoPropertyChanged;
            // The handler is attached weakly to the shared settings instance, so it does not keep
            // a closed ticket alive.
            PropertyChangedEventManager.AddHandler(StockTicketSettings, OnStockTicketSettings_PropertyChanged, string.Empty);
            // Copied once here and refreshed by OnStockTicketSettings_PropertyChanged.
            IsConfirmationMessageboxAllowed = StockTicketSettings.IsConfirmationMessageboxAllowed;


        }

        /// <summary>
        /// Registered with an empty property name, so any settings change recopies both values,
        /// whatever property changed.
        /// </summary>
        private void OnStockTicketSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsConfirmationMessageboxAllowed = StockTicketSettings.IsConfirmationMessageboxAllowed;
            FontSettings = StockTicketSettings.WindowFontSettings;
        }

        /// <summary>
        /// Replaces any earlier name subscription before starting a new one. Otherwise a late name
        /// from the previous symbol could overwrite the title. Returns null when the provider has
        /// no quote data, and callers then fall back to the InitData placeholder.
        /// </summary>
        private L1QuoteData RegisterSymbol(string symbol)
        {
            merDataSubscription?.Dispose();
            merDataSubscription = Helper.GetMERDataFromProvider<IObservable<ExpandoObject>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted)
            .Subscribe((MERData) =>
            {
                // Null values are skipped, so the last known name stays in the title.
                if (MERData == null)
                    return;
                var name = MERData.GetValueOrDefault<string>("Name");
                // Stored before the title is rebuilt, because SetWindowTitleWithHaltReason reads
                // this field rather than the callback argument.
                merData = MERData;
                SetWindowTitleWithHaltReason();
            });
            var quoteData = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            if (quoteData == null) return null;
            return quoteData;
        }


        private void UnRegisterSymbol(string symbol)
        {
            merDataSubscription?.Dispose();
            merDataSubscription = null;
            merData = null;
            // Clearing merData means a title built before the next name arrives has no name part.
            Helper.UnSubscribeL1QuoteDataFromProvider(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
        }

        private void L1Quote_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name signals that all properties changed, so the title is rebuilt
            // then too. Other quote fields, such as prices, do not touch the title.
            if (e.PropertyName == "TradingStatusDetail" || e.PropertyName == "TradingStatusReasonDetail" || e.PropertyName == "" || e.PropertyName == "OTCMarketTier")
            {
                SetWindowTitleWithHaltReason();
            }
        }


        private void SetWindowTitleWithHaltReason()
        {
            var name = (merData != null) ? merData.GetValueOrDefault<string>("Name") : "";
            // Example: status "Halted" with no reason and tier "Pink" give " [Halted: Reason
            // Unknown]" and " [Tier: Pink]". With no status the reason part is empty, even when a
            // reason detail exists.
            var reason = string.IsNullOrEmpty(QuoteInfo.TradingStatusDetail) ? "" : string.IsNullOrEmpty(QuoteInfo.TradingStatusReasonDetail) ? " [" + QuoteInfo.TradingStatusDetail + ": Reason Unknown]" : " [" + QuoteInfo.TradingStatusDetail + ": " + QuoteInfo.TradingStatusReasonDetail + "]";
            var OTCMarketTier = string.IsNullOrEmpty(QuoteInfo.OTCMarketTier) ? "" : " [Tier: " + QuoteInfo.OTCMarketTier + "]";
            SetWindowTitle(name, reason, OTCMarketTier);
        }

        /// <summary>
        /// On a symbol change the old symbol is unsubscribed first, using QuoteInfo.Symbol because
        /// OrderInfo.Symbol already holds the new value. QuotesData is then refilled with exactly
        /// one item: live data for a symbol, or the shared InitData placeholder when the field is
        /// cleared or no quote data is returned.
        /// </summary>
        protected void OnOrderInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Symbol")
            {
                if (!string.IsNullOrEmpty(QuoteInfo.Symbol))
                    UnRegisterSymbol(QuoteInfo.Symbol);
                QuotesData.Clear();
                if (!string.IsNullOrEmpty(OrderInfo.Symbol))
                {
                    // Falls back to InitData when the provider returns null, so QuotesData still
                    // ends with one item.
                    L1QuoteData symObj = RegisterSymbol(OrderInfo.Symbol) ?? InitData;
                    QuotesData.Add(symObj);
                    QuoteInfo.Quote = symObj;
                    // Set after the new feed is registered, so it names the symbol to unsubscribe
                    // on the next change or on Closing.
                    QuoteInfo.Symbol = OrderInfo.Symbol;
                    SetWindowTitleWithHaltReason();
                }
                else
                {
                    QuotesData.Add(InitData);
                    QuoteInfo.Quote = InitData;
                    QuoteInfo.Symbol = string.Empty;
                    // With no symbol, the title reverts to the parent's base title with no name,
                    // status or tier.
                    SetWindowTitle(null);
                }
            }
        }

        /// <summary>
        /// Called by the POCO framework when ParentViewModel is set. It subscribes to the parent's
        /// PropertyChanged so later parent changes arrive through NotifyProperty_PropertyChanged.
        /// It then copies the current open-ticket details and title fields, and registers this view
        /// model with a parent that holds state.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            if (ParentViewModel == null) return;
            ISupportOpenTicketCommand parent = ParentViewModel as ISupportOpenTicketCommand;
            if (parent != null)
            {
                INotifyPropertyChanged newparent = parent as INotifyPropertyChanged;
                if (newparent != null)
                {
                    newparent.PropertyChanged += this.NotifyProperty_PropertyChanged;
                }
                SetOpenTicketCommandField(parent.OpenTicketCommandDetails);

            }
            if (ParentViewModel == null) return;
            ISupportWindowTitle parentViewModel = ParentViewModel as ISupportWindowTitle;
            if (parentViewModel != null)
            {
                SetWindowTitleFields(parentViewModel.BaseTitle, parentViewModel.WindowTitle);
            }

            if (ParentViewModel is IStateInfoHolder iStateInfoHolderParent)
            {
                iStateInfoHolderParent.RegisterState(this);
            }
        }

        /// <summary>
        /// Mirrors parent property changes into this ticket. The command and title branches return
        /// early if the parent has become null. The TicketWindowViewModel cases are checked on
        /// every event that gets past them.
        /// </summary>
        private void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "OpenTicketCommandDetails")
            {
                if (ParentViewModel == null) return;
                ISupportOpenTicketCommand viewModel = ParentViewModel as ISupportOpenTicketCommand;
                if (viewModel != null)
                {
                    SetOpenTicketCommandField(viewModel.OpenTicketCommandDetails);
                }
            }
            if (e.PropertyName == "BaseTitle" || e.PropertyName == "WindowTitle")
            {
                if (ParentViewModel == null) return;
                ISupportWindowTitle parentViewModel = ParentViewModel as ISupportWindowTitle;
                if (parentViewModel != null)
                {
                    SetWindowTitleFields(parentViewModel.BaseTitle, parentViewModel.WindowTitle);
                }
            }
            var tempParent = ParentViewModel as TicketWindowViewModel;
            if (tempParent != null)
                switch (e.PropertyName)
                {
                    case "ColorArgs":
                        ChangeColor(tempParent.ColorArgs);
                        break;
                    case "IsCustomization":
                        IsCustomization = tempParent.IsCustomization;
                        break;
                    case "UniqueKey":
                        UniqueKey = tempParent.UniqueKey;
                        break;
                    case "TicketRowSize":
                        TicketRowSize = tempParent.TicketRowSize;
                        break;
                }
        }

        private void SetOpenTicketCommandField(OpenTicketCommandDetails openTicketCommandDetails)
        {
            if (openTicketCommandDetails == null) return;
            OpenTicketCommandDetails = openTicketCommandDetails;
            // A null field keeps the current value for IsModify. ForceSide stays true only if it
            // was already true and the details carry a Side. Example: ForceSide null, current
            // ForceSide true and Side empty give false.
            IsModify = openTicketCommandDetails.IsModify ?? IsModify;
            ForceSide = openTicketCommandDetails.ForceSide ?? (ForceSide && !String.IsNullOrEmpty(openTicketCommandDetails.Side));
        }

        private void SetWindowTitleFields(string baseTitle, string windowTitle)
        {
            // Assigning WindowTitle triggers OnWindowTitleChanged, which writes the value back to
            // the parent.
            BaseTitle = baseTitle;
            WindowTitle = windowTitle;
        }

        /// <summary>
        /// To be called when the ticket closes. It releases the quote and name feeds for the
        /// current symbol, and then the connection-state feed.
        /// </summary>
        public void Closing()
        {
            if (!string.IsNullOrEmpty(QuoteInfo.Symbol))
                UnRegisterSymbol(QuoteInfo.Symbol);
            connectionStateSubscription?.Dispose();
        }

        /// <summary>
        /// The value is pushed only when the parent is a TicketWindowViewModel. It runs on
        /// every IsModify change, including the one in the constructor.
        /// </summary>
        protected void OnIsModifyChanged()
        {
            if (ParentViewModel is TicketWindowViewModel ticketParent)
                ticketParent.IsModify = IsModify;
        }
         /// <summary>
         /// Example: parent BaseTitle "Stock Ticket", title "Foo", reason " [Halted: News]" give
         /// "Stock Ticket [Foo] [Halted: News]". The result is also stored in this BaseTitle, which
         /// GetState saves. Nothing happens unless the parent implements ISupportWindowTitle.
         /// </summary>
         void SetWindowTitle(string title, string HaltReason = "", string OTCMarketTier = "")
        {
            if (ParentViewModel != null)
            {
                var parent = ParentViewModel as ISupportWindowTitle;
                if (parent != null)
                {
                    if (string.IsNullOrEmpty(title))
                    {
                        parent.WindowTitle = BaseTitle = (parent.BaseTitle + HaltReason + OTCMarketTier);
                        return;
                    }
                    else
                    {
                        parent.WindowTitle = BaseTitle = $"{parent.BaseTitle} [{title}]{HaltReason}{OTCMarketTier}";
                    }
                };
            }
        }

        /// <summary>
        /// POCO change callback for WindowTitle that forwards this ticket's title to the parent, if
        /// the parent implements ISupportWindowTitle.
        /// </summary>
        public void OnWindowTitleChanged()
        {
            if (ParentViewModel != null)
            {
                var parent = ParentViewModel as ISupportWindowTitle;
                if (parent != null)
                {
                    parent.WindowTitle = WindowTitle;
                };
            }
        }

        /// <summary>
        /// Stores the parent's color arguments so bindings to ColorArgs pick up the change.
        /// </summary>
        public void ChangeColor(RoutedEventArgs args)
        {
            ColorArgs = args;
        }
        /// <summary>
        /// Adds the composed BaseTitle to the state from the base class. SetState below passes the
        /// whole state to the base class.
        /// </summary>
        public override ExpandoObject GetState()
        {
            dynamic state = base.GetState();
            state.BaseTitle = BaseTitle;
            return state;
        }
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
        }
    }
}
