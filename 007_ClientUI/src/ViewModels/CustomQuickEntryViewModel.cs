/*
 * Drives an order-entry panel that sits inside a host view model (stock ticket, quick-entry window
 * or Level II) and edits the order held in OrderInfo against the live quote in QuoteInfo.
 * Assigning ParentViewModel starts setup: OnParentViewModelChanged copies settings from whichever
 * host interfaces match, hooks PropertyChanged handlers on the host, the order and the quote, then
 * calls Initialize and applies any pending open-ticket request. The quantity is entered in one of
 * three modes, tracked by IsQuantity, IsDollar and IsPosition, and every mode switch or fractional
 * value updates DestinationType, the order type and the away-trade flags. The Buy, Sell and Short
 * methods set the side, then SendOrder takes the quantity from the active mode, runs checks and
 * hands a SendOrder or ReplaceOrder command to OrderManager. Under DevExpress POCO conventions,
 * each On…Changed method runs after the virtual property of the same name changes.
 */
#nullable enable
using Client.Global;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.LibBO.DTOs;
using Client.LibBO.StaticData;
using Client.LibBO.Transactional;
using Client.MktLibBO.BusinessObjects;
using SymbolData = Client.MktLibBO.BusinessObjects.SymbolData;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Utilities;
using Client.Services.Interfaces;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Messages;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Flyout;
using DevExpress.Xpf.LayoutControl;
using DynamicData;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;

namespace Client.UI.ViewModels
{
    /// <summary>
    /// A class representing CustomQuickEntry features.
    /// </summary>
    [POCOViewModel]
    public class CustomQuickEntryViewModel : StateAwareViewModel, ISupportParentViewModel, IOrderAwareViewModel, ISupportServices, ISupportLayoutCustomization
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the subscription to the host's clear-field requests. It is created in
        /// OnParentViewModelChanged and disposed in CurrentDispatcher_ShutdownStarted.
        /// </summary>
        IDisposable? clearFieldSubsription;
        IDisposable? locateSummarySubscription;
        SymbolData? symbolData;
        /// <summary>
        /// Subscription to symbol updates from the linked-window colour group. SubscribeForLinked
        /// replaces it and UnSubscribeForLinked disposes it.
        /// </summary>
        IDisposable? linkedWindowSubscription;
        /// <summary>
        /// Backing field for ServiceContainer, which creates it on first access.
        /// </summary>
        IServiceContainer? serviceContainer;
        /// <summary>
        /// RoutesAgainstAccount rebuilds the route list through this dispatcher, so it must be set
        /// before that method runs.
        /// </summary>
        public System.Windows.Threading.Dispatcher dispatcher = null!;
        private readonly ISymbolLookupService _symbolLookupService = null!;
        /// <summary>
        /// _lastSymbolHint keeps the newest hint typed, and _symbolSearching keeps the hint of the
        /// lookup now running. _isSearchInprogress lets only one lookup run at a time. When a
        /// lookup finishes, SearchSymbol compares the two hints to decide whether a newer one still
        /// needs a search.
        /// </summary>
        private string? _lastSymbolHint;
        private string? _symbolSearching;
        private bool _isSearchInprogress;
        /// <summary>
        /// Symbols entered on this ticket, newest first. OrderInfo_PropertyChanged inserts a symbol
        /// at index 0 only when no entry has the same title, and ShowRecentSubscribedSymbols shows
        /// this list as the MRU list.
        /// </summary>
        private readonly List<SymbolLookupDetail> _recentSubscribedSymbolsList = null!;

        /// <summary>
        /// A property representing parent view model.
        /// </summary>
        public virtual object? ParentViewModel {get;set;}

        /// <summary>
        /// A property representing order info.
        /// </summary>
        public virtual Client.UI.Data.BindableOEMessage? OrderInfo {get;set;}

        /// <summary>
        /// A property representing old o e message.
        /// </summary>
        public virtual IDictionary<string, object?>? OldOEMessage {get;set;}

        /// <summary>
        /// A property representing mru list.
        /// </summary>
        public virtual IList<SymbolLookupDetail>? MruList {get;set;}

        /// <summary>
        /// A property representing firm account.
        /// </summary>
        public virtual List<string>? FirmAccount {get;set;}

        /// <summary>
        /// A property representing filtered firm.
        /// </summary>
        public virtual string? FilteredFirm {get;set;}

        /// <summary>
        /// A property representing cmb accounts.
        /// </summary>
        public virtual ObservableKeyedCollection<string, ExpandoObject>? cmbAccounts {get;set;}

        /// <summary>
        /// A property representing ts.
        /// </summary>
        public virtual TicketSettings? ts {get;set;}

        /// <summary>
        /// A property representing gt d min value.
        /// </summary>
        public virtual DateTime? GTDMinValue {get;set;}

        /// <summary>
        /// A property representing gt d max value.
        /// </summary>
        public virtual DateTime? GTDMaxValue {get;set;}

        /// <summary>
        /// A property representing transact time max value.
        /// </summary>
        public virtual DateTime TransactTimeMaxValue {get;set;}

        /// <summary>
        /// A property representing transact time.
        /// </summary>
        public virtual DateTime? TransactTime {get;set;}

        /// <summary>
        /// A property representing is g t d pop up.
        /// </summary>
        public virtual bool IsGTDPopUp {get;set;}

        /// <summary>
        /// A property representing is g t d enabled.
        /// </summary>
        public virtual bool IsGTDEnabled {get;set;}

        /// <summary>
        /// A property representing is show symbol and text.
        /// </summary>
        public virtual bool IsShowSymbolAndText {get;set;}

        /// <summary>
        /// A property representing is modify.
        /// </summary>
        public virtual bool IsModify {get;set;}

        /// <summary>
        /// A property representing is level i i linked window.
        /// </summary>
        public virtual bool IsLevelIILinkedWindow {get;set;}

        /// <summary>
        /// A property representing is level i i window.
        /// </summary>
        public virtual bool IsLevelIIWindow {get;set;}

        /// <summary>
        /// A property representing cmb account selected.
        /// </summary>
        public virtual object? cmbAccountSelected {get;set;}

        /// <summary>
        /// A property representing selected route.
        /// </summary>
        public virtual object? SelectedRoute {get;set;}

        /// <summary>
        /// A property representing force side.
        /// </summary>
        public virtual bool ForceSide {get;set;}

        /// <summary>
        /// A property representing is away trade check.
        /// </summary>
        public virtual bool IsAwayTradeCheck {get;set;}

        /// <summary>
        /// A property representing is away trade allowed.
        /// </summary>
        public virtual bool IsAwayTradeAllowed {get;set;}

        /// <summary>
        /// A property representing is away trade disabled.
        /// </summary>
        public virtual bool IsAwayTradeDisabled {get;set;}

        /// <summary>
        /// A property representing contra_ exec give up.
        /// </summary>
        public virtual string? Contra_ExecGiveUp {get;set;}

        /// <summary>
        /// A property representing is contra.
        /// </summary>
        public bool IsContra {get;set;}

        /// <summary>
        /// A property representing is exec.
        /// </summary>
        public bool IsExec {get;set;}

        /// <summary>
        /// A property representing last order.
        /// </summary>
        public virtual BindableOEMessage? LastOrder {get;set;}

        /// <summary>
        /// A property representing general window settings.
        /// </summary>
        public virtual GeneralSettings? GeneralWindowSettings {get;set;}

        /// <summary>
        /// A property representing price type source.
        /// </summary>
        public virtual ObservableCollection<string>? PriceTypeSource {get;set;}

        /// <summary>
        /// A property representing parameter.
        /// </summary>
        public virtual object? Parameter {get;set;}

        /// <summary>
        /// A property representing is confirmation messagebox allowed.
        /// </summary>
        public bool IsConfirmationMessageboxAllowed { get; private set; }

        /// <summary>
        /// A property representing buy shortcut.
        /// </summary>
        public virtual MyKeyGestures? BuyShortCut {get;set;}

        /// <summary>
        /// A property representing sell shortcut.
        /// </summary>
        public virtual MyKeyGestures? SellShortCut {get;set;}

        /// <summary>
        /// A property representing s s shortcut.
        /// </summary>
        public virtual MyKeyGestures? SSShortCut {get;set;}

        /// <summary>
        /// A property representing clear shortcut.
        /// </summary>
        public virtual MyKeyGestures? ClearShortCut {get;set;}

        /// <summary>
        /// A property representing modify shortcut.
        /// </summary>
        public virtual MyKeyGestures? ModifyShortCut {get;set;}

        /// <summary>
        /// A property representing etb qty.
        /// </summary>
        public virtual long EtbQty {get;set;}
        /// <summary>
        /// Receives a new filter each time symbol or account changes. The filter matches locate
        /// summaries for the current symbol and account pair.
        /// </summary>
        private Subject<Func<LocateSummary, bool>> LocateSummaryFilterPredicateStream { get; set; } = null!;

        /// <summary>
        /// A property representing quote info.
        /// </summary>
        public virtual Client.UI.Data.L1Quote? QuoteInfo {get;set;}

        /// <summary>
        /// RegisterSymbol sets this after it obtains quote data. On dispatcher shutdown it decides
        /// whether the quote symbol is unsubscribed from the provider.
        /// </summary>
        bool isSymbolSubscribe { get; set; }

        /// <summary>
        /// A property representing window service.
        /// </summary>
        public virtual ICurrentWindowService? WindowService
        {
            // DevExpress POCO treats a virtual get-only service property as one to supply from its
            // generated proxy; the body as written returns null. CloseModfiy checks for null
            // before it closes a window, so without a service the modify path falls through to
            // closing the flyout.
            get { return null; }
        }

        /// <summary>
        /// A property representing price type.
        /// </summary>
        public virtual string? PriceType { get; set; }

        /// <summary>
        /// Colour code of the linked-window group this ticket is in. When it is empty or #00FFFFFF,
        /// symbol changes are not published to any group.
        /// </summary>
        string? selectedColor { get; set; }

        /// <summary>
        /// A property representing is show advanced options.
        /// </summary>
        public virtual bool IsShowAdvancedOptions {get;set;}

        /// <summary>
        /// A property representing is load global shortcuts.
        /// </summary>
        public virtual bool IsLoadGlobalShortcuts {get;set;}

        /// <summary>
        /// A property representing exec cmb thickness.
        /// </summary>
        public virtual Thickness ExecCmbThickness {get;set;}

        /// <summary>
        /// A property representing max floor thickness.
        /// </summary>
        public virtual Thickness MaxFloorThickness {get;set;}

        /// <summary>
        /// A property representing exec inst cmb selected.
        /// </summary>
        public virtual string? ExecInstCmbSelected {get;set;}

        /// <summary>
        /// A property representing lib b o order info.
        /// </summary>
        public virtual Order? LibBOOrderInfo {get;set;}

        /// <summary>
        /// A property representing price control text.
        /// </summary>
        public virtual string? PriceControlText {get;set;}


        /// <summary>
        /// A property representing is sell possible.
        /// </summary>
        public virtual bool IsSellPossible {get;set;}

        /// <summary>
        /// A property representing is modify fractional.
        /// </summary>
        public virtual bool IsModifyFractional {get;set;}

        /// <summary>
        /// A property representing position observable.
        /// </summary>
        public IObservableCache<Position, string>? PositionObservable {get;set;}

        /// <summary>
        /// A property representing position.
        /// </summary>
        public Position? _Position {get;set;}

        /// <summary>
        /// A property representing e t b h t b symbol.
        /// </summary>
        public virtual string? ETBHTBSymbol {get;set;}

        /// <summary>
        /// A property representing bar font setting.
        /// </summary>
        public virtual FontSettings? BarFontSetting {get;set;}

        /// <summary>
        /// A property representing source type.
        /// </summary>
        public virtual Client.UI.Data.WindowSourceType SourceType {get;set;}

        /// <summary>
        /// A property representing is advanced options checked.
        /// </summary>
        public virtual bool IsAdvancedOptionsChecked {get;set;}

        /// <summary>
        /// A property representing is position.
        /// </summary>
        public virtual bool IsPosition {get;set;}

        /// <summary>
        /// A property representing is dollar.
        /// </summary>
        public virtual bool IsDollar {get;set;}

        /// <summary>
        /// A property representing is quantity.
        /// </summary>
        public virtual bool IsQuantity {get;set;}

        /// <summary>
        /// A property representing dollar value.
        /// </summary>
        public virtual decimal DollarValue {get;set;}

        /// <summary>
        /// A property representing dollar complete qty.
        /// </summary>
        public virtual decimal DollarCompleteQty {get;set;}

        /// <summary>
        /// A property representing position complete qty.
        /// </summary>
        public virtual decimal PositionCompleteQty {get;set;}

        /// <summary>
        /// A property representing quantity complete qty.
        /// </summary>
        public virtual decimal QuantityCompleteQty {get;set;}
        
        /// <summary>
        /// A property representing is position value fractional.
        /// </summary>
        public virtual bool IsPositionValueFractional {get;set;}

        /// <summary>
        /// A property representing is dollar value fractional.
        /// </summary>
        public virtual bool IsDollarValueFractional {get;set;}

        /// <summary>
        /// A property representing is quantity value fractional.
        /// </summary>
        public virtual bool IsQuantityValueFractional {get;set;}

        /// <summary>
        /// A property representing is fractional orders allowed.
        /// </summary>
        public virtual bool IsFractionalOrdersAllowed {get;set;}

        /// <summary>
        /// A property representing is order creation allowed.
        /// </summary>
        public virtual bool IsOrderCreationAllowed {get;set;}

        /// <summary>
        /// A property representing is modify cancel allowed.
        /// </summary>
        public virtual bool IsModifyCancelAllowed {get;set;}

        /// <summary>
        /// A property representing is quantity changed.
        /// </summary>
        public virtual bool IsQuantityChanged {get;set;}

        /// <summary>
        /// A property representing destination type.
        /// </summary>
        public virtual DestinationType DestinationType {get;set;}
        
        /// <summary>
        /// A property representing available controls.
        /// </summary>
        public virtual List<CustomFixFieldModel>? AvailableControls {get;set;}

        /// <summary>
        /// A property representing collapse expand action button visibility.
        /// </summary>
        public virtual Visibility CollapseExpandActionButtonVisibility {get;set;}

        /// <summary>
        /// A property representing equity u i elements visibility.
        /// </summary>
        public virtual Visibility EquityUIElementsVisibility {get;set;}

        /// <summary>
        /// A property representing equity statusbar visibility.
        /// </summary>
        public virtual bool EquityStatusbarVisibility {get;set;}

        /// <summary>
        /// A property representing collapse expand action button content.
        /// </summary>
        public virtual string? CollapseExpandActionButtonContent {get;set;}

        /// <summary>
        /// A property representing is d v p account.
        /// </summary>
        public virtual bool IsDVPAccount {get;set;}

        /// <summary>
        /// A property representing show sell button for d v p.
        /// </summary>
        public virtual bool ShowSellButtonForDVP {get;set;}

        /// <summary>
        /// A property representing equity position action item.
        /// </summary>
        public virtual string? EquityPositionActionItem {get;set;}

        /// <summary>
        /// A property representing selected equity position.
        /// </summary>
        public virtual string? SelectedEquityPosition {get;set;}

        /// <summary>
        /// A property representing service container.
        /// </summary>
        protected IServiceContainer ServiceContainer {
            get {
                // Created on first use and then reused, so services registered on it last for the
                // life of the view model.
                if (serviceContainer == null) {
                    serviceContainer = new ServiceContainer(this);
                }
                return serviceContainer;
            }
        }
        /// <summary>
        /// Exposes the same lazily created container through ISupportServices. Services attached
        /// through the interface therefore land where DynamicLayoutControlService looks them up.
        /// </summary>
        IServiceContainer ISupportServices.ServiceContainer {
            get { return ServiceContainer; }
        }

        /// <summary>
        /// A property representing dynamic layout control service.
        /// </summary>
        public virtual IDynamicLayoutControlService? DynamicLayoutControlService {get{return ServiceContainer.GetService<IDynamicLayoutControlService>(ServiceSearchMode.PreferLocal);}}

        /// <summary>
        /// A property representing routes.
        /// </summary>
        public virtual ObservableCollection<ExpandoObject>? Routes {get;set;}
        
        /// <summary>
        /// A property representing is customization.
        /// </summary>
        public virtual bool IsCustomization {get;set;}

        /// <summary>
        /// A property representing unique key.
        /// </summary>
        public virtual Guid UniqueKey {get;set;}

        /// <summary>
        /// A property representing ticket row size.
        /// </summary>
        public virtual int TicketRowSize {get;set;}

        /// <summary>
        /// A property representing quantity max limit.
        /// </summary>
        public virtual int QuantityMaxLimit {get;set;}

        /// <summary>
        /// A property representing price limit data.
        /// </summary>
        public virtual int PriceLimitData {get;set;}

        /// <summary>
        /// A method to handle on load.
        /// </summary>
        public void OnLoad()
        {
            // Only when this view model is nested as LevelIIViewModel inside a
            // LevelIIWindowViewModel does the window get its arrow-key callbacks pointed at
            // UpdatePrice, UpdateQuantity and the bump trigger, and the collapse/expand button
            // become visible. Any other host leaves everything unchanged.
            if (ParentViewModel is LevelIIViewModel levelIIViewmModel)
            {
                if (levelIIViewmModel.ParentViewModel is LevelIIWindowViewModel levelIIWindowViewModel)
                {
                    levelIIWindowViewModel.UpdatePrice = new Action<Key>(UpdatePrice);
                    levelIIWindowViewModel.UpdateQuantity = new Action<Key>(UpdateQuantity);
                    levelIIWindowViewModel.BumpButtonTrigger = new Action(OnBumpButtonTrigger);
                    CollapseExpandActionButtonVisibility = Visibility.Visible;
                }
            }
        }

        void UpdateQuantity(Key k)
        {
            // An arrow key used while dollar or position mode is active first switches to quantity
            // mode through LoadPosition, then re-evaluates routes and order type for that mode.
            if (!IsQuantity)
            {
                IsDollar = false;
                LoadPosition();
                UpdateOrderTypeAndRoutes();
            }
            if (k == Key.Right)
            {
                // Right adds ts.QtyIncrement but keeps the result strictly below QuantityMaxLimit,
                // and Left stops at zero. With increment 100 and limit 1000, a value of 900 stays
                // 900 on Right, because 1000 is not below 1000; a value of 50 stays 50 on Left,
                // because -50 is below zero.
                decimal value = QuantityCompleteQty + ts!.QtyIncrement;
                if (value < QuantityMaxLimit)
                    QuantityCompleteQty = value;
            }
            else if (k == Key.Left)
            {
                decimal value = QuantityCompleteQty - ts!.QtyIncrement;
                if (value >= 0)
                    QuantityCompleteQty = value;
            }
        }
        void UpdatePrice(Key k)
        {
            // Arrow keys do nothing while price entry is disabled, for example for order types "3"
            // and "1".
            if (!IsPxEnabled) return;
            if (k == Key.Up)
            {
                // Up keeps the new price at or below PriceLimitData; a null price gives a null
                // sum, so nothing changes. Down keeps it at or above zero: a price of 0.03 with
                // increment 0.05 gives -0.02, which is rejected.
                decimal? value = OrderInfo!.Price + ts!.PriceIncrement;
                if (value <= PriceLimitData && value != null)
                    OrderInfo.Price = value;
            }
            else if (k == Key.Down)
            {
                var value = OrderInfo!.Price - ts!.PriceIncrement;
                if (value >= 0)
                    OrderInfo.Price = value;
            }
        }
        /// <summary>
        /// A method to search symbol.
        /// </summary>
        /// <param name="symbolHint">The symbol hint.</param>
        public void SearchSymbol(string? symbolHint)
        {
            // Blank or whitespace-only hints are ignored, so they neither start a lookup nor
            // replace the stored hint.
            if (symbolHint == null || symbolHint.Trim() == "")
            {
                return;
            }
            // The newest hint is stored even while a lookup is running, so the follow-up
            // continuation can pick it up when that lookup ends.
            _lastSymbolHint = symbolHint.Trim();
            if (_isSearchInprogress) { return; }
            _isSearchInprogress = true;
            _symbolSearching = _lastSymbolHint;
            // The second continuation runs after the first, even when the first threw. If a
            // different hint arrived in the meantime, it starts a lookup for the latest one.
            // Example: "A", "AB" and "ABC" typed while "A" is searching only update
            // _lastSymbolHint. When "A" completes, "ABC" differs and is searched next, and "AB" is
            // never searched.
            _symbolLookupService.GetMatchedSymbolsAsync(_symbolSearching).ContinueWith((tsk) =>
            {
                // The flag is reset before tsk.Result is read, because tsk.Result rethrows if the
                // lookup faulted; later searches are then still allowed.
                _isSearchInprogress = false;
                MruList = tsk.Result;
            }).ContinueWith((tsk) =>
            {
                if (_lastSymbolHint != _symbolSearching)
                {
                    SearchSymbol(_lastSymbolHint);
                }
            });
        }

        /// <summary>
        /// A method to search symbol chosen.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        public void SearchSymbolChosen(string symbol)
        {
            // If OrderInfo raises PropertyChanged for Symbol, OrderInfo_PropertyChanged then
            // refreshes the recent list, the locate filter, the linked windows and the position
            // data.
            OrderInfo!.Symbol = symbol;
        }

        /// <summary>
        /// A method to show recent subscribed symbols.
        /// </summary>
        public void ShowRecentSubscribedSymbols()
        {
            // Assigns the list itself rather than a copy, so later insertions by
            // OrderInfo_PropertyChanged go into the same instance that MruList refers to.
            MruList = _recentSubscribedSymbolsList;
        }

        /// <summary>
        /// A method to handle on position complete qty changed.
        /// </summary>
        public void OnPositionCompleteQtyChanged()
        {
            // Only the fractional flag is always updated. The route and order-type side effects in
            // QuantityOrPositionUpdated apply only while position mode is active.
            IsPositionValueFractional = QuantityOrPositionUpdated(PositionCompleteQty,IsPosition);
        }

        /// <summary>
        /// A method to handle on dollar complete qty changed.
        /// </summary>
        public void OnDollarCompleteQtyChanged()
        {
            // The fractional test is the one in QuantityOrPositionUpdated: $400 at $30 gives
            // 13.333…, which is fractional. Dollar mode still forces fractional routes, order type
            // and away-trade lock whatever this flag says, even for a whole result such as $400 at
            // $100 = 4 shares.
            IsDollarValueFractional = ((DollarCompleteQty - Decimal.Truncate(DollarCompleteQty))*1000000) > 0 ? true : false;

            if (IsDollar)
            {
                UpdateRoutesForFractionalQuantity(true);
                ChangeOrderTypeForFractionalQuantity();
                IsAwayTradeCheck = false;
                IsAwayTradeDisabled = true;
            }
        }

        /// <summary>
        /// A method to handle on quantity complete qty changed.
        /// </summary>
        public void OnQuantityCompleteQtyChanged()
        {
            // Same handling as position mode: the flag is always set, and routing changes apply
            // only while quantity mode is the active one.
            IsQuantityValueFractional = QuantityOrPositionUpdated(QuantityCompleteQty, IsQuantity);
        }

        /// <summary>
        /// A quantity is fractional when its part after the decimal point, times 1000000, is above
        /// zero: 12.5 gives 500000, so fractional, and 12 gives 0. A negative value such as -2.5
        /// gives -500000 and counts as whole. For the active mode, a fractional value forces type
        /// "1" and disables away trades, while a whole value re-enables away trades but leaves the
        /// order type as it is.
        /// </summary>
        bool QuantityOrPositionUpdated(decimal _Quantity,bool _IsCurrentControl)
        {
            var IsFractional = ((_Quantity - Decimal.Truncate(_Quantity)) * 1000000) > 0 ? true : false;
            if (_IsCurrentControl)
            {
                UpdateRoutesForFractionalQuantity(IsFractional);
                if (IsFractional)
                {
                    ChangeOrderTypeForFractionalQuantity();
                    IsAwayTradeCheck = false;
                    IsAwayTradeDisabled = true;
                }
                else
                {
                    IsAwayTradeDisabled = false;
                }
            }
            return IsFractional;
        }

        /// <summary>
        /// A method to change order type for fractional quantity.
        /// </summary>
        public void ChangeOrderTypeForFractionalQuantity()
        {
            // Fractional quantities force order type "1" when the static list offers it, and a
            // blank type otherwise. OrdType_SelectedValueChanged disables both price fields for
            // type "1".
            OrderInfo!.OrdType = StaticData.Instance.CmbOrderTypes.Contains("1") ? "1" : string.Empty;
        }
        
        /// <summary>
        /// A method to change order type for away trade.
        /// </summary>
        public void ChangeOrderTypeForAwayTrade()
        {
            // Away trades use type "2" when the list offers it, and a blank type otherwise. Type
            // "2" is also the fallback default order type in ClearFields.
            OrderInfo!.OrdType = StaticData.Instance.CmbOrderTypes.Contains("2") ? "2" : string.Empty;
        }
        
        /// <summary>
        /// A method to update routes for fractional quantity.
        /// </summary>
        /// <param name="isFractional">The is fractional.</param>
        public void UpdateRoutesForFractionalQuantity(bool isFractional)
        {
            // A change of DestinationType triggers OnDestinationTypeChanged, which rebuilds Routes
            // for the account when not in modify mode.
            DestinationType = isFractional ? DestinationType.Fractional : DestinationType.Equity;
        }

        private void ListenToMessages()
        {
            // Unregistering first stops a second set of handlers from piling up when UniqueKey
            // changes and this runs again. Both handlers use UniqueKey as the token, so only
            // messages sent for this ticket's key reach them.
            Messenger.Default.Unregister(this);
            Messenger.Default.Register<ControlItemMessage>(this, $"{UniqueKey}", message =>
            {
                if (message.Action == ActionArg.Remove)
                {
                    // Remove deletes the first control whose FieldName matches. ClearAddUpdate,
                    // handled below, appends the item without checking whether it is already
                    // present.
                    AvailableControls!.Remove(AvailableControls!.FirstOrDefault(x => x.FieldName == message.Item)!);
                }
            });
            Messenger.Default.Register<DynamicControlItemMessage>(this, $"{UniqueKey}", message =>
            {
                if (message.Action == ActionArg.ClearAddUpdate)
                {
                    AvailableControls!.Add(message.Item);
                }
            });
        }

        /// <summary>
        /// A method to handle price type value changed.
        /// </summary>
        public void PriceType_ValueChanged()
        {
            // The label is reset to "Price" first, so switching away from a peg restores it. Ask,
            // Bid and Last copy the quote value, and Mid averages ask and bid: ask 10.20 and bid
            // 10.10 give (10.20 + 10.10) / 2 = 10.15. A peg choice clears the price and shows the
            // peg name, and SendOrder later reads that name to treat the order as pegged.
            PriceControlText = "Price";
            switch (PriceType)
            {
                case "Ask":
                    {
                        OrderInfo!.Price = Convert.ToDecimal(QuoteInfo!.Ask);
                        break;
                    }
                case "Bid":
                    {
                        OrderInfo!.Price = Convert.ToDecimal(QuoteInfo!.Bid);
                        break;
                    }
                case "Last":
                    {
                        OrderInfo!.Price = Convert.ToDecimal(QuoteInfo!.DisplayLast);
                        break;
                    }
                case "Mid":
                    {
                        OrderInfo!.Price = (Convert.ToDecimal(QuoteInfo!.Ask) + Convert.ToDecimal(QuoteInfo!.Bid)) / 2;
                        break;
                    }
                case "Peg To Ask":
                    {
                        OrderInfo!.Price = null;
                        PriceControlText = PriceType;
                        break;
                    }
                case "Peg To Bid":
                    {
                        OrderInfo!.Price = null;
                        PriceControlText = PriceType;
                        break;
                    }
                case "Peg To Last":
                    {
                        OrderInfo!.Price = null;
                        PriceControlText = PriceType;

                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// A method to handle t i f selected value changed.
        /// </summary>
        public void TIF_SelectedValueChanged()
        {
            CheckGTDDate();
        }

        void CheckGTDDate()
        {
            // For time in force "6", the expiry field is enabled and opened, and it defaults to
            // tomorrow at midnight local time, which also becomes the earliest date allowed. Any
            // other value disables it and clears the expiry. ClearFields calls this too, then
            // closes the popup.
            if (OrderInfo!.TimeInForce == "6")
            {
                IsGTDEnabled = true;
                IsGTDPopUp = true;
                OrderInfo.ExpireTime = GTDMinValue = DateTime.Now.Date.AddDays(1);                
            }
            else
            {
                IsGTDEnabled = false;
                IsGTDPopUp = false;
                OrderInfo.ExpireTime = null;
            }
        }
        /// <summary>
        /// A method to handle max floor change.
        /// </summary>
        public void MaxFloorChange()
        {
            // Resets MaxFloor to zero when the quantity of the active mode is zero, and otherwise
            // keeps it. In dollar mode the share count is first recomputed from DollarValue, so a
            // $0 value gives 0 shares and MaxFloor becomes 0.
            if (IsPosition)
            {
                OrderInfo!.MaxFloor = (PositionCompleteQty == 0) ? 0 : OrderInfo.MaxFloor;
            }
            else if (IsQuantity)
            {
                OrderInfo!.MaxFloor = (QuantityCompleteQty == 0) ? 0 : OrderInfo.MaxFloor;
            }
            else if (IsDollar)
            {
                DollarCompleteQty = DollarValueToQuantity();
                OrderInfo!.MaxFloor = (DollarCompleteQty == 0) ? 0 : OrderInfo.MaxFloor;
            }
        }

        /// <summary>
        /// A method to handle key action.
        /// </summary>
        /// <param name="e">The e.</param>
        public void KeyAction(KeyEventArgs e)
        {
            // Marks Up and Down as handled so later handlers on the route ignore them. Every other
            // key passes through untouched.
            if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }
        /// <summary>
        /// A method representing dollar value to quantity.
        /// </summary>
        /// <param name="ShowMessage">The show message.</param>
        /// <returns>The decimal.</returns>
        public decimal DollarValueToQuantity(bool ShowMessage = false)
        {
            // Converts DollarValue into shares at the last price, falls back to the close when
            // last is zero, and returns 0 when both are zero. Example: $1000 at a last price of 40
            // gives 25 shares; with last 0 and close 32 it gives 31.25.
            decimal qty = 0;
            if (QuoteInfo!.DisplayLast == 0)
            {
                if (QuoteInfo!.Close != 0)
                {
                    qty = DollarValue / (decimal)Convert.ToDecimal(QuoteInfo!.Close);
                }
            }
            else
            {
                qty = DollarValue / (decimal)Convert.ToDecimal(QuoteInfo!.DisplayLast);
            }

            return qty;
        }
        /// <summary>
        /// A property representing is px enabled.
        /// </summary>
        public virtual bool IsPxEnabled {get;set;}

        /// <summary>
        /// A property representing is stop px enabled.
        /// </summary>
        public virtual bool IsStopPxEnabled {get;set;}

        /// <summary>
        /// A method to handle ord type selected value changed.
        /// </summary>
        public void OrdType_SelectedValueChanged()
        {
            // Maps order type to the price inputs that are enabled: "3" enables stop price only,
            // "4" enables both, and "1" enables neither. Anything else, blank included, enables
            // limit price only. Turning a field off triggers OnIsPxEnabledChanged or
            // OnIsStopPxEnabledChanged, which set the disabled value to zero.
            if (OrderInfo!.OrdType == "3")
            {
                IsPxEnabled = false;
                IsStopPxEnabled = true;
            }
            else if (OrderInfo.OrdType == "4")
            {
                IsPxEnabled = true;
                IsStopPxEnabled = true;
            }
            else if (OrderInfo.OrdType == "1")
            {
                IsPxEnabled = false;
                IsStopPxEnabled = false;
            }
            else
            {
                IsPxEnabled = true;
                IsStopPxEnabled = false;
            }
        }

        /// <summary>
        /// A method to handle g t d selected value changed.
        /// </summary>
        /// <param name="e">The e.</param>
        public void GTD_SelectedValueChanged(EditValueChangedEventArgs e)
        {
            // Under time in force "6", clearing the date puts the minimum date back. Under any
            // other time in force, the expiry is forced to null. Both cases mark the edit as
            // handled; a non-null date under "6" passes through unchanged.
            if ((object)e.NewValue == null && OrderInfo!.TimeInForce == "6")
            {
                OrderInfo.ExpireTime = GTDMinValue;
                e.Handled = true;
            }
            else if (OrderInfo!.TimeInForce != "6")
            {
                OrderInfo.ExpireTime = null;
                e.Handled = true;
            }
        }

        /// <summary>
        /// A method to handle on is px enabled changed.
        /// </summary>
        public void OnIsPxEnabledChanged()
        {
            // Runs through the POCO changed callback. A field that is later enabled again starts
            // from the 0 set here.
            if (IsPxEnabled == false)
            {
                OrderInfo!.Price = 0m;
            }
        }

        /// <summary>
        /// A method to handle on is stop px enabled changed.
        /// </summary>
        public void OnIsStopPxEnabledChanged()
        {
            if (IsStopPxEnabled == false)
            {
                OrderInfo!.StopPx = 0.0m;
            }
        }

        /// <summary>
        /// A method representing on parent view model changed.
        /// </summary>
        protected virtual void OnParentViewModelChanged()
        {
            // Global shortcuts are turned off only for a Level II host. This flag is updated even
            // when the host is being set to null.
            IsLevelIIWindow = ParentViewModel is LevelIIViewModel;
            if (IsLevelIIWindow)
            {
                IsLoadGlobalShortcuts = false;
            }
            _logger.Info("CustomQuickEntryViewModel :OnParentViewModelChanged,Loading QuickEntry window.");
            // A null host stops setup here, after the Level II flag is updated.
            if (ParentViewModel == null)
            {
                return;
            }
            if (ParentViewModel is StockTicketViewModel)
            {
                // The stock ticket uses different margins for the exec-instruction and max-floor
                // combos than the Level II and quick-entry hosts do.
                ExecCmbThickness = new Thickness(0, 70, 0, 5);
                MaxFloorThickness = new Thickness(-115, 70, 0, 5);
            }
            else if (ParentViewModel is LevelIIViewModel || ParentViewModel is QuickEntryWindowViewModel)
            {
                ExecCmbThickness = new Thickness(115, 70, 0, 5);
                MaxFloorThickness = new Thickness(0, 70, 0, 5);
                if (ParentViewModel is QuickEntryWindowViewModel parentQuickEntryModel)
                {
                    SourceType = parentQuickEntryModel.SourceType;
                    FirmAccount = parentQuickEntryModel.FirmAccount;
                    FilteredFirm = parentQuickEntryModel.FilteredFirm;
                    // Accounts are narrowed only when the host gives a filtered firm. An account
                    // stays if its Booth equals that firm and its ID is in FirmAccount; with no
                    // firm, cmbAccounts is left as it is.
                    if (!string.IsNullOrEmpty(FilteredFirm))
                    {
                        cmbAccounts!.Clear();
                        cmbAccounts!.AddRange(StaticData.Instance.CmbAccounts.Where(item => (item.GetValueOrDefault<string>("Booth", "") == FilteredFirm && FirmAccount!.Contains(item.GetValueOrDefault<string>("ID", "")))));
                    }
                }
                else
                {
                    // For a Level II host, the create and modify/cancel permissions come from the
                    // LevelIIWindow package settings. Other hosts keep their current values, which
                    // ClearFields, Send and the side methods check.
                    IsOrderCreationAllowed = PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsOrderCreationAllowed");
                    IsModifyCancelAllowed = PackageManager.Instance.WindowPermissionIsEnable("LevelIIWindow", "IsModifyCancelAllowed");
                }
            }
            if (ParentViewModel is ITicketFontSetting)
            {
                // Font settings follow the source window for market-watch and position sources,
                // and otherwise come from the host itself. SourceType is copied only from a
                // quick-entry host just above, so for other hosts the switch sees whatever value
                // it already holds.
                switch (SourceType)
                {
                    case Client.UI.Data.WindowSourceType.EquityMarketWatch:
                        {
                            BarFontSetting = Managers.Settings.Instance.MktWatchSettings.WindowFontSettings;
                            break;
                        }
                    case Client.UI.Data.WindowSourceType.EquityPosition:
                        {
                            BarFontSetting = Managers.Settings.Instance.PositionWindowSettings.WindowFontSettings;
                            break;
                        }
                    default:
                        {
                            BarFontSetting = (ParentViewModel as ITicketFontSetting)!.FontSettings;
                            break;
                        }
                }
            }
            if (ParentViewModel is IOrderAwareViewModel)
            {
                // UpdateOrderInfo moves the PropertyChanged hook from the previous order to the
                // host's order.
                UpdateOrderInfo((ParentViewModel as IOrderAwareViewModel)!.OrderInfo);
            }
            if (ParentViewModel is IQuoteAwareViewModel)
            {
                // The handler is detached from the previous quote before the new one is taken, so
                // ticks from an old quote stop recalculating dollar quantities here.
                if (QuoteInfo != null)
                {
                    QuoteInfo.PropertyChanged -= QuoteInfo_PropertyChanged;
                }
                QuoteInfo = (ParentViewModel as IQuoteAwareViewModel)!.QuoteInfo;
                if (QuoteInfo != null)
                {
                    QuoteInfo.PropertyChanged += QuoteInfo_PropertyChanged;
                }
            }
            if (ParentViewModel is IStateInfoHolder)
            {
                (ParentViewModel as IStateInfoHolder)!.RegisterState(this);
            }
            if (ParentViewModel is IEntryConfigurationAwareViewModel)
            {
                // Ticket settings fall back to the current ts when the host has none, and ts must
                // be non-null by then because its PropertyChanged is hooked and Initialize reads
                // shortcuts from it. Clear requests are filtered to true values, and each one runs
                // ClearFields. In modify mode the quote handler is detached, so price ticks stop
                // changing dollar quantities and MaxFloor.
                var p = ParentViewModel as IEntryConfigurationAwareViewModel;
                ts = p!.TicketSettings ?? ts;
                ts!.PropertyChanged += Settings_PropertyChanged;
                IsModify = p.IsModify;
                IsShowSymbolAndText = p.IsShowSymbolAndText;
                ForceSide = p.ForceSide;
                clearFieldSubsription = p.RequestClearFields.Where(x => x == true).Subscribe(x => { ClearFields(); });
                IsConfirmationMessageboxAllowed = p.IsConfirmationMessageboxAllowed;
                if (QuoteInfo != null && IsModify)
                {
                    QuoteInfo.PropertyChanged -= QuoteInfo_PropertyChanged;
                }
            }
            if (ParentViewModel is LevelIIViewModel)
            {
                IsLevelIILinkedWindow = true;
            }
            // From here on, the host's property changes are forwarded through
            // NotifyProperty_PropertyChanged.
            if (ParentViewModel is INotifyPropertyChanged)
            {
                (ParentViewModel as INotifyPropertyChanged)!.PropertyChanged += NotifyProperty_PropertyChanged;
            }
            // Initialize runs after all host values are copied, so ClearFields sees the final
            // IsModify, ForceSide and permission flags. The open-ticket request is applied
            // afterwards, so its values overwrite the cleared defaults.
            Initialize();
            if (ParentViewModel is ISupportOpenTicketCommand)
            {
                _logger.Info("CustomQuickEntryViewModel :OnParentViewModelChanged,Setting feilds from OpenTicketCommand parameter");
                SetOpenTicketCommandField((ParentViewModel as ISupportOpenTicketCommand)!.OpenTicketCommandDetails);
            }
        }
        void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On any ticket-setting change, price and stop price are formatted with
            // ts.PriceDecimalPlaces as the format string and parsed back, which re-rounds them to
            // the configured precision. A null price becomes 0.
            OrderInfo!.Price = decimal.Parse(OrderInfo!.Price?.ToString(ts!.PriceDecimalPlaces) ?? "0");
            OrderInfo.StopPx = decimal.Parse(OrderInfo.StopPx.ToString(ts!.PriceDecimalPlaces));
        }
        void GetPriceType()
        {
            // These labels must match the case strings in PriceType_ValueChanged and SendOrder
            // exactly. Initialize creates a new collection before calling this, so the entries are
            // not duplicated.
            PriceTypeSource!.Add("Ask");
            PriceTypeSource.Add("Bid");
            PriceTypeSource.Add("Last");
            PriceTypeSource.Add("Mid");
            PriceTypeSource.Add("Peg To Ask");
            PriceTypeSource.Add("Peg To Bid");
            PriceTypeSource.Add("Peg To Last");
        }

        /// <summary>
        /// A method representing update order info.
        /// </summary>
        /// <param name="latestOrderInfo">The latest order info.</param>
        private void UpdateOrderInfo(BindableOEMessage latestOrderInfo)
        {
            // Unhooks the previous order before hooking the new one, so only the current OrderInfo
            // drives OrderInfo_PropertyChanged. A null order leaves nothing hooked.
            if (OrderInfo != null)
            {
                OrderInfo.PropertyChanged -= OrderInfo_PropertyChanged;
            }
            OrderInfo = latestOrderInfo;
            if (OrderInfo != null)
            {
                OrderInfo.PropertyChanged += OrderInfo_PropertyChanged;
            }
        }
        private void OrderInfo_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Account and Symbol share one path because position, locate, borrow label and
                // sell permission all depend on the pair.
                case "Account":
                case "Symbol":
                    {
                        // The ETB/HTB label is cleared first and set again below only when both
                        // symbol and account are known.
                        ETBHTBSymbol = "";
                        // A literal "Symbol" is ignored.
                        if (OrderInfo!.Symbol == "Symbol") { break; }
                        // Entering MSFT while the list holds AAPL puts MSFT at index 0; entering
                        // AAPL again neither duplicates it nor moves it.
                        if (!string.IsNullOrEmpty(OrderInfo.Symbol) && _recentSubscribedSymbolsList.FirstOrDefault(x => x.SymbolTitle == OrderInfo.Symbol!) == null)
                        {
                            _recentSubscribedSymbolsList.Insert(0, new SymbolLookupDetail() { SymbolTitle = OrderInfo.Symbol! });
                        }
                        // The predicate captures OrderInfo, so it reads symbol and account at the
                        // moment a summary is tested, not at the moment it is published.
                        LocateSummaryFilterPredicateStream.OnNext(x => x.Symbol == OrderInfo!.Symbol && x.Account == OrderInfo.Account);
                        // A symbol change is published to the colour group only while this ticket
                        // is linked, so other windows of that colour can follow it.
                        if (!string.IsNullOrEmpty(selectedColor) && selectedColor != "#00FFFFFF")
                        {
                            dynamic eval = new ExpandoObject();
                            eval.Symbol = OrderInfo!.Symbol;
                            LinkedWindowManager.Instance.PublishLinkedWindowData(selectedColor!, eval);
                        }
                        // Position data for the previous pair is dropped before a feed for the new
                        // pair is looked up.
                        _Position = null;
                        PositionCompleteQty = 0;
                        // An account not found in the static account list is blanked. If OrderInfo
                        // raises a change for that, this handler runs again with the blank
                        // account.
                        if (!string.IsNullOrEmpty(OrderInfo!.Account) && !StaticData.Instance.CmbAccounts.Contains(OrderInfo.Account!))
                        {
                            OrderInfo.Account = string.Empty;
                        }

                        if (!string.IsNullOrEmpty(OrderInfo!.Symbol) && !string.IsNullOrEmpty(OrderInfo.Account))
                        {
                            // The label is ETB when "booth_symbol" is in the static list and HTB
                            // otherwise. For example, booth B1 and symbol XYZ look up "B1_XYZ".
                            // The account indexer is reached only after the check above kept the
                            // account.
                            string booth = StaticData.Instance.CmbAccounts[OrderInfo.Account!].GetValueOrDefault<string>("Booth", "");
                            if (StaticData.Instance.ETBHTBSymbolList.Contains(booth + "_" + OrderInfo.Symbol!))
                            {
                                ETBHTBSymbol = "ETB";
                            }
                            else
                            {
                                ETBHTBSymbol = "HTB";
                            }
                            // CheckPosition records whether Subscribe delivered any change set
                            // before returning. If it did not, sell permission falls back to
                            // whether the account is DVP.
                            int CheckPosition = 0;
                            // The previous position feed is released before a new one is
                            // requested.
                            if (PositionObservable != null) { UIHelper.UnsubscribePosition(); }
                            PositionObservable = UIHelper.GetPositionObservable(OrderInfo.Symbol, OrderInfo.Account);
                            // This return leaves the switch early, so the recent list and locate
                            // filter are updated and the sell and DVP flags are set for the new
                            // pair, but the position-action checks below are not.
                            if (PositionObservable == null)
                            {
                                // When there is no position feed, this return leaves the handler,
                                // so the mode, DVP-action and sell-button logic below is skipped
                                // for this change.
                                IsDVPAccount = UIHelper.IsDVPAccount(OrderInfo.Account);
                                IsSellPossible = IsDVPAccount;
                                return;
                            }
                            var changeSet = PositionObservable.Connect();
                            changeSet.Subscribe(changes =>
                            {
                                CheckPosition = 1;
                                foreach (var change in changes)
                                {
                                    // With several changes in one set, _Position ends up as the
                                    // last change's item, and that item decides the flags.
                                    _Position = change.Current;
                                    switch (change.Reason)
                                    {
                                        case ChangeReason.Add:
                                        case ChangeReason.Update:
                                            {
                                                // The absolute size is used, so a short position
                                                // counts like a long one: -300 becomes 300. The
                                                // fractional permission selects the fractional
                                                // executed quantity; otherwise the whole-share
                                                // quantity is used.
                                                PositionCompleteQty = PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed") ? Math.Abs(_Position?.CompleteExecQty ?? 0m) : Math.Abs(_Position?.ExecQty ?? 0);
                                                break;
                                            }
                                        case ChangeReason.Remove:
                                            {
                                                PositionCompleteQty = 0;
                                                break;
                                            }
                                    }

                                    // Selling is possible with a positive position or on a DVP
                                    // account. A quantity of 0 on a non-DVP account disables Sell.
                                    if ((PositionCompleteQty <= 0) && UIHelper.IsDVPAccount(OrderInfo.Account) == false)
                                    {
                                        IsSellPossible = false;
                                    }
                                    else
                                    {
                                        IsSellPossible = true;
                                    }
                                }
                            });
                            if (CheckPosition == 0)
                            {
                                if (UIHelper.IsDVPAccount(OrderInfo.Account) == true)
                                {
                                    IsSellPossible = true;
                                }
                                else
                                {
                                    IsSellPossible = false;
                                }
                            }
                        }
                        else
                        {
                            // Without both symbol and account, selling is not restricted.
                            IsSellPossible = true;
                        }

                        // In position mode with no symbol or no selected account, the ticket drops
                        // back to quantity mode.
                        if (IsPosition)
                        {
                            if (string.IsNullOrEmpty(OrderInfo!.Symbol) || cmbAccountSelected == null)
                            {
                                LoadPosition();
                            }
                        }

                        IsDVPAccount = UIHelper.IsDVPAccount(OrderInfo.Account);

                        // For a request to increase a short position, DVP accounts show the Sell
                        // button. Other accounts hide it and switch the side to "5", the side
                        // SendShortSELL uses.
                        if (!string.IsNullOrWhiteSpace(EquityPositionActionItem) && !string.IsNullOrWhiteSpace(SelectedEquityPosition))
                        {
                            if (EquityPositionActionItem.Equals("_Increase") && SelectedEquityPosition.Equals("SHORT") && IsDVPAccount)
                            {
                                ShowSellButtonForDVP = true;
                            }
                            else if (EquityPositionActionItem.Equals("_Increase") && SelectedEquityPosition.Equals("SHORT") && IsDVPAccount == false)
                            {
                                ShowSellButtonForDVP = false;
                                OrderInfo.Side = "5";
                            }
                        }
                        break;
                    }
                case "OrdType":
                    {
                        // Outside modify mode, a blank order type falls back to limit-price entry,
                        // the same state OrdType_SelectedValueChanged gives for unknown types.
                        if (!IsModify && string.IsNullOrEmpty(OrderInfo!.OrdType))
                        {
                            IsPxEnabled = true;
                            IsStopPxEnabled = false;
                        }
                        break;
                    }
                case "CompleteQty":
                    {
                        // The first CompleteQty change after IsQuantityChanged is cleared is only
                        // recorded. ClearFields and SendOrder clear the flag and then write
                        // CompleteQty themselves. Later changes come from the user, so they switch
                        // to quantity mode and copy the value into QuantityCompleteQty.
                        if (!IsQuantityChanged)
                        {
                            IsQuantityChanged = true;
                            break;
                        }
                        IsDollar = IsPosition = false;
                        IsQuantity = true;
                        QuantityCompleteQty = (decimal)OrderInfo!.CompleteQty!;
                        OrderInfo!.MaxFloor = (QuantityCompleteQty == 0) ? 0 : OrderInfo.MaxFloor;
                        break;
                    }
            }
        }

        private void QuoteInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // In modify mode the quote is ignored, so market moves do not resize an order that is
            // being changed.
            if (IsModify)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case "DisplayLast":
                case "Ask":
                case "Bid":
                case "Close":
                case "Symbol":
                    {
                        // A price tick recomputes the dollar-mode share count: $500 at a last
                        // price of 25 gives 20 shares. MaxFloor is zeroed only while dollar mode
                        // is active and the count is zero.
                        DollarCompleteQty = DollarValueToQuantity();
                        if (IsDollar)
                        {
                            OrderInfo!.MaxFloor = (DollarCompleteQty == 0) ? 0 : OrderInfo.MaxFloor;
                        }
                        break;
                    }
            }
        }

        private void NotifyProperty_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Mirrors selected host properties as they change. The host type decides which object
            // each value is read from.
            if (ParentViewModel == null)
            {
                return;
            }
            switch (e.PropertyName)
            {
                case "OpenTicketCommandDetails":
                    {
                        if (ParentViewModel is ISupportOpenTicketCommand)
                        {
                            SetOpenTicketCommandField((ParentViewModel as ISupportOpenTicketCommand)!.OpenTicketCommandDetails);
                        }
                        break;
                    }
                case "OrderInfo":
                    {
                        if (ParentViewModel is IOrderAwareViewModel)
                        {
                            UpdateOrderInfo((ParentViewModel as IOrderAwareViewModel)!.OrderInfo);
                        }
                        break;
                    }
                case "ColorArgs":
                    {
                        if (ParentViewModel is StockTicketViewModel)
                        {
                            ChangeColor((ParentViewModel as StockTicketViewModel)!.ColorArgs);
                        }
                        break;
                    }
                case "LoadGoMode":
                    {
                        if (ParentViewModel is LevelIIViewModel)
                        {
                            GlobalShortcutsMode(OrderInfo!.Side, (ParentViewModel as LevelIIViewModel)!.LoadGoMode);
                        }
                        break;
                    }
                case "IsCustomization":
                    {
                        if (ParentViewModel is StockTicketViewModel)
                        {
                            IsCustomization = (ParentViewModel as StockTicketViewModel)!.IsCustomization;
                        }
                        if (ParentViewModel is QuickEntryWindowViewModel)
                        {
                            IsCustomization = (ParentViewModel as QuickEntryWindowViewModel)!.IsCustomization;
                        }
                        if (ParentViewModel is LevelIIViewModel)
                        {
                            IsCustomization = (ParentViewModel as LevelIIViewModel)!.IsCustomization;
                        }
                        break;
                    }
                case "UniqueKey":
                    {
                        if (ParentViewModel is StockTicketViewModel)
                        {
                            UniqueKey = (ParentViewModel as StockTicketViewModel)!.UniqueKey;
                        }
                        if (ParentViewModel is QuickEntryWindowViewModel)
                        {
                            UniqueKey = (ParentViewModel as QuickEntryWindowViewModel)!.UniqueKey;
                        }
                        if (ParentViewModel is LevelIIViewModel)
                        {
                            UniqueKey = (ParentViewModel as LevelIIViewModel)!.UniqueKey;
                        }
                        // Re-registers the message handlers under the new key. ListenToMessages
                        // first drops the ones registered under the old key.
                        ListenToMessages();
                        break;
                    }

                case "TicketRowSize":
                    {
                        if (ParentViewModel is StockTicketViewModel)
                        {
                            TicketRowSize = (ParentViewModel as StockTicketViewModel)!.TicketRowSize;
                        }
                        if (ParentViewModel is QuickEntryWindowViewModel)
                        {
                            TicketRowSize = (ParentViewModel as QuickEntryWindowViewModel)!.TicketRowSize;
                        }
                        if (ParentViewModel is LevelIIViewModel)
                        {
                            TicketRowSize = (ParentViewModel as LevelIIViewModel)!.TicketRowSize;
                        }
                        // In modify mode the row size is one less than the host reports, so 5
                        // becomes 4. Each event reads the host value again, so repeated events do
                        // not subtract twice.
                        if (IsModify)
                        {
                            TicketRowSize = TicketRowSize - 1;
                        }
                        break;
                    }
            }
            // This second switch runs for every property name after the first switch, and only for
            // hosts that carry entry configuration.
            if (ParentViewModel is IEntryConfigurationAwareViewModel)
            {
                var pvm = ParentViewModel as IEntryConfigurationAwareViewModel;
                switch (e.PropertyName)
                {
                    case "TicketSettings":
                        {
                            ts = pvm!.TicketSettings;
                            break;
                        }
                    case "IsModify":
                        {
                            // Entering modify mode detaches quote updates, as in
                            // OnParentViewModelChanged.
                            IsModify = pvm!.IsModify;
                            if (QuoteInfo != null && IsModify)
                            {
                                QuoteInfo.PropertyChanged -= QuoteInfo_PropertyChanged;
                            }
                            break;
                        }
                    case "ForceSide":
                        {
                            ForceSide = pvm!.ForceSide;
                            break;
                        }
                    case "IsShowSymbolAndText":
                        {
                            IsShowSymbolAndText = pvm!.IsShowSymbolAndText;
                            break;
                        }
                    case "IsConfirmationMessageboxAllowed":
                        {
                            IsConfirmationMessageboxAllowed = pvm!.IsConfirmationMessageboxAllowed;
                            break;
                        }
                }
            }
        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            // Releases what setup acquired: the settings hook, the quote subscription when
            // RegisterSymbol obtained data, the clear-fields subscription, the position feed and
            // the linked-window group.
            ts!.PropertyChanged -= Settings_PropertyChanged;
            if (isSymbolSubscribe)
            {
                Helper.UnSubscribeL1QuoteDataFromProvider(QuoteInfo!.Symbol!, StaticData.Instance.MarketDataAggrementsAccepted);
            }

            clearFieldSubsription?.Dispose();
            if (PositionObservable != null)
            {
                UIHelper.UnsubscribePosition();
                PositionObservable?.Dispose();
            }
            UnSubscribeForLinked();
        }

        /// <summary>
        /// A method to handle on transact time popup opened.
        /// </summary>
        public void OnTransactTimePopupOpened()
        {
            // Both the value and the allowed maximum are set to now when the popup opens, so a
            // transact time later than the moment of opening cannot be picked.
            TransactTime = DateTime.Now;
            TransactTimeMaxValue = DateTime.Now;
        }

        /// <summary>
        /// A method to handle on is modify changed.
        /// </summary>
        public void OnIsModifyChanged()
        {
            if (IsModify)
            {
                // Entering modify mode sets message tags 510/71 and takes a snapshot of the
                // current order fields into OldOEMessage before any edits, so the earlier values
                // are kept next to the changed ones. Leaving modify mode restores tags 68/0 and
                // drops the modify shortcut.
                OrderInfo!.MessageTag = 510;
                OrderInfo.SubMessageTag = 71;
                IDictionary<string, object?>? oldOMessage = new ExpandoObject();
                UIHelper.ValidateFeildsAndFillData(ref oldOMessage, BindableOEMessage.properties, OrderInfo, false, 0, false, false, true);
                OldOEMessage = oldOMessage;
                ModifyShortCut = ts!.ModifyOrder;

                // When the order's destination is missing from Routes and its account is known,
                // routes are rebuilt as equity destinations for that account's booth, so the
                // existing destination can be shown.
                if (!Routes!.Any(k => k.GetValue<string>("Value") == OrderInfo.Destination) && StaticData.Instance.CmbAccounts.Contains(OrderInfo.Account!))
                {
                    var pos = StaticData.Instance.CmbAccounts[OrderInfo.Account!];
                    Routes!.Clear();
                    Routes!.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo.Account!, Data.DestinationType.Equity, pos != null ? pos.GetValue<string>("Booth") : ""));
                }
            }
            else
            {
                OrderInfo!.MessageTag = 68;
                OrderInfo.SubMessageTag = 0;
                ModifyShortCut = null;
            }

        }
        /// <summary>
        /// A method representing initialize.
        /// </summary>
        public void Initialize()
        {
            // Needs ts to be set. Builds a new price-type list, loads shortcuts, makes sure an
            // OrderInfo exists and is hooked, and resets the fields. Tags 68/0 are set even when
            // ClearFields returned early for lack of permission.
            _logger.Info("CustomQuickEntryViewModel :Initialize,Initializing Data.");
            PriceTypeSource = new ObservableCollection<string>();
            GetPriceType();
            BuyShortCut = ts!.BuyOrder;
            SellShortCut = ts.SellOrder;
            SSShortCut = ts.ShortSellOrder;
            ClearShortCut = ts.ClearTicket;
            if (OrderInfo == null)
            {
                UpdateOrderInfo(new BindableOEMessage());
            }
            ClearFields();
            OrderInfo!.MessageTag = 68;
            OrderInfo.SubMessageTag = 0;
        }

        /// <summary>
        /// A method to clear fields.
        /// </summary>
        public void ClearFields()
        {
            _logger.Info("{Class} : {Method}, Clear the inserted values.", nameof(CustomQuickEntryViewModel), nameof(ClearFields));
            // Nothing is reset when the user may not create orders (new order) or may not modify
            // (modify mode).
            if ((!IsModify && IsOrderCreationAllowed == false) ||
                (IsModify && IsModifyCancelAllowed == false))
            {
                return;
            }
            // Clearing IsQuantityChanged first makes the CompleteQty write just below count as a
            // reset in OrderInfo_PropertyChanged, not as a switch to quantity mode.
            IsQuantityChanged = false;
            OrderInfo!.CompleteQty = Convert.ToDecimal(ts!.DefaultQty);
            OrderInfo!.Price = 0;
            DollarValue = 0m;
            DollarCompleteQty = 0m;
            OrderInfo!.StopPx = 0;
            // Order type is the ticket default, else "2" when listed, else blank. An empty
            // DefaultOrdType with "2" in the list gives "2".
            OrderInfo!.OrdType = string.IsNullOrEmpty(ts.DefaultOrdType) == true ? (StaticData.Instance.CmbOrderTypes.Contains("2") ? "2" : string.Empty) : ts.DefaultOrdType;
            QuantityCompleteQty = Convert.ToDecimal(ts.DefaultQty);
            IsQuantity = true;
            IsPosition = false;
            IsDollar = false;            
            // Outside modify mode the rest of the order goes back to ticket defaults. In modify
            // mode, side, symbol, account, route and time in force are kept.
            if (!IsModify)
            {
                IsAwayTradeCheck = IsAwayTradeDisabled = false;
                // A forced side survives clearing, and symbol and text are cleared only when this
                // ticket shows them.
                if (!ForceSide)
                {
                    OrderInfo!.Side = "";
                }
                if (IsShowSymbolAndText)
                {
                    OrderInfo!.Symbol = "";
                    OrderInfo!.Text = "";
                }
                OrderInfo!.Destination = "";
                OrderInfo!.ExecInst = "";
                OrderInfo!.CommType = "\0";
                OrderInfo!.OrdType = string.IsNullOrEmpty(ts.DefaultOrdType) == true ? (StaticData.Instance.CmbOrderTypes.Contains("2") ? "2" : string.Empty) : ts.DefaultOrdType;
                OrderInfo!.StopPx = 0;
                // Time in force is the default, else "0" when listed, else blank. CheckGTDDate
                // then sets or clears the expiry from it.
                OrderInfo!.TimeInForce = string.IsNullOrEmpty(ts.DefaultTIF) == true ? (StaticData.Instance.CmbTIF.Contains("0") ? "0" : string.Empty) : ts.DefaultTIF;
                OrderInfo!.Destination = ts.DefaultRoute;
                if (OrderInfo!.Account != ts.DefaultAccount)
                {
                    OrderInfo!.Account = ts.DefaultAccount;
                }
                OrderInfo!.ExecInst = ts.DefaultExecInst;
                OrderInfo!.MaxFloor = 0;
                CheckGTDDate();
                IsGTDPopUp = false;
            }
        }
        public void FirstMethod(object sender, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// A method representing set open ticket command field.
        /// </summary>
        /// <param name="openTicketCommandDetails">The open ticket command details.</param>
        public void SetOpenTicketCommandField(OpenTicketCommandDetails? openTicketCommandDetails)
        {
            // Copies an open-ticket request onto the order. Most fields take the request value and
            // keep the current one when that value is null, but OrderQty, StopPx and MaxFloor
            // become 0 and Text takes the request's text even when it is absent.
            string? underlyingObjectSymbol = null;
            if (openTicketCommandDetails == null)
            {
                return;
            }
            // The effective order type is worked out before OrdType is written. So type "1" from
            // the request, or the current type when the request gives none, zeroes the price:
            // request type "1" with price 12.5 still gives 0.
            var ordType = openTicketCommandDetails!.OrderType ?? OrderInfo!.OrdType;

            OrderInfo!.OrderQty = openTicketCommandDetails!.Quantity ?? 0;
            OrderInfo!.CompleteQty = openTicketCommandDetails!.CompleteQty ?? OrderInfo!.CompleteQty;
            OrderInfo!.Symbol = openTicketCommandDetails!.Symbol ?? OrderInfo!.Symbol;
            OrderInfo!.StatusDesc = openTicketCommandDetails!.StatusDesc ?? OrderInfo!.StatusDesc;
            OrderInfo!.Price = Convert.ToDecimal(ordType == "1" ? 0 : openTicketCommandDetails!.Price ?? 0);
            OrderInfo!.Account = openTicketCommandDetails!.Account ?? OrderInfo!.Account;
            ShowSellButtonForDVP = openTicketCommandDetails!.ShowSellButtonForDVP;
            EquityPositionActionItem = openTicketCommandDetails!.PositionActionItem ?? string.Empty;
            SelectedEquityPosition = openTicketCommandDetails!.SelectedPosition ?? string.Empty;
            IsDVPAccount = UIHelper.IsDVPAccount(OrderInfo.Account);
            OrderInfo!.CommType = openTicketCommandDetails!.CommType ?? OrderInfo!.CommType;
            OrderInfo!.Destination = openTicketCommandDetails!.Destination ?? OrderInfo!.Destination;
            OrderInfo!.Side = openTicketCommandDetails!.Side ?? OrderInfo!.Side;
            OrderInfo!.StopPx = Convert.ToDecimal(openTicketCommandDetails!.StopPx ?? 0);
            OrderInfo!.TimeInForce = openTicketCommandDetails!.TimeInForce ?? OrderInfo!.TimeInForce;
            OrderInfo!.ExpireTime = openTicketCommandDetails!.ExpireTime ?? OrderInfo!.ExpireTime;
            OrderInfo!.OrdType = openTicketCommandDetails!.OrderType ?? OrderInfo!.OrdType;

            // A forced side holds only when the request also names a side. With ForceSide true and
            // Side empty, the result is false.
            ForceSide = (openTicketCommandDetails!.ForceSide ?? ForceSide) && !string.IsNullOrEmpty(openTicketCommandDetails!.Side);
            OrderInfo!.Text = openTicketCommandDetails!.Text;
            OrderInfo!.MaxFloor = openTicketCommandDetails!.MaxFloor ?? 0;
            // Text is cleared for orders whose status is Manual Cxl or Rejected.
            if (OrderInfo!.StatusDesc == "Manual Cxl" || OrderInfo!.StatusDesc == "Rejected")
            {
                OrderInfo!.Text = string.Empty;
            }

            // The quote symbol comes from the underlying position or quote. For an underlying
            // order, only its ExecInst is taken, and LibBOOrderInfo is kept for the comparison in
            // CheckOrderModified.
            if (openTicketCommandDetails!.UnderlyingObject is PositionWithMKTDataObject)
            {
                var pos = (openTicketCommandDetails!.UnderlyingObject as PositionWithMKTDataObject)!;
                underlyingObjectSymbol = pos.L1Data.OMSSymbol;
            }
            else if (openTicketCommandDetails!.UnderlyingObject is Client.UI.Data.L1Quote)
            {
                underlyingObjectSymbol = (openTicketCommandDetails!.UnderlyingObject as Client.UI.Data.L1Quote)!.Quote.OMSSymbol;
            }
            else if (openTicketCommandDetails!.UnderlyingObject is Order)
            {
                LibBOOrderInfo = (openTicketCommandDetails!.UnderlyingObject as Order)!;
                if(!string.IsNullOrEmpty(LibBOOrderInfo.ExecInst))
                {
                    OrderInfo!.ExecInst = LibBOOrderInfo.ExecInst;
                }
            }
            IsDVPAccount = UIHelper.IsDVPAccount(OrderInfo.Account);

            // A quote is created and subscribed only when none exists yet and a symbol was found.
            // RegisterSymbol marks the subscription so shutdown can release it.
            if (QuoteInfo == null && !string.IsNullOrEmpty(underlyingObjectSymbol))
            {
                QuoteInfo = new Client.UI.Data.L1Quote();
                if (QuoteInfo != null)
                {
                    QuoteInfo.PropertyChanged += QuoteInfo_PropertyChanged;
                }
                QuoteInfo!.Symbol = underlyingObjectSymbol;
                QuoteInfo.Quote = RegisterSymbol(underlyingObjectSymbol);
            }
            // Uses the request's modify flag, or the current one, before IsModify itself is
            // updated below. The order ID and fractional flag are taken only for a modify.
            if(openTicketCommandDetails!.IsModify ?? IsModify)
            {
                OrderInfo!.QOrderID = openTicketCommandDetails!.OrderID ?? OrderInfo!.QOrderID;
                if(LibBOOrderInfo != null)
                {
                    IsModifyFractional = LibBOOrderInfo.IsFractional;
                }
            }

            IsModify = openTicketCommandDetails!.IsModify ?? IsModify;

            // A request that turns on modify mode also detaches quote updates.
            if (QuoteInfo != null && IsModify)
            {
                QuoteInfo.PropertyChanged -= QuoteInfo_PropertyChanged;
            }

            if (!IsModify && !string.IsNullOrEmpty(openTicketCommandDetails!.Mode))
            {
                // For new orders that carry a mode, "Default" resolves to the global hotkey mode.
                // "Load and Go" then sends at once for the side, through the same checks as the
                // side buttons.
                string _Mode = openTicketCommandDetails!.Mode == "Default" ? Managers.Settings.Instance.ShortcutHotKeysSettings.Mode : openTicketCommandDetails!.Mode;
                GlobalShortcutsMode(OrderInfo!.Side, _Mode);
            }
        }
        /// <summary>
        /// Under DevExpress POCO conventions the generated proxy supplies this service, looking in
        /// parent view models first; the body as written returns null.
        /// </summary>
        [ServicePropertyAttribute(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService? MessageBox {
            get { return null; }
        }

        /// <summary>
        /// A method representing check order modified.
        /// </summary>
        /// <returns>The bool.</returns>
        public bool CheckOrderModified()
        {
            // Returns true when quantity, price, stop price or max floor differs from the original
            // order. It returns false when all four match or there is no original. An original
            // price of 10.00 edited to 10.05 gives true, and SendOrder sends a replace only in
            // that case.
            if (LibBOOrderInfo != null)
            {
                if (!(LibBOOrderInfo.CompleteQty != OrderInfo!.CompleteQty ||
                (decimal)LibBOOrderInfo.Price != OrderInfo.Price ||
                (decimal)LibBOOrderInfo.StopPx != OrderInfo.StopPx ||
                LibBOOrderInfo.MaxFloor != OrderInfo.MaxFloor))
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// A method to handle send order.
        /// </summary>
        /// <param name="bMessageBoxshown">The b message boxshown.</param>
        public void SendOrder(bool bMessageBoxshown = false)
        {
            try
            {
                _logger.Info("CustomQuickEntryViewModel :SendOrder,Sending Order to OE");
                
                // On a Level II host, the symbol comes from the first row of its quotes data and
                // overrides whatever the ticket holds.
                var pvm = ParentViewModel as LevelIIViewModel;
                if (pvm != null && pvm.QuotesData != null)
                {
                    OrderInfo!.Symbol = pvm.QuotesData.First().Symbol;
                }
                
                // An away trade forces destination "L" and builds a pipe-separated list of
                // key=value fields into IsFillFields. With IsContra set and give-up ABC, the list
                // starts "8=1|1=ABC|" and ends with "6=" and the time. Both "1=" and "2=" appear
                // when IsContra and IsExec are both set.
                if (IsAwayTradeCheck == true)
                {
                    string sAwayTrade = "";
                    OrderInfo!.Destination = "L";
                    sAwayTrade = sAwayTrade + "8=1" + "|";

                    if (!string.IsNullOrEmpty(Contra_ExecGiveUp))
                    {
                        if (IsContra)
                        {
                            sAwayTrade = sAwayTrade + "1=" + Contra_ExecGiveUp + "|";
                        }
                        if (IsExec)
                        {
                            sAwayTrade = sAwayTrade + "2=" + Contra_ExecGiveUp + "|";
                        }

                    }

                    // With no transact time chosen, the current time is used. Either value is
                    // written in UTC as MM/dd/yyyy HH:mm:ss.
                    if (!string.IsNullOrEmpty(TransactTime?.ToString()))
                    {
                        sAwayTrade += "6=" + TransactTime?.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss") + "|";
                    }
                    else
                    {
                        sAwayTrade += "6=" + DateTime.Now.ToUniversalTime().ToString("MM/dd/yyyy HH:mm:ss") + "|";
                    }

                    OrderInfo!.IsFillFields = sAwayTrade;
                }

                // Clearing this flag before CompleteQty is written makes the write below count as
                // a reset in OrderInfo_PropertyChanged.
                IsQuantityChanged = false;
                // The quantity sent comes from the active mode: the dollar value converted at the
                // current price, the position size, or the typed quantity.
                if (IsDollar)
                {
                    OrderInfo!.CompleteQty = DollarValueToQuantity(true);
                }
                else if (IsPosition)
                {
                    OrderInfo!.CompleteQty = PositionCompleteQty;
                }
                else if (IsQuantity)
                {
                    OrderInfo!.CompleteQty = QuantityCompleteQty;
                }

                // Client ID and destination description come from the Name of the selected combo
                // items, and fall back to the raw account and destination.
                OrderInfo!.ClientID = (cmbAccountSelected as ExpandoObject)?.GetValueOrDefault<string>("Name", OrderInfo.Account);
                OrderInfo.DestinationDesc = (SelectedRoute as ExpandoObject)?.GetValueOrDefault<string>("Name", OrderInfo.Destination);

                bool isOESend = true;
                // A modify is sent only when something changed. A changed fractional order, or one
                // that fails the sell-long check against the position, stops here. New fractional
                // orders get tags 510/573 and other new orders 68/0.
                if (IsModify)
                {

                    isOESend = CheckOrderModified();
                    if (isOESend && OrderInfo.IsFractional)
                    {
                        MessageBox?.ShowMessage("Can't modify the fractional quantity order.", "Fractional Order", MessageButton.OK, MessageIcon.Information);
                        return;
                    }
                    else if (isOESend && _Position != null && !UIHelper.CheckSellLongOnOrder(OrderInfo, _Position.CompleteExecQty, MessageBox, false))
                    {
                        return;
                    }
                }
                else if (OrderInfo.IsFractional)
                {
                    OrderInfo.MessageTag = 510;
                    OrderInfo.SubMessageTag = 573;
                }
                else
                {
                    OrderInfo!.MessageTag = 68;
                    OrderInfo.SubMessageTag = 0;
                }
                if (isOESend)
                {
                    // Pegged orders are recognised by the label PriceType_ValueChanged set. The
                    // reference price is the matching live quote value: Peg To Bid with a bid of
                    // 10.10 passes 10.10.
                    bool IsPEQPriceType = PriceControlText == "Peg To Ask" || PriceControlText == "Peg To Bid" || PriceControlText == "Peg To Last";
                    decimal LastMarketPrice = 0;
                    if (IsPEQPriceType)
                    {
                        switch (PriceControlText)
                        {
                            case "Peg To Ask":
                                {
                                    LastMarketPrice = Convert.ToDecimal(QuoteInfo!.Ask);
                                }; break;
                            case "Peg To Bid":
                                {
                                    LastMarketPrice = Convert.ToDecimal(QuoteInfo!.Bid);
                                }; break;
                            case "Peg To Last":
                                {
                                    LastMarketPrice = Convert.ToDecimal(QuoteInfo!.DisplayLast);
                                }; break;
                        }
                    }
                    // Buys are checked against an empty position, and other sides against the
                    // current one, which is null if no position data arrived.
                    Position? pos = new();
                    if (OrderInfo!.Side != "1")
                    {
                        pos = _Position;
                    }
                    string fatFingerCheckResults = UIHelper.OrderFatFingerChecks(OrderInfo, LastOrder, QuoteInfo, GeneralWindowSettings, pos, ts, IsPEQPriceType, LastMarketPrice);
                    OrderManagerResponse orderResponse = OrderManagerResponse.OrderUnsuccesfull;
                    // New orders go out as SendOrder and modifies as ReplaceOrder with the
                    // original's cumulative quantity. In modify mode without an original order,
                    // nothing is sent and the response stays unsuccessful.
                    if (!IsModify)
                    {
                        orderResponse = OrderManager.Instance.PerformAction(new CommandInfo() { Command = "SendOrder", Args = new object[] { OrderInfo, MessageBox!, IsConfirmationMessageboxAllowed, ts!, fatFingerCheckResults, IsPEQPriceType, LastMarketPrice, PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsLocateAllowed") } });
                    }
                    else if(LibBOOrderInfo != null)
                    {
                        orderResponse = OrderManager.Instance.PerformAction(new CommandInfo() { Command = "ReplaceOrder", Args = new object[] { OrderInfo, MessageBox!, IsConfirmationMessageboxAllowed, ts!, fatFingerCheckResults, LibBOOrderInfo.CumQty, IsPEQPriceType, LastMarketPrice, PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsModifyCancelAllowed"), PackageManager.Instance.WindowPermissionIsEnable("TicketWindow", "IsLocateAllowed") } });
                    }

                    // Success records the order in LastOrder, which the next fat-finger check
                    // receives, then closes the modify window or flyout. An unconfirmed order only
                    // closes. Any other response leaves the ticket open.
                    if (OrderManagerResponse.OrderSuccessfull == orderResponse)
                    {
                        LastOrder!.LoadFromOrder(OrderInfo);
                        CloseModfiy(orderResponse);
                    }
                    else if (OrderManagerResponse.OrderNotConfirm == orderResponse)
                    {
                        CloseModfiy(orderResponse);
                    }
                }
                else
                {
                    // Shown when a modify changes none of the compared fields.
                    MessageBox?.ShowMessage("Kindly Modify this order to proceed", "Error", MessageButton.OK, MessageIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // Errors while sending are logged and swallowed, so the ticket stays open with its
                // values.
                _logger.Error("CustomQuickEntryViewModel :SendOrder,Exception" + ex.ToString());
            }
        }
        
        private void CloseModfiy(OrderManagerResponse orderResponse)
        {
            // After a successful modify, a ticket with a window service and a host other than
            // Level II closes its window. Otherwise a flyout host's flyout is closed.
            if (IsModify && orderResponse == OrderManagerResponse.OrderSuccessfull)
            {
                if (WindowService != null && !(ParentViewModel is LevelIIViewModel))
                {
                    WindowService.Close();
                    return;
                }
            }

            if (ParentViewModel is ISupportFlyout supportFlyout && supportFlyout.FlyoutViewModel != null)
            {
                supportFlyout.FlyoutViewModel.IsOpen = false;
            }
        }
        private void SendLocateRequest(ServerResponse response, string symbol)
        {
            // On Yes, sends a locate request for the symbol and the order's account, then sends
            // the order again with the message-box flag set.
            if (MessageBox?.ShowMessage(response.Message, "Locate Information", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
            {
                OrderManager.Instance.PerformAction(new CommandInfo() { Args = new object[] { symbol, response, OrderInfo!.Account! }, Command = "SendLocateRequest" });
                SendOrder(true);
            }
        }

        /// <summary>
        /// A method representing register symbol.
        /// </summary>
        /// <param name="symbol">The symbol.</param>
        private L1QuoteData? RegisterSymbol(string symbol)
        {
            // When the provider has no data, this returns null and leaves isSymbolSubscribe
            // unchanged. Otherwise it marks the symbol as subscribed, so
            // CurrentDispatcher_ShutdownStarted unsubscribes QuoteInfo's symbol.
            var data = Helper.GetL1QuoteDataFromProvider<L1QuoteData>(symbol, StaticData.Instance.MarketDataAggrementsAccepted);
            if (data == null)
            {
                return null;
            }
            isSymbolSubscribe = true;
            return data;
        }

        /// <summary>
        /// A method representing get side.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>The string?.</returns>
        private string? GetSide(string? side)
        {
            // Any side other than "1" or "2", null included, reads as Short.
            if (side == "1")
            {
                return "Buy";
            }
            else if (side == "2")
            {
                return "Sell";
            }
            else
            {
                return "Short";
            }
        }

        /// <summary>
        /// A method representing is side allowed.
        /// </summary>
        /// <param name="Side">The side.</param>
        /// <returns>The bool.</returns>
        public bool IsSideAllowed(string Side)
        {
            // An empty side is allowed, and a side missing from the static side list is refused.
            // When the selected account is in CmbAccountSides, only its sides pass; accounts not
            // listed, or no selected account, allow any listed side. An account limited to
            // {"1","2"} refuses "5".
            if (!string.IsNullOrEmpty(Side))
            {
                if (StaticData.Instance.CmbSides.Contains(Side))
                {
                    if (cmbAccountSelected is ExpandoObject expandObject)
                    {
                        string accountValue = expandObject.GetValueOrDefault<string>("Value", null);
                        if (StaticData.Instance.CmbAccountSides.ContainsKey(accountValue))
                        {
                            if (StaticData.Instance.CmbAccountSides[accountValue].Contains(Side))
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                    return true;
                }
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A method to handle send.
        /// </summary>
        public void Send()
        {
            // The generic send keeps the current side. It refuses a sell when selling is not
            // possible, any modify of a fractional order, and a modify without permission.
            if ((OrderInfo!.Side == "2" && IsSellPossible == false) || IsModifyFractional ||
               (IsModify && IsModifyCancelAllowed == false))
            {
                return;
            }
            SendOrder(false);
        }
        
        /// <summary>
        /// A method to handle send b u y.
        /// </summary>
        public void SendBUY()
        {
            // Buy is refused without side permission, in modify mode, or without create
            // permission. With ForceSide, the side must already be "1". QOrderID is zeroed so a
            // new order goes out.
            if (!IsSideAllowed("1") || IsModify || !IsOrderCreationAllowed)
            {
                return;
            }
            if (ForceSide && OrderInfo!.Side != "1")
            {
                return;
            }

            OrderInfo!.Side = "1";
            OrderInfo!.QOrderID = 0;
            SendOrder(false);
        }
        
        /// <summary>
        /// A method to handle send s e l l.
        /// </summary>
        public void SendSELL()
        {
            // Sell also needs IsSellPossible, which the position feed and DVP check maintain.
            if (!IsSideAllowed("2") || !IsSellPossible || IsModify || !IsOrderCreationAllowed)
            {
                return;
            }
            // With ForceSide, a forced side of "5" may still sell while the DVP sell button is
            // shown. Any other forced side blocks it.
            if (ForceSide && OrderInfo!.Side != "2")
            {
                if (!(ForceSide && OrderInfo!.Side == "5" && ShowSellButtonForDVP)) { return; }
            }
            OrderInfo!.Side = "2";
            OrderInfo!.QOrderID = 0;
            SendOrder(false);
        }
        
        /// <summary>
        /// A method to handle send short s e l l.
        /// </summary>
        public void SendShortSELL()
        {
            if (!IsSideAllowed("5") || IsModify || !IsOrderCreationAllowed)
            {
                return;
            }
            // Mirrors SendSELL: a forced side of "2" may short-sell only while the DVP sell button
            // is shown.
            if (ForceSide && OrderInfo!.Side != "5")
            {
                if (!(ForceSide && OrderInfo!.Side == "2" && ShowSellButtonForDVP)) { return; }
            }

            OrderInfo!.Side = "5";
            OrderInfo!.QOrderID = 0;
            SendOrder(false);
        }
        
        /// <summary>
        /// A method to cancel order.
        /// </summary>
        public void CancelOrder()
        {
            // Only a Level II host can cancel, and it cancels its linked order.
            if (ParentViewModel is LevelIIViewModel p)
            {
                CommandInfo cmdInfo = new CommandInfo()
                {
                    Command = nameof(OrderManager.CancelOrder),
                    Args = new Object[] { (p).LinkedOrderInfo!, MessageBox!, true }
                };
                OrderManager.Instance.PerformAction(cmdInfo);
            }
        }
        
        /// <summary>
        /// A method to handle routes against account.
        /// </summary>
        public void RoutesAgainstAccount()
        {
            // Runs on the dispatcher so Routes is rebuilt on its thread. A blank account empties
            // the routes and the destination. The default route is kept only if it is among the
            // new routes: default X with routes {A,B} leaves the destination blank.
            dispatcher.Invoke(() =>
            {
                if (OrderInfo!.Account == string.Empty)
                {
                    Routes!.Clear();
                    OrderInfo!.Destination = "";
                    return;
                }
                ExpandoObject? pos = StaticData.Instance.CmbAccounts.FirstOrDefault(p => p.GetValue<string>("ID") == OrderInfo.Account);
                Routes!.Clear();
                Routes!.AddRange(StaticData.Instance.GetAccountBasedDestinations(OrderInfo!.Account!, DestinationType, pos != null ? pos.GetValue<string>("Booth") : ""));
                OrderInfo!.Destination = string.IsNullOrEmpty(ts!.DefaultRoute) || !Routes.Any(k => k.GetValue<string>("Value") == ts.DefaultRoute) ? string.Empty : ts.DefaultRoute;
            });
        }
        
        /// <summary>
        /// A method to handle on destination type changed.
        /// </summary>
        public void OnDestinationTypeChanged()
        {
            if (!IsModify)
            {
                RoutesAgainstAccount();
            }
        }

        
        /// <summary>
        /// A method representing show advanced options.
        /// </summary>
        public void ShowAdvancedOptions()
        {
            // Toggles the panel and resizes the host. The stock ticket and quick entry set
            // SizeToContent to Height and then back to Manual. A Level II window grows or shrinks
            // by 32, or by 64 when away trades are allowed.
            IsShowAdvancedOptions = !IsShowAdvancedOptions;
            
            int Height = IsAwayTradeAllowed ? 64 : 32;
            if (ParentViewModel is StockTicketViewModel)
            {
                TicketWindowViewModel? parent_Stockticket = (ParentViewModel as StockTicketViewModel)!.ParentViewModel as TicketWindowViewModel;
                if(parent_Stockticket != null)
                {
                    parent_Stockticket.IsShowAdvancedOptions = IsShowAdvancedOptions;
                    parent_Stockticket.sizeToContent = SizeToContent.Height;
                    parent_Stockticket.sizeToContent = SizeToContent.Manual;
                }
            }
            else if (ParentViewModel is LevelIIViewModel)
            {
                // The same height step is used in both directions, so opening and then closing
                // returns to the first height if IsAwayTradeAllowed has not changed in between.
                LevelIIWindowViewModel? parent_levelII = (ParentViewModel as LevelIIViewModel)?.ParentViewModel as LevelIIWindowViewModel;
                if (parent_levelII != null)
                {
                    if (IsShowAdvancedOptions)
                    {
                        parent_levelII.Height = parent_levelII.Height + Height;
                    }
                    else
                    {
                        parent_levelII.Height = parent_levelII.Height - Height;
                    }
                }
            }
            QuickEntryWindowViewModel? parent_QuickEntry = ParentViewModel as QuickEntryWindowViewModel;
            if (parent_QuickEntry != null)
            {
                parent_QuickEntry.sizeToContent = SizeToContent.Height;
                parent_QuickEntry.sizeToContent = SizeToContent.Manual;
            }

            IsAdvancedOptionsChecked = IsShowAdvancedOptions;
        }
        
        /// <summary>
        /// A method to switch position quantity dollar.
        /// </summary>
        public void SwitchPositionQuantityDollar()
        {
            // Each call moves to the next mode: position goes to quantity; quantity goes to dollar
            // (new orders with fractional permission) or to position; dollar goes to position or
            // quantity. Position needs a symbol and a selected account. With both, a new
            // fractional-enabled order cycles quantity → dollar → position → quantity.
            if (IsPosition)
            {
                LoadPosition();
            }
            else if (IsQuantity)
            {
                EnterQuantityValue();
            }
            else if (IsDollar)
            {
                EnterDollarValue();
            }
            UpdateOrderTypeAndRoutes();
        }
        
        /// <summary>
        /// A method to update order type and routes.
        /// </summary>
        public void UpdateOrderTypeAndRoutes()
        {
            // Dollar mode counts as fractional by itself, while position and quantity modes count
            // only when their value has a fraction. Fractional forces type "1", fractional routes
            // and no away trade.
            if ((IsPositionValueFractional && IsPosition) ||
                IsDollar ||
                (IsQuantityValueFractional && IsQuantity))
            {
                ChangeOrderTypeForFractionalQuantity();
                UpdateRoutesForFractionalQuantity(true);
                IsAwayTradeCheck = false;
                IsAwayTradeDisabled = true;
            }
            else
            {
                UpdateRoutesForFractionalQuantity(false);
                IsAwayTradeDisabled = false;
            }
        }
        /// <summary>
        /// A method to load position.
        /// </summary>
        public void LoadPosition()
        {
            // Switches to quantity mode and zeroes MaxFloor when the quantity is 0.
            IsPosition = false;
            IsQuantity = true;
            OrderInfo!.MaxFloor = (QuantityCompleteQty == 0) ? 0 : OrderInfo!.MaxFloor;
        }

        /// <summary>
        /// A method to enter quantity value.
        /// </summary>
        public void EnterQuantityValue()
        {
            // Quantity mode is left first, and restored below only when neither dollar nor
            // position mode can be entered.
            IsQuantity = false;
            if (!IsModify && IsFractionalOrdersAllowed)
            {
                IsDollar = true;
                OrderInfo!.MaxFloor = (DollarCompleteQty == 0) ? 0 : OrderInfo!.MaxFloor;
            }
            else
            {
                if (IsPositionQtyAvailable())
                {
                    OpenPositionQty();
                }
                else
                {
                    IsQuantity = true;
                }
            }
        }
        
        /// <summary>
        /// A method to enter dollar value.
        /// </summary>
        public void EnterDollarValue()
        {
            // Dollar mode moves to position mode when possible and otherwise back to quantity
            // mode.
            IsDollar = false;
            if (IsPositionQtyAvailable())
            {
                OpenPositionQty();
            }
            else
            {
                IsQuantity = true;
                OrderInfo!.MaxFloor = (QuantityCompleteQty == 0) ? 0 : OrderInfo!.MaxFloor;
            }
        }
        
        /// <summary>
        /// A method representing is position qty available.
        /// </summary>
        /// <returns>The bool.</returns>
        public bool IsPositionQtyAvailable()
        {
            // A Level II host supplies the symbol from its own quote rather than from OrderInfo.
            // Both cases need a selected account.
            if (ParentViewModel is LevelIIViewModel parentlevel)
            {
                return (!string.IsNullOrEmpty(parentlevel.QuoteInfo.Symbol)) && cmbAccountSelected != null;
            }
            else
            {
                return (!string.IsNullOrEmpty(OrderInfo!.Symbol)) && cmbAccountSelected != null;
            }
        }
        
        /// <summary>
        /// A method representing open position qty.
        /// </summary>
        public void OpenPositionQty()
        {
            IsPosition = true;
            OrderInfo!.MaxFloor = (PositionCompleteQty == 0) ? 0 : OrderInfo!.MaxFloor;
        }

        /// <summary>
        /// A method representing change color.
        /// </summary>
        /// <param name="args">The args.</param>
        public void ChangeColor(RoutedEventArgs args)
        {
            // Picking #00FFFFFF leaves the group and records that colour. Any other colour leaves
            // the old group when it differs, records the new one, checks the link conditions with
            // the current symbol and subscribes.
            var obj = (args.Source as PopupColorEdit)!;

            if (obj.Text == "#00FFFFFF")
            {
                UnSubscribeForLinked();
                selectedColor = obj.Text;
                return;
            }
            if (obj.Text != selectedColor)
            {
                UnSubscribeForLinked();
            }
            selectedColor = obj.Text;
            LinkedWindowManager.Instance.CheckLinkSubscribeWindowConditions(selectedColor, OrderInfo!.Symbol);
            SubscribeForLinked(obj.Text);
            _logger.Info("CustomQuickEntryViewModel :ChangeColor,Link Ticket window with color code " + obj.Text);
        }

        private void SubscribeForLinked(string color)
        {
            // Group updates are throttled to the last one in each 500 ms quiet period, repeats are
            // dropped, and the rest are handled on the dispatcher. "Default" and a symbol equal to
            // the current one are ignored, so a symbol this ticket published is not applied back
            // to it.
            linkedWindowSubscription = LinkedWindowManager.Instance.SubscribeLinkedWindow(color).Throttle(TimeSpan.FromMilliseconds(500)).DistinctUntilChanged().ObserveOnDispatcher().Subscribe(updates =>
            {
                if (updates != null && updates.GetValueOrDefault<string>("Symbol", "") != "Default")
                {
                    var symbol = updates.GetValueOrDefault<string>("Symbol", null);
                    if (symbol == OrderInfo!.Symbol) { return; }
                    OrderInfo!.Symbol = symbol;
                }
            });
        }
        private void UnSubscribeForLinked()
        {
            // Does nothing when no colour was ever chosen. The #00FFFFFF colour passes this check,
            // so unlinking from it also calls the manager.
            if (string.IsNullOrEmpty(selectedColor))
            {
                return;
            }
            linkedWindowSubscription?.Dispose();
            LinkedWindowManager.Instance.UnsubcribeLinkedWindow(selectedColor);
            _logger.Info("CustomQuickEntryViewModel :UnSubscribeForLinked,Un-Link Ticket window with color code " + selectedColor);
        }

        /// <summary>
        /// A method to get state.
        /// </summary>
        /// <returns>The expando object?.</returns>
        public override ExpandoObject GetState()
        {
            // Adds the panel, collapse and visibility state, the control list as JSON and the
            // layout as text. SetState reads the same keys.
            dynamic state = base.GetState()!;
            state.IsShowAdvancedOptions = IsShowAdvancedOptions;
            state.CollapseExpandActionButtonContent = CollapseExpandActionButtonContent;
            state.EquityStatusbarVisibility = EquityStatusbarVisibility;
            state.EquityUIElementsVisibility = EquityUIElementsVisibility.ToString();
            state.AvailableControls = JsonSerializer.Serialize(AvailableControls);
            state.WindowLayout = SaveLayout();
            return state;
        }
        
        /// <summary>
        /// A method representing set state.
        /// </summary>
        /// <param name="state">The state.</param>
        public override void SetState(ExpandoObject state)
        {
            // The layout is restored before the visibility flags are set. A missing layout
            // restores from an empty stream. Visibility is set only if the saved text parses, such
            // as "Collapsed", and the collapse caption defaults to "-".
            base.SetState(state);
            bool isShowAdvancedOptions = state.GetValueOrDefault<bool>("IsShowAdvancedOptions", false);
            var controlState = state.GetValueOrDefault<string>("AvailableControls", null);
            AvailableControls = JsonSerializer.Deserialize<List<CustomFixFieldModel>>(controlState!);
            string layout = state.GetValueOrDefault<string>("WindowLayout","");
            RestoreLayout(layout);
            IsShowAdvancedOptions = isShowAdvancedOptions;
            IsAdvancedOptionsChecked = IsShowAdvancedOptions;
            string collapsedButtonCaption = state.GetValueOrDefault<string>("CollapseExpandActionButtonContent", null);
            CollapseExpandActionButtonContent = collapsedButtonCaption ?? "-";
            EquityStatusbarVisibility = state.GetValueOrDefault<bool>("EquityStatusbarVisibility", false);
            Visibility visibility;
            if (Enum.TryParse(state.GetValueOrDefault<string>("EquityUIElementsVisibility", null), out visibility))
            {
                EquityUIElementsVisibility = visibility;
            }
        }
        
        /// <summary>
        /// A method to handle on is away trade check changed.
        /// </summary>
        public void OnIsAwayTradeCheckChanged()
        {
            // Ticking the box while away trades are enabled switches to type "2". Any toggle
            // clears destination, give-up, transact time and the away-trade field string, so
            // SendOrder rebuilds them from fresh values.
            if (!IsAwayTradeDisabled && IsAwayTradeCheck)
            {
                ChangeOrderTypeForAwayTrade();
            }
            OrderInfo!.Destination = "";
            Contra_ExecGiveUp = "";
            TransactTime = null;
            OrderInfo!.IsFillFields = null;
        }

        private string? SaveLayout()
        {
            // Returns the layout as text, or null when the service wrote nothing. The stream is
            // rewound before reading because the text starts at position 0.
            MemoryStream stream = DynamicLayoutControlService!.SaveLayout();
            if (stream.Length > 0)
            {
                stream.Seek(0, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
            return null;
        }

        private void RestoreLayout(string layout)
        {
            // Encodes the text as UTF-8, matching the encoding that SaveLayout's StreamReader
            // reads with by default.
            DynamicLayoutControlService!.RestoreLayout(new MemoryStream(Encoding.UTF8.GetBytes(layout)));
        }

        //setting data in corresponding fields in ticket from global Hotkey Data
        /// <summary>
        /// A method representing populate global shortcut data.
        /// </summary>
        /// <param name="hotKeyGestures">The hot key gestures.</param>
        public void PopulateGlobalShortcutData(HotKeyGesture hotKeyGestures)
        {
            // Without fractional permission the quantity is truncated toward zero, so 10.7 becomes
            // 10. Order type and time in force are taken only if present in the static lists and
            // are blanked otherwise. The hotkey mode may then send at once.
            OrderInfo!.Symbol = hotKeyGestures.OEData.Symbol;
            QuantityCompleteQty = PackageManager.Instance.WindowPermissionIsVisible("TicketWindow", "IsFractionalOrdersAllowed") ? hotKeyGestures.OEData.CompleteQty : (int)hotKeyGestures.OEData.CompleteQty;
            OrderInfo!.Price = hotKeyGestures.OEData.Price;
            OrderInfo!.Account = hotKeyGestures.OEData.Account;
            OrderInfo!.Destination = hotKeyGestures.OEData.Destination;
            OrderInfo!.OrdType = StaticData.Instance.CmbOrderTypes.Contains(hotKeyGestures.OEData.OrdType) ? hotKeyGestures.OEData.OrdType : string.Empty;
            OrderInfo!.StopPx = hotKeyGestures.OEData.StopPx;
            OrderInfo!.TimeInForce = StaticData.Instance.CmbTIF.Contains(hotKeyGestures.OEData.TimeInForce) ? hotKeyGestures.OEData.TimeInForce : string.Empty;
            string mode = string.IsNullOrEmpty(hotKeyGestures.Mode) || hotKeyGestures.Mode == "Default" ? Managers.Settings.Instance.ShortcutHotKeysSettings.Mode : hotKeyGestures.Mode;
            GlobalShortcutsMode(hotKeyGestures.OEData.Side, mode);
        }

        /// <summary>
        /// Only "Load and Go" sends, and any other mode only loads the fields. The side picks the
        /// send method, which applies its own permission and ForceSide checks.
        /// </summary>
        void GlobalShortcutsMode(string side, string LoadGoMode)
        {
            if (LoadGoMode == "Load and Go")
            {
                if (side == "1")
                {
                    SendBUY();
                }
                else if (side == "2")
                {
                    SendSELL();
                }
                else if (side == "5")
                {
                    SendShortSELL();
                }
            }
        }


        /// <summary>
        /// Runs when the control gets focus.
        /// </summary>
        public void ControlGotFocus()
        {
            // While this ticket has focus, the Level II window lets arrow keys through to price
            // and quantity. ControlLostFocus restricts them again.
            if (ParentViewModel is LevelIIViewModel)
            {
                LevelIIWindowViewModel? p = (ParentViewModel as LevelIIViewModel)!.ParentViewModel as LevelIIWindowViewModel;
                if (p != null)
                {
                    p.IsPriceUpDownArrowKeysRestricted = false;
                    p.IsQuantityLeftRightArrowKeysRestricted = false;
                }
            }
        }

        /// <summary>
        /// Runs when the control loses focus.
        /// </summary>
        public void ControlLostFocus()
        {
            if (ParentViewModel is LevelIIViewModel)
            {
                LevelIIWindowViewModel? p = (ParentViewModel as LevelIIViewModel)!.ParentViewModel as LevelIIWindowViewModel;
                if (p != null)
                {
                    p.IsPriceUpDownArrowKeysRestricted = true;
                    p.IsQuantityLeftRightArrowKeysRestricted = true;
                }
            }
        }

        /// <summary>
        /// A method to handle on collapse expand action.
        /// </summary>
        public void OnCollapseExpandAction()
        {
            // Toggles between "+" (collapsed) and "-" (expanded). Any other caption is left
            // unchanged, and SetState's default of "-" keeps the toggle working.
            switch (CollapseExpandActionButtonContent)
            {
                case "+":
                    {
                        CollapseExpandActionButtonContent = "-";
                        EquityStatusbarVisibility = true;
                        EquityUIElementsVisibility = Visibility.Visible;
                        break;
                    }
                case "-":
                    {
                        CollapseExpandActionButtonContent = "+";
                        EquityStatusbarVisibility = false;
                        EquityUIElementsVisibility = Visibility.Collapsed;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Forces the expanded state whatever the current caption is.
        /// </summary>
        private void OnBumpButtonTrigger()
        {
            CollapseExpandActionButtonContent = "-";
            EquityStatusbarVisibility = true;
            EquityUIElementsVisibility = Visibility.Visible;
        }

        private void HandleLocateSummaryChanged(IChangeSet<LocateSummary, string> updates)
        {
            // EtbQty follows the latest added or updated summary in the batch.
            foreach (var change in updates)
            {
                switch (change.Reason)
                {
                    case ChangeReason.Add:
                    case ChangeReason.Update:
                        {
                            EtbQty = change.Current.EtbQty;
                            _logger.Info($"CustomQuickEntryViewModel :CustomQuickEntryViewModel" + $",Available Locate Quantity: {EtbQty}");
                            break;
                        }
                    case ChangeReason.Remove:
                        {
                            // A removal zeroes EtbQty only when the same change set has no adds or
                            // updates, so a replace within one batch keeps the new value.
                            if (updates.Adds == 0 && updates.Updates == 0)
                            {
                                EtbQty = 0;
                            }
                            break;
                        }
                }
            }
        }
    }
}
