/*
 * Tracks which option strategy is active and builds the order legs for a newly chosen one. Each
 * ActivateStrategy overload records the type and sorts it into a strategy family. It then passes
 * the caller's collections to that family's builder by ref, so the builder can fill them or
 * replace them outright. The second overload serves strategies that include a stock leg, and it
 * also hands over an equity leg and a level-one quote. DeActivateStrategy clears the active type,
 * first asking the user for a yes/no answer when both the caller and a settings flag allow it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Client.MktLibBO.BusinessObjects;
using Client.UI.Managers;
using Client.UI.Services;
using Client.UI.Strategies;
using DevExpress.Mvvm;

namespace Client.UI.Data
{
    /// <summary>
    /// Derives from BindableBase so views bound to ActiveStrategy are notified when it changes.
    /// </summary>
    public class OptionStrategyFactory: BindableBase
    {
        private OptionStrategyType? _activeStrategy;
        /// <summary>
        /// Null means no strategy is active; SetProperty raises a change notification only when the
        /// value actually differs.
        /// </summary>
        public OptionStrategyType? ActiveStrategy
        {
            get => _activeStrategy;
            set => SetProperty(ref _activeStrategy, value);
        }

        /// <summary>
        /// Returns false only when the prompt is shown and the user answers No; in every other case
        /// the strategy ends up cleared and true is returned.
        /// </summary>
        public bool DeActivateStrategy(bool askForConfirmation)
        {
            if (ActiveStrategy == null)
            {
                return true;
            }

            // The conditions short-circuit, so the message box appears only when the caller asks
            // for confirmation and the setting allows it. Otherwise the strategy is cleared
            // silently.
            if (askForConfirmation && Managers.Settings.Instance.OptMktWatchSettings.IsConfirmationMessageboxAllowed
                && new CustomMessageBoxService().Show("Replace existing option strategy?", "Confirmation Required",
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning) ==
                System.Windows.MessageBoxResult.No)
            {
                return false;
            }

            ActiveStrategy = null;
            return true;
        }

        public void ActivateStrategy(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, 
            ref ObservableCollection<ComplexOrder> optionLegsCollection)
        {
            // Assigned before the switch, so ActiveStrategy already holds the new type when the
            // default branch throws.
            ActiveStrategy = optionStrategyType;

            OptionStrategyBuilder optionStrategyBuilder;
            // The Buy/Sell and Call/Put variants of a family share one builder, which receives the
            // exact type so it can tell the variants apart.
            switch (optionStrategyType)
            {
                case OptionStrategyType.BuyStraddleCall:
                case OptionStrategyType.SellStraddleCall:
                case OptionStrategyType.BuyStraddlePut:
                case OptionStrategyType.SellStraddlePut:
                    optionStrategyBuilder = new StraddleStrategyBuilder();
                    break;
                case OptionStrategyType.BuyIronCondorPut:
                case OptionStrategyType.BuyIronCondorCall:
                case OptionStrategyType.SellIronCondorPut:
                case OptionStrategyType.SellIronCondorCall:
                    optionStrategyBuilder = new IronCondorStrategyBuilder();
                    break;
                case OptionStrategyType.BuyCondorPut:
                case OptionStrategyType.SellCondorPut:
                case OptionStrategyType.BuyCondorCall:
                case OptionStrategyType.SellCondorCall:
                    optionStrategyBuilder = new CondorStrategyBuilder();
                    break;
                // Vertical spreads are the one family split by side: puts use the put-spread
                // builder and calls use the call-spread builder.
                case OptionStrategyType.BuyVerticalPut:
                case OptionStrategyType.SellVerticalPut:
                    optionStrategyBuilder = new PutSpreadStrategyBuilder();
                    break;
                case OptionStrategyType.BuyCalendarCall:
                case OptionStrategyType.SellCalendarCall:
                case OptionStrategyType.BuyCalendarPut:
                case OptionStrategyType.SellCalendarPut:
                    optionStrategyBuilder = new CalendarStrategyBuilder();
                    break;
                case OptionStrategyType.BuyIronButterflyPut:
                case OptionStrategyType.BuyIronButterflyCall:
                case OptionStrategyType.SellIronButterflyPut:
                case OptionStrategyType.SellIronButterflyCall:
                    optionStrategyBuilder = new IronButterflyStrategyBuilder();
                    break;
                case OptionStrategyType.BuyStranglePut:
                case OptionStrategyType.BuyStrangleCall:
                case OptionStrategyType.SellStranglePut:
                case OptionStrategyType.SellStrangleCall:
                    optionStrategyBuilder = new StrangleStrategyBuilder();
                    break;
                case OptionStrategyType.BuyVerticalCall:
                case OptionStrategyType.SellVerticalCall:
                    optionStrategyBuilder = new CallSpreadStrategyBuilder();
                    break;
                case OptionStrategyType.BuyButterflyPut:
                case OptionStrategyType.SellButterflyPut:
                case OptionStrategyType.BuyButterflyCall:
                case OptionStrategyType.SellButterflyCall:
                    optionStrategyBuilder = new ButterflyStrategyBuilder();
                    break;
                default:
                    // Any type not listed above throws, including the covered-call and married-put
                    // types, which only the stock-leg overload accepts.
                    throw new ArgumentOutOfRangeException(nameof(optionStrategyType), optionStrategyType, null);
            }

            // Passed by ref so the builder may assign a new collection instance, not just add
            // legs.
            optionStrategyBuilder.Build(optionStrategyType, optionContractsList, ref optionLegsCollection);
        }

        /// <summary>
        /// Overload for strategies with a stock leg; equityLeg and l1Quote are passed by ref so the
        /// builder can set them as well.
        /// </summary>
        public void ActivateStrategy(OptionStrategyType optionStrategyType, IEnumerable<OptionSymbolData> optionContractsList, 
            ref ObservableCollection<ComplexOrder> optionLegsCollection, ref ComplexLegData equityLeg, ref L1Quote l1Quote)
        {
            ActiveStrategy = optionStrategyType;

            OptionStrategyBuilderWithStockLeg optionStrategyBuilder;
            switch (optionStrategyType)
            {
                case OptionStrategyType.SellCoveredCall:
                case OptionStrategyType.BuyCoveredCall:
                    optionStrategyBuilder = new CoveredCallStrategyBuilder();
                    break;
                case OptionStrategyType.SellMarriedPut:
                case OptionStrategyType.BuyMarriedPut:
                    optionStrategyBuilder = new MarriedPutStrategyBuilder();
                    break;
                default:
                    // Every option-only strategy type lands here and throws; those types belong to
                    // the other overload.
                    throw new ArgumentOutOfRangeException(nameof(optionStrategyType), optionStrategyType, null);
            }

            optionStrategyBuilder.Build(optionStrategyType, optionContractsList, ref optionLegsCollection, ref equityLeg, ref l1Quote);
        }

    }
}
