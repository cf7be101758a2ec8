/*
 * Drives an option order ticket by keeping its quote rows, title and parent-supplied flags in step
 * with the order being edited. A change to OrderInfo.Symbol is queued on the dispatcher; it then
 * swaps the equity L1 subscription, restarts the MER data stream and drops any option subscription
 * whose underlying no longer matches. Option contract data arrives through the parent's
 * TicketOperation change, which fills the order fields and subscribes option L1 quotes via
 * RegisterOptionL1Data. Trading status changes on QuoteInfo and MER names both feed
 * SetWindowTitleWithHaltReason, which writes the title back onto the parent. Closing must be
 * called to release the provider subscriptions this class holds.
 */
using Client.Communication;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using Client.Providers.Interfaces;
using DynamicData.Binding;
using static Client.UI.Data.StaticData;
using System.ComponentModel;
using System.Windows.Threading;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Client.UI.ViewModels
{
    [POCOViewModel()]
    public class OptionTicketViewModel : StateAwareViewModel, ISupportParentViewModel, IOrderAwareViewModel, IEntryConfigurationAwareViewModel, ISupportOpenTicketCommand, IQuoteAwareViewModel, ISupportWindowTitle, ITicketFontSetting, ISupportFlyout
    {
        /// <summary>
        /// Connection-state stream of the option L1 provider; disposed in Closing.
        /// </summary>
        private IDisposable connectionStateSubscription;
        /// <summary>
        /// Latest MER record for the current symbol; its "Name" entry goes into the window title,
        /// and null means no record has arrived yet.
        /// </summary>
        private ExpandoObject merData;
        /// <summary>
        /// Single active MER stream; GetSymbolData disposes the old one before starting another.
        /// </summary>
        private IDisposable merDataSubscription;

        public virtual object ParentViewModel { get; set; }
        public virtual BindableOEMessage OrderInfo { get; set; }
        public virtual ENTicketType TicketType { get; set; } = ENTicketType.Standalone;
        public virtual ObservableCollection<L1QuoteData> QuotesData { get; set; }
        public virtual OptionTicketSettings OptionTicketSettings { get; set; }
        public virtual TicketSettings TicketSettings => OptionTicketSettings.TicketSettings;
        public virtual L1MarketDataSettings L1Mktdata => OptionTicketSettings.MktDataSettings;
        public virtual bool IsShowSymbolAndText { get; set; }
        public virtual bool IsModify { get; set; }
        public virtual bool ForceSide { get; set; }
        public virtual Subject<bool> RequestClearFields { get; set; }
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox => null;
        public virtual OpenTicketCommandDetails OpenTicketCommandDetails { get; set; }
        public virtual List<string> FirmAccount { get; set; }
        public virtual string FilteredFirm { get; set; }
        public virtual bool IsConfirmationMessageboxAllowed { get; set; }
        public virtual bool ShowConnectionIndicator { get; set; } = true;
        public virtual int ConnectionState { get; set; }
        public virtual FontSettings FontSettings { get; set; }
        /// <summary>
        /// Placeholder quote shown while no option contract is subscribed, so QuotesData always
        /// holds exactly one row after each reset.
        /// </summary>
        public virtual L1QuoteData InitData { get; set; } = new L1QuoteData();

        public L1Quote QuoteInfo { get; set; }

        public virtual string BaseTitle { get; set; }
        public virtual string WindowTitle { get; set; }
        public virtual RoutedEventArgs ColorArgs { get; set; }

        /// <summary>
        /// Equity symbols subscribed through RegisterEquitySymbol; every symbol change removes the
        /// last entry before adding, so in this class it holds at most one symbol.
        /// </summary>
        private List<string> subscribedSymbols = new List<string>();
        /// <summary>
        /// The parent whose PropertyChanged is wired to NotifyProperty_PropertyChanged, kept so it
        /// can be detached when the parent changes.
        /// </summary>
        private INotifyPropertyChanged subscribedParent;

        public OptionSymbolData OptSymbolData { get; set; }
        public virtual WindowSourceType SourceType { get; set; }


        public FlyoutViewModel FlyoutViewModel { get; set; }
        public virtual ENTicketOperations TicketOperation { get; set; }


        public OptionTicketViewModel()
        {
            Name = nameof(OptionTicketViewModel);

            var optionl1provider = Helper.GetOptionL1Provider();
            // ObserveOnDispatcher moves each state value onto the UI thread before it is written
            // to the bound ConnectionState.
            connectionStateSubscription = ((IStreamableDataProvider<ExpandoObject>)optionl1provider).ConnectionState.ObserveOnDispatcher()
                .Subscribe(x => ConnectionState = (int)x);

            OrderInfo = new BindableOEMessage();
            IsModify = false;
            IsShowSymbolAndText = true;
            OptionTicketSettings = Managers.Settings.Instance.OptionStockTicketSettings;
            RequestClearFields = new Subject<bool>();
            FontSettings = OptionTicketSettings.WindowFontSettings;
            QuotesData = new ObservableCollection<L1QuoteData>();
            QuotesData.Add(InitData);
            QuoteInfo = new L1Quote
            {
                Quote = InitData
            };

            // These handlers are attached here and never detached in this class; the one on the
            // shared settings is weak, so it does not keep a closed ticket alive.
            QuoteInfo.PropertyChanged += L1Quote_PropertyChanged;
            OrderInfo.PropertyChanged += OnOrderInfoPropertyChanged;
            PropertyChangedEventManager.AddHandler(OptionTicketSettings, OnStockTicketSettings_PropertyChanged, string.Empty);
            IsConfirmationMessageboxAllowed = OptionTicketSettings.IsConfirmationMessageboxAllowed;
        }

        /// <summary>
        /// Re-reads both mirrored settings on any change, since the weak handler is registered with
        /// an empty property name and so receives every property change.
        /// </summary>
        private void OnStockTicketSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsConfirmationMessageboxAllowed = OptionTicketSettings.IsConfirmationMessageboxAllowed;
            FontSettings = OptionTicketSettings.WindowFontSettings;
        }

        /// <summary>
        /// Disposing first keeps only one MER stream alive; each non-null record replaces merData
        /// and refreshes the title, so the name appears as soon as data arrives.
        /// </summary>
        private void GetSymbolData(string symbol)
        {
            merDataSubscription?.Dispose();
            merDataSubscription = Helper.GetMERDataFromProvider<IObservable<ExpandoObject>>(symbol, StaticData.Instance.MarketDataAggrementsAccepted)
                .Subscribe(MERData =>
                {
                    if (MERData != null)
                    {
                        MERData.GetValueOrDefault("Name", default(string));
                        merData = MERData; SetWindowTitleWithHaltReason();
                    }
                });
        }

        /// <summary>
        /// Replaces the option quote subscription: the old OSI symbol is unsubscribed, the single
        /// quote row is swapped, and QuoteInfo follows it. A null argument falls back to the
        /// InitData placeholder with an empty symbol.
        /// </summary>
        public void RegisterOptionL1Data(Client.MktLibBO.BusinessObjects.OptionSymbolData symbolData)
        {
            if (OptSymbolData != null && !string.IsNullOrEmpty(OptSymbolData.OSISymbol))
            {
                UnRegisterSymbol(OptSymbolData);
            }
            QuotesData.Clear();
            OptSymbolData = symbolData;
            if (OptSymbolData!= null)
            {

                var L1data = Helper.GetOptionL1QuoteDataFromProvider<L1QuoteData>(string.Empty, symbolData.OSISymbol, StaticData.Instance.MarketDataAggrementsAccepted);
                QuotesData.Add(L1data);
                QuoteInfo.Quote = L1data;
                // The quote is tagged with the order's underlying symbol, not the OSI symbol.
                QuoteInfo.Symbol = OrderInfo.Symbol;
            }
            else
            {
                QuotesData.Add(InitData);
                QuoteInfo.Quote = InitData;
                QuoteInfo.Symbol = string.Empty;
            }
           
        }

        private void UnRegisterSymbol(Client.MktLibBO.BusinessObjects.OptionSymbolData optionSymbolData)
        {
            Helper.UnSubscribeOptionL1QuoteDataFromProvider(string.Empty,optionSymbolData.OSISymbol,
                                                             StaticData.Instance.MarketDataAggrementsAccepted);
        }

        /// <summary>
        /// An empty property name means all properties changed, so the title is rebuilt then as
        /// well.
        /// </summary>
        private void L1Quote_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(L1Quote.TradingStatusDetail) || e.PropertyName == nameof(L1Quote.TradingStatusReasonDetail) || e.PropertyName == "")
            {
                SetWindowTitleWithHaltReason();
            }
        }

        /// <summary>
        /// Returns null without recording the symbol when the provider gives no quote, so only
        /// symbols that actually returned data are later unsubscribed.
        /// </summary>
        private L1QuoteData RegisterEquitySymbol(string symbol)
        {
            var quote = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            if (quote == null) return null;
            subscribedSymbols.Add(symbol);
            return quote;
        }



        /// <summary>
        /// Chooses the title from the trading status and MER name. With status "Halted", reason
        /// "News" and name "ABC", the suffix is "[Halted: News]"; a status without a reason gives
        /// "[Halt Reason: Reason Unknown]", with an empty name if no MER data exists yet. With no
        /// status and no MER data the title is left unchanged.
        /// </summary>
        private void SetWindowTitleWithHaltReason()
        {
            if (!string.IsNullOrEmpty(QuoteInfo.TradingStatusDetail) && !string.IsNullOrEmpty(QuoteInfo.TradingStatusReasonDetail) && merData != null)
            {
                SetWindowTitle(merData.GetValueOrDefault("Name", default(string)), $"[{QuoteInfo.TradingStatusDetail}: {QuoteInfo.TradingStatusReasonDetail}]");
            }
            else if (!string.IsNullOrEmpty(QuoteInfo.TradingStatusDetail) && merData != null)
            {
                SetWindowTitle(merData.GetValueOrDefault("Name", default(string)), " [Halt Reason: Reason Unknown]");
            }
            else if (!string.IsNullOrEmpty(QuoteInfo.TradingStatusDetail) && merData == null)
            {
                SetWindowTitle("", " [Halt Reason: Reason Unknown]");
            }
            else if (string.IsNullOrEmpty(QuoteInfo.TradingStatusDetail) && merData != null)
            {
                SetWindowTitle(merData.GetValueOrDefault("Name", default(string)), "");
            }
        }

        /// <summary>
        /// The work is queued on the dispatcher of the raising thread, so it runs after the current
        /// property change finishes rather than inside it.
        /// </summary>
        protected void OnOrderInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                if (e.PropertyName == "Symbol")
                {
                    // An option contract whose underlying differs from the new symbol is dropped
                    // together with its MER data, so a stale name or quote cannot appear for the
                    // new symbol.
                    if (OptSymbolData != null && OptSymbolData.Symbol != OrderInfo.Symbol)
                    {
                        UnRegisterSymbol(OptSymbolData);
                        merDataSubscription?.Dispose();
                        merDataSubscription = null;
                        merData = null;
                        QuotesData.Clear();
                        OptSymbolData = null;
                    }
                    if (!string.IsNullOrEmpty(OrderInfo.Symbol))
                    {
                        GetSymbolData(OrderInfo.Symbol);
                        SetWindowTitleWithHaltReason();
                        // The previous equity subscription is removed before the new one is added,
                        // which keeps subscribedSymbols at one entry.
                        if (subscribedSymbols.Any())
                        {
                            Helper.UnSubscribeL1QuoteDataFromProvider(subscribedSymbols.LastOrDefault(), StaticData.Instance.MarketDataAggrementsAccepted);
                            subscribedSymbols.Remove(subscribedSymbols.LastOrDefault());
                        }
                        RegisterEquitySymbol(OrderInfo.Symbol);
                    }
                    else
                    {
                        // An empty symbol leaves only the parent's base title.
                        SetWindowTitle(null, "");
                    }
                }
            });
        }

        /// <summary>
        /// Parent wiring follows the capabilities the parent exposes. Each interface it implements
        /// adds its own handler or copied fields, and NotifyProperty_PropertyChanged is
        /// subscribed at most once, to the current parent only.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            // Detaching first ensures the old parent can no longer push changes into this ticket.
            if (subscribedParent != null)
            {
                subscribedParent.PropertyChanged -= NotifyProperty_PropertyChanged;
                subscribedParent = null;
            }
            if (ParentViewModel != null)
            {
                var s = ParentViewModel as ISupportOpenTicketCommand;
                if (s != null)
                {
                    var o = s as INotifyPropertyChanged;
                    // The null check matters for parents that implement both
                    // ISupportOpenTicketCommand and ISupportTicketPopulate: the second branch then
                    // sees the handler already attached and does not add it twice.
                    if (o != null && subscribedParent == null)
                    {
                        o.PropertyChanged += new PropertyChangedEventHandler(NotifyProperty_PropertyChanged);
                        subscribedParent = o;
                    }
                    SetOpenTicketCommandField(s.OpenTicketCommandDetails);
                }
            };

            if (ParentViewModel != null)
            {
                var s = ParentViewModel as ISupportWindowTitle;
                if (s != null)
                {
                    this.SetWindowTitleFields(s.BaseTitle, s.WindowTitle);
                }
            };

            // Parents holding state info take this ticket into their state bookkeeping.
            if (this.ParentViewModel is IStateInfoHolder)
            {
                (this.ParentViewModel as IStateInfoHolder).RegisterState(this);

            }

            if (ParentViewModel is ISupportTicketPopulate)
            {
                var ticketPopulatingVM = this.ParentViewModel as ISupportTicketPopulate;

                SourceType = ticketPopulatingVM.WindowSourceType;

                // A parent that populates tickets makes this an embedded ticket, which hides the
                // connection indicator.
                TicketType = ENTicketType.Embedded;
                if (TicketType == ENTicketType.Embedded)
                {
                    ShowConnectionIndicator = false;
                }

                var o = ParentViewModel as INotifyPropertyChanged;
                if (o != null && subscribedParent == null)
                {
                    o.PropertyChanged += new PropertyChangedEventHandler(NotifyProperty_PropertyChanged);
                    subscribedParent = o;
                }

            }
            // Firm lists are copied once here; later changes on the window view model are not
            // picked up by this handler.
            if (ParentViewModel != null)
            {
                var s = ParentViewModel as OptionTicketWindowViewModel;
                if (s != null)
                {
                    FirmAccount = s.FirmAccount;
                    FilteredFirm = s.FilteredFirm;
                }
            }
        }
        /// <summary>
        /// Relays parent changes: open-ticket details, title fields, the confirmation flag and
        /// ticket operations each update only their own part of this ticket.
        /// </summary>
        void NotifyProperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ParentViewModel is null)
                return;

            switch (e.PropertyName)
            {
                case nameof(ISupportOpenTicketCommand.OpenTicketCommandDetails):
                    {
                        if (ParentViewModel != null)
                        {
                            var s = ParentViewModel as ISupportOpenTicketCommand;
                            if (s != null)
                            {
                                SetOpenTicketCommandField(s.OpenTicketCommandDetails);
                            }
                        };
                        break;
                    }
                // The pattern matches either name; both refresh the title pair from the parent.
                case nameof(BaseTitle) or nameof(WindowTitle):
                    {
                        if (ParentViewModel != null)
                        {
                            var s = ParentViewModel as ISupportWindowTitle;
                            if (s != null)
                            {
                                SetWindowTitleFields(s.BaseTitle, s.WindowTitle);
                            }
                        };

                        break;
                    }
                default:
                    break;
            }

            if (ParentViewModel is IEntryConfigurationAwareViewModel)
            {
                var s = ParentViewModel as IEntryConfigurationAwareViewModel;
                if (s != null)
                {
                    if (e.PropertyName == nameof(IEntryConfigurationAwareViewModel.IsConfirmationMessageboxAllowed))
                    {
                        IsConfirmationMessageboxAllowed = s.IsConfirmationMessageboxAllowed;
                    }
                }
            }
            if (this.ParentViewModel is ISupportTicketPopulate)
            {
                if (e.PropertyName == nameof(ISupportTicketPopulate.TicketOperation))
                {
                    var ticketPopulatingVM = this.ParentViewModel as ISupportTicketPopulate;
                    switch (ticketPopulatingVM.TicketOperation)
                    {
                        // Population only runs when the parent flags IsPopulateTicket and its
                        // TicketData is an OptionSymbolData; otherwise nothing is changed.
                        case ENTicketOperations.PopulateOptionContract:
                            {
                                if (!ticketPopulatingVM.IsPopulateTicket)
                                {
                                    return;
                                }
                                if (ticketPopulatingVM.TicketData is OptionSymbolData optionSymbolData)
                                {
                                    TicketOperation = ticketPopulatingVM.TicketOperation;
                                    OrderInfo.OptionSymbol = optionSymbolData.OptionSymbol;
                                    OrderInfo.ExpiryDate = optionSymbolData.Expiry;
                                    OrderInfo.StrikePrice = optionSymbolData.StrikePrice;
                                    // 'P' maps to "0" and any other value to "1"; the permission
                                    // check below reads the same codes back as Put and Call.
                                    OrderInfo.PutOrCall = optionSymbolData.PutOrCall == 'P' ? "0" : "1";
                                    this.RegisterOptionL1Data(optionSymbolData);

                                    // The contract is still loaded when the side is not permitted;
                                    // only an error message is shown.
                                    if (!string.IsNullOrWhiteSpace(OrderInfo.PutOrCall) && !StaticData.Instance.CmbPutCall.Contains(OrderInfo.PutOrCall))
                                    {
                                        MessageBox.ShowMessage("You're not permitted for " + (OrderInfo.PutOrCall == "0" ? "Put" : "Call"), "Error", MessageButton.OK, MessageIcon.Error);
                                    }

                                    // Resetting to None lets a later operation of the same kind
                                    // raise a change again.
                                    TicketOperation = ENTicketOperations.None;
                                }
                                break;
                            }
                        case ENTicketOperations.SymbolChanged:
                            {
                                // ClearFields is set before the symbol so observers of
                                // TicketOperation can clear the ticket first; the symbol change
                                // then runs through OnOrderInfoPropertyChanged.
                                TicketOperation = ENTicketOperations.ClearFields;
                                {
                                    OrderInfo.Symbol = ticketPopulatingVM.TicketSymbol;
                                    TicketOperation = ENTicketOperations.None;
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Null details leave all fields untouched.
        /// </summary>
        private void SetOpenTicketCommandField(OpenTicketCommandDetails openTicketCommandDetails)
        {
            if (openTicketCommandDetails == null)
            {
                return;
            }
            this.OpenTicketCommandDetails = openTicketCommandDetails;
            // A null IsModify keeps the current value.
            IsModify = openTicketCommandDetails.IsModify ?? IsModify;
            // As written, ?? binds looser than &&: a ForceSide supplied by the details is used as
            // is; otherwise the current ForceSide is kept only when Side is non-empty.
            ForceSide = openTicketCommandDetails.ForceSide ?? ForceSide && !string.IsNullOrEmpty(openTicketCommandDetails.Side);
        }
        void SetWindowTitleFields(string baseTitle, string windowTitle)
        {
            this.BaseTitle = baseTitle;
            this.WindowTitle = windowTitle;
        }


        /// <summary>
        /// Releases option L1, equity L1, MER and connection-state subscriptions; subscribedSymbols
        /// holds at most one entry, so unsubscribing the last one covers it.
        /// </summary>
        public void Closing()
        {
            if (OptSymbolData != null)
            {
                UnRegisterSymbol(OptSymbolData);
            }
            if (subscribedSymbols.Any())
            {
                Helper.UnSubscribeL1QuoteDataFromProvider(subscribedSymbols.LastOrDefault(), StaticData.Instance.MarketDataAggrementsAccepted);
                subscribedSymbols.Clear();
            }
            merDataSubscription?.Dispose();
            merDataSubscription = null;



            connectionStateSubscription?.Dispose();
        }

        /// <summary>
        /// Invoked on IsModify changes and mirrors the flag to the parent, which is cast directly
        /// to OptionTicketWindowViewModel.
        /// </summary>
        protected void OnIsModifyChanged()
        {
            var ticketWindowVM = (OptionTicketWindowViewModel)((ISupportParentViewModel)this).ParentViewModel;
            ticketWindowVM.IsModify = IsModify;
        }

        /// <summary>
        /// Builds the title from the parent's base title. For base "Option Ticket", title "ABC" and
        /// suffix "[Halted: News]" it gives "Option Ticket [ABC] [Halted: News]". The same string
        /// is stored in this ticket's BaseTitle and the parent's WindowTitle.
        /// </summary>
        void SetWindowTitle(string title, string HaltReason = "")
        {
            if (this.ParentViewModel != null)
            {
                var s = ParentViewModel as ISupportWindowTitle;
                if (s != null)
                {
                    if (string.IsNullOrEmpty(title))
                    {
                        s.WindowTitle = BaseTitle = s.BaseTitle + " " + HaltReason;
                    }
                    else
                        s.WindowTitle = BaseTitle = $"{s.BaseTitle} [{title}] {HaltReason}";
                }
            }
        }

        /// <summary>
        /// Pushes this ticket's WindowTitle to the parent whenever it changes.
        /// </summary>
        public void OnWindowTitleChanged()
        {
            if (this.ParentViewModel != null)
            {
                var s = ParentViewModel as ISupportWindowTitle;
                if (s != null)
                {
                    s.WindowTitle = WindowTitle;
                }
            }
        }

        /// <summary>
        /// Does nothing unless an option contract with an OSI symbol is loaded; otherwise it
        /// unsubscribes and restores the InitData placeholder row.
        /// </summary>
        public void ClearL1OptionData()
        {
            if (OptSymbolData != null && !string.IsNullOrEmpty(OptSymbolData.OSISymbol))
            {
                UnRegisterSymbol(OptSymbolData);
                OptSymbolData = null;
                QuotesData.Clear();
                QuotesData.Add(InitData);
                QuoteInfo.Quote = InitData;
                QuoteInfo.Symbol = string.Empty;
            }
        }
        /// <summary>
        /// Adds BaseTitle to the state from the base class.
        /// </summary>
        public override ExpandoObject GetState()
        {
            dynamic clearBookKeepState = base.GetState();
            clearBookKeepState.BaseTitle = this.BaseTitle;
            return clearBookKeepState;
        }
        public override void SetState(ExpandoObject state)
        {
            base.SetState(state);
        }

    }
}
