/*
 * Binds a collection to a live orders feed. When the view passes a provider ID as its parameter,
 * the view model looks that provider up, asks it through QueryData for a continuous query, and
 * mirrors the additions and removals of the returned cache into Data on the UI dispatcher.
 */
using Client.Communication;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Managers;
using DevExpress.Mvvm;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;

namespace Client.UI.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        private IDataProvider OpenOrderDataProvider;
        public DelegateCommand DelegateCommand1 { get; private set; }
        public DelegateCommand DelegateCommand2 { get; private set; }
        public ObservableCollection<ExpandoObject> Data { get; set; } = new ObservableCollection<ExpandoObject>();
        public ObservableCollection<ExpandoObject> Data2 { get; set; } = new ObservableCollection<ExpandoObject>();

        public MainViewModel()
        {
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
            
            // Only a string parameter is treated as a provider ID. Any other type, or an ID with
            // no registered provider, leaves Data empty.
            if (Parameter is string dataProviderID)
            {
                var dataProvider = GlobalProvider.Instance.GetProvider<IDataProvider>(dataProviderID);

                if (dataProvider != null)
                {
                    // "Q100" is not "Q2", so QueryData picks the Orders query. Only Add and Remove
                    // changes pass the filter, so an update to an item already in the cache is not
                    // copied into Data. ObserveOnDispatcher moves the collection changes onto the
                    // UI thread.
                    QueryData(dataProvider, "Q100").Connect().WhereReasonsAre(DynamicData.ChangeReason.Add, DynamicData.ChangeReason.Remove).ObserveOnDispatcher().Subscribe(updates =>
                        {
                            foreach (var update in updates)
                            {
                                switch (update.Reason)
                                {
                                    case DynamicData.ChangeReason.Add:
                                        Data.Add(update.Current);
                                        break;
                                    case DynamicData.ChangeReason.Remove:
                                        Data.Remove(update.Current);
                                        break;
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Packs the request as an ExpandoObject with QueryKey, Query, Cache and RequestType. Only
        /// the exact key "Q2" selects executions, and every other key falls back to orders. The
        /// explicit cast throws if the provider does not implement
        /// IDataProvider&lt;ExpandoObject&gt;.
        /// </summary>
        static IObservableCache<ExpandoObject, string> QueryData(IDataProvider dataProvider, string query)
        {
            dynamic expando = new ExpandoObject();
            expando.QueryKey = query;
            if(query == "Q2")
            {
                expando.Query = "SELECT * FROM \"Executions\".\"EXECUTION\"";
                expando.Cache = "Executions";
            }
            else
            {
                expando.Query = "SELECT * FROM \"Orders\".\"ORDER\"";
                expando.Cache = "Orders";
            }
            expando.RequestType = (int)Client.UI.Data.RequestType.Continuos;
            return ((IDataProvider<ExpandoObject>)dataProvider).GetData<IObservableCache<ExpandoObject, string>>(expando);
        }
    }
}
