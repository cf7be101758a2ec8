/*
 * Lets the user drag a row out of an options market-watch grid as an order contract. When a drag
 * starts, the selected OptionMktData and the view model's put/call and side choices are checked.
 * If they pass, both quote subscriptions for the row are stopped and a DroppableComplexContract is
 * placed in the drag data. An OptionContractDragMessage with the view model's UniqueId is
 * broadcast. When the drop completes, the row is replaced by a new OptionMktData built on freshly
 * requested quotes, both choices are cleared and a closing message is sent.
 */
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Messages;
using Client.UI.ViewModels;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;
using System.Windows;

namespace Client.UI.Behaviors
{
    public class OptionChainDragDropBehavior : Behavior<TableView>
    {
        protected override
        void OnAttached()
        {
            base.OnAttached();
            // Only drag start and drag completion are hooked; these are the handlers removed in
            // OnDetaching.
            AssociatedObject.StartRecordDrag += OnStartRecordDrag;
            AssociatedObject.CompleteRecordDragDrop += OnCompleteRecordDragDrop;
        }
        protected override
        void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.StartRecordDrag -= OnStartRecordDrag;
            AssociatedObject.CompleteRecordDragDrop -= OnCompleteRecordDragDrop;
            // Removes any messenger registrations held by this behavior instance.
            Messenger.Default.Unregister(this);
        }
        void OnDragRecordOver(object sender, DragRecordOverEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(RecordDragDropData)))
            {
                e.Effects = System.Windows.DragDropEffects.Copy;
                e.Handled = true;
            }
        }

        void OnStartRecordDrag(object sender, StartRecordDragEventArgs e)
        {

            // The dragged row is taken from the view model's SelectedItem, not from the event
            // arguments.
            var viewModel = AssociatedObject.DataContext as OptionsMarketWatchViewModel;
            if (viewModel != null)
            {
                var optionMktData = viewModel.SelectedItem as OptionMktData;
                if (optionMktData != null)
                {
                    var optionChainData = optionMktData.OptionChainData;
                    // IsATM is only read when the row has chain data.
                    if ((optionChainData != null && optionChainData.IsATM) || viewModel.PutOrCall == string.Empty || viewModel.Side == string.Empty)
                    {
                        e.AllowDrag = false;
                        e.Handled = true;
                        return;
                    }
                    // A row without chain data returns below without setting AllowDrag or Handled,
                    // leaving the grid's default drag behavior.
                    if (optionChainData != null)
                    {
                        optionMktData.Dispose();
                        // Both the call and the put quotes are unsubscribed, whichever side is
                        // dragged; OnCompleteRecordDragDrop requests both again.
                        Helper.UnSubscribeOptionL1QuoteDataFromProvider(optionMktData.OptionChainData.CallSymbolData.Symbol,
                                                                        optionMktData.OptionChainData.CallSymbolData.OSISymbol,
                                                                        StaticData.Instance.MarketDataAggrementsAccepted);
                        Helper.UnSubscribeOptionL1QuoteDataFromProvider(optionMktData.OptionChainData.PutSymbolData.Symbol,
                                                                        optionMktData.OptionChainData.PutSymbolData.OSISymbol,
                                                                        StaticData.Instance.MarketDataAggrementsAccepted);

                        // A PutOrCall of "Call" picks the call symbols, and any other non-empty
                        // value picks the put symbols. Side is copied into both Side and
                        // SideOpenClose.
                        DroppableComplexContract dragData = new DroppableComplexContract()
                        {
                            Symbol = viewModel.PutOrCall == "Call" ? optionChainData.CallSymbolData.Symbol : optionChainData.PutSymbolData.Symbol,
                            StrikePrice = optionChainData.StrikePrice,
                            ExpiryDate = optionChainData.Expiry,
                            OptionDesc = "",
                            OptionSymbol = optionChainData.OptionSymbol,
                            OSISymbol = viewModel.PutOrCall == "Call" ? optionChainData.CallSymbolData.OSISymbol : optionChainData.PutSymbolData.OSISymbol,
                            PutOrCall = viewModel.PutOrCall,
                            Side = viewModel.Side,
                            SideOpenClose = viewModel.Side
                        };
                        // Stored under DataFormats.Serializable, so a drop target must read that
                        // format to get the contract.
                        e.Data.SetData(DataFormats.Serializable, dragData);
                        e.Handled = true;
                        // The true flag marks the start of a drag, and UniqueId tells listeners
                        // which market-watch view it came from.
                        Messenger.Default.Send(new Messages.OptionContractDragMessage(true, dragData, viewModel.UniqueId));
                        return;
                    }
                    return;
                }
            }
            e.AllowDrag = false;
            e.Handled = true;
        }

        /// <summary>
        /// Runs on the source grid once the drag ends; it rebuilds the row whose subscriptions were
        /// dropped at drag start.
        /// </summary>
        void OnCompleteRecordDragDrop(object sender, CompleteRecordDragDropEventArgs e)
        {
            var viewModel = AssociatedObject.DataContext as OptionsMarketWatchViewModel;
            if (viewModel != null)
            {
                var optionMktData = viewModel.SelectedItem as OptionMktData;
                if (optionMktData != null)
                {
                    var optionChainData = optionMktData.OptionChainData;
                    // The put quote is passed before the call quote, and each is requested with
                    // the same market data agreement flag used when unsubscribing.
                    var optionMktDataNew = new OptionMktData(optionChainData,
                        Helper.GetOptionL1QuoteDataFromProvider<L1QuoteData>(optionChainData.PutSymbolData.Symbol,
                                                                                optionChainData.PutSymbolData.OSISymbol,
                                                                                StaticData.Instance.MarketDataAggrementsAccepted),
                                                                                Helper.GetOptionL1QuoteDataFromProvider<L1QuoteData>(optionChainData.CallSymbolData.Symbol,
                                                optionChainData.CallSymbolData.OSISymbol,
                                                StaticData.Instance.MarketDataAggrementsAccepted));
                    // Carries the at-the-money value over from the old row's chain data into the
                    // new row.
                    optionMktDataNew.OptionChainData.AtTheMoney = optionMktData.OptionChainData.AtTheMoney;
                    // Replacing the row at its index keeps its position in the list.
                    var index = viewModel.DataSource.IndexOf(optionMktData);
                    viewModel.DataSource[index] = optionMktDataNew;
                    // Clearing both choices means the next drag is refused until put/call and side
                    // are chosen again.
                    viewModel.PutOrCall = string.Empty;
                    viewModel.Side = string.Empty;
                    e.Handled = true;
                    // False, null data and an empty Guid tell listeners the drag has ended.
                    Messenger.Default.Send<OptionContractDragMessage>(new Messages.OptionContractDragMessage(false, null, Guid.Empty));
                }
            }
        }
    }
}
