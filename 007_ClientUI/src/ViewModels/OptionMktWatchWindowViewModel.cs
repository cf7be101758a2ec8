/*
 * Creates the inner options market-watch view model when the Loaded command runs, and routes state
 * saving and restoring through it once it exists. Dispose disposes the child view models,
 * unsubscribes the inner model's current quote symbol, and then disposes and clears it.
 */
using System.ComponentModel;
using Client.UI.Interfaces;
using DevExpress.Mvvm.CodeGenerators;
using System;
using System.Dynamic;

namespace Client.UI.ViewModels
{
    [GenerateViewModel]
    public partial class OptionMktWatchWindowViewModel: StateAwareViewModel, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until Loaded runs, so every member below checks it before use.
        /// </summary>
        [GenerateProperty]
        private OptionsMarketWatchViewModel _optionsMarketWatchViewModel;

        public OptionMktWatchWindowViewModel()
        {
            Name = nameof(OptionMktWatchWindowViewModel);
        }

        [GenerateCommand]
        public void Loaded()
        {
            OptionsMarketWatchViewModel = new OptionsMarketWatchViewModel();
        }

        public override ExpandoObject GetState()
        {
            // Once the inner model exists, its state replaces the base state rather than being
            // merged with it.
            return OptionsMarketWatchViewModel is not null
                ? OptionsMarketWatchViewModel.GetState()
                : (ExpandoObject)base.GetState();
        }

        public override void SetState(ExpandoObject state)
        {
            // Base state is applied first, and the same whole state object is then handed to the
            // inner model.
            base.SetState(state);

            if (OptionsMarketWatchViewModel is not null)
            {
                OptionsMarketWatchViewModel.SetState(state);
            }
        }

        public void Dispose()
        {
            ChildList.ForEach(childVm =>
            {
                if (childVm is IDisposable disposableChildVm)
                {
                    disposableChildVm.Dispose();
                }
            });

            if (OptionsMarketWatchViewModel is not null)
            {
                if (OptionsMarketWatchViewModel.QuoteInfo is not null)
                {
                    // Unsubscribes before disposing, and only when a quote is present.
                    OptionsMarketWatchViewModel.UnSubscribeData(OptionsMarketWatchViewModel.QuoteInfo.Symbol);
                }

                OptionsMarketWatchViewModel.Dispose();
                // Clearing the field makes a repeated Dispose skip this block.
                OptionsMarketWatchViewModel = null;
            }
        }
    }
}
