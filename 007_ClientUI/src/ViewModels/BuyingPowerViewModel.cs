/*
 * Streams net limit summaries into an observable collection for a buying power grid and builds a
 * currency format for it. The constructor builds that format from the en-US culture. It then takes
 * a continuous NetLimitSummary query, finds the provider the query names, and subscribes to that
 * provider's connection state and data cache. Added and removed items are applied to Data on the
 * dispatcher thread. When the dispatcher shuts down, an unsubscribe query goes to the provider and
 * the data subscription is disposed.
 */
using Client.Communication;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.UI.Data;
using DevExpress.Mvvm.DataAnnotations;
using DynamicData;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;
using System.Globalization;
using System.Reactive.Subjects;
using Client.Providers.Interfaces;
using Client.Global.Extensions;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class BuyingPowerViewModel
    {
        private readonly ILogger _logger                    = LogManager.GetLogger("ClientUILogger");

        private IDisposable gridDataSubscription;
        private IDisposable connectionStateSubscription;

        public virtual object Parameter { get; set; }

        public virtual int ConnectionState { get; set; }

        public virtual string CurrencyFormat { get; set; }

        public ObservableCollection<NetLimitSummary> Data { get; set; } = new ObservableCollection<NetLimitSummary>();

        public BuyingPowerViewModel()
        {

            // Registered before loading, so the stream is unsubscribed when this thread's
            // dispatcher shuts down.
            Dispatcher.CurrentDispatcher.ShutdownStarted += CurrentDispatcher_ShutdownStarted;
            CultureInfo ci = CultureInfo.CreateSpecificCulture("en-US");
            // The culture is fixed to en-US, so the format does not follow the user's culture;
            // "c2" asks for two decimals.
            CurrencyFormat = generateCurrencyFormat("c2", ci);
            LoadBuyingPowerData();
        }

        /// <summary>
        /// For en-US with "c2": CurrencyGroupSizes is {3}, giving "#,###". The 2 appends "0." and
        /// "00", giving "#,###0.00". Positive pattern 0 yields "$#,###0.00", and the negative
        /// section follows after ";", for example "($#,###0.00)" with negative pattern 0.
        /// </summary>
        public string generateCurrencyFormat(string currencyFormat, System.Globalization.CultureInfo culture)
        {
            string currencyDecFormat = "#";
            int nDecimals;
            string decChar, numberFormat;
            for (int x = 0; x < culture.NumberFormat.CurrencyGroupSizes.Length; x++)
            {
                currencyDecFormat += culture.NumberFormat.NumberGroupSeparator;
                for (int y = 0; y < culture.NumberFormat.CurrencyGroupSizes[x]; y++)
                {
                    currencyDecFormat += "#";
                }
            }
            // The second character of currencyFormat is the decimal count, so the string needs at
            // least two characters; a non-digit or zero adds no decimal part.
            if (int.TryParse(currencyFormat[1].ToString(), out nDecimals) && nDecimals > 0)
            {
                currencyDecFormat += "0" + culture.NumberFormat.CurrencyDecimalSeparator;
                for (int p = 0; p < nDecimals; p++)
                {
                    currencyDecFormat += "0";
                }
            }
            decChar = GetPositiveFormat(culture.NumberFormat.CurrencyPositivePattern,
                culture.NumberFormat.CurrencySymbol, currencyDecFormat);
            numberFormat = GetNegativeFormat(culture.NumberFormat.CurrencyNegativePattern,
                culture.NumberFormat.NegativeSign, culture.NumberFormat.CurrencySymbol, currencyDecFormat);
            currencyDecFormat = decChar + ";" + numberFormat;
            return currencyDecFormat;
        }

        /// <summary>
        /// Places the symbol for the .NET positive currency patterns 0 to 3; any other pattern
        /// gives null, which adds nothing when concatenated.
        /// </summary>
        public static string GetPositiveFormat(int pattern, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                case 0:
                    return (currSym + numberFormat);
                case 1:
                    return (numberFormat + currSym);
                case 2:
                    return (currSym + " " + numberFormat);
                case 3:
                    return (numberFormat + " " + currSym);
            }
            return null;
        }

        /// <summary>
        /// Follows the .NET negative currency patterns 0 to 15, using parentheses or the given
        /// negative sign; other values give null.
        /// </summary>
        public static string GetNegativeFormat(int pattern, string negsign, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                case 0:
                    return "(" + currSym + numberFormat + ")";

                case 1:
                    return negsign + currSym + numberFormat;

                case 2:
                    return currSym + negsign + numberFormat;

                case 3:
                    return (currSym + numberFormat + negsign);

                case 4:
                    return ("(" + numberFormat + currSym + ")");

                case 5:
                    return (negsign + numberFormat + currSym);

                case 6:
                    return (numberFormat + negsign + currSym);

                case 7:
                    return (numberFormat + currSym + negsign);

                case 8:
                    return (negsign + numberFormat + " " + currSym);

                case 9:
                    return (negsign + currSym + " " + numberFormat);

                case 10:
                    return (numberFormat + " " + currSym + negsign);

                case 11:
                    return (currSym + " " + numberFormat + negsign);

                case 12:
                    return (currSym + " " + negsign + numberFormat);

                case 13:
                    return (numberFormat + negsign + " " + currSym);

                case 14:
                    return ("(" + currSym + " " + numberFormat + ")");

                case 15:
                    return ("(" + numberFormat + " " + currSym + ")");
            }
            return null;
        }

        private void LoadBuyingPowerData()
        {
            try
            {
                // The query is an ExpandoObject that names the provider and carries the
                // QueryObject; if it is not an ExpandoObject, nothing is subscribed and Data stays
                // empty.
                Parameter = QueryGenerator.Instance.GetContinousQuery(QueryType.NetLimitSummary, false);

                if (Parameter is ExpandoObject)
                {
                    ExpandoObject prmQueryData = Parameter as ExpandoObject;
                    var prvdr = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>(prmQueryData.GetValueOrDefault<string>("Provider"));
                    // Connection state changes are moved to the dispatcher and stored as an int
                    // for binding.
                    connectionStateSubscription = (prvdr as IStreamableDataProvider<ExpandoObject>).ConnectionState.ObserveOnDispatcher().Subscribe(x => ConnectionState = (int)x);

                    if (prvdr != null)
                    {
                        // Only Add and Remove changes pass, so an update to an existing key is not
                        // reflected in Data. Both are applied on the dispatcher because Data is
                        // bound to the UI.
                        gridDataSubscription = (prvdr as IDataProvider<ExpandoObject>).GetData<IObservableCache<NetLimitSummary, string>>((Parameter as System.Collections.Generic.IDictionary<string, object>)["QueryObject"] as System.Dynamic.ExpandoObject).Connect().WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove).ObserveOnDispatcher().Subscribe(updates =>
                        {
                            foreach (var symbl in updates)
                            {
                                switch (symbl.Reason)
                                {
                                    case ChangeReason.Add:
                                        Data.Add(symbl.Current);
                                        break;
                                    case ChangeReason.Remove:
                                        // Removal finds the item by equality with the instance the
                                        // cache reports as removed.
                                        Data.Remove(symbl.Current);
                                        break;
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in lookup or subscription are logged, and Data keeps whatever was
                // loaded so far.
                _logger.Error(ex, ex.Message);
            }
        }

        private void CurrentDispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            if (Parameter is ExpandoObject)
            {
                // The unsubscribe query is built from the QueryType stored in the subscribe query,
                // so it targets the same stream.
                var unSubQuery = QueryGenerator.Instance.GetUnsubscribeQuery((Parameter as ExpandoObject).GetValue<QueryType>("QueryType"));
                var prvdr = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>(unSubQuery.GetValueOrDefault<string>("Provider"));
                if (prvdr != null)
                    (prvdr as IStreamableDataProvider<ExpandoObject>).UnSubscribe(unSubQuery.GetValueOrDefault<ExpandoObject>("QueryObject"));
            }

            
            // Disposing stops further dispatcher callbacks from changing Data.
            gridDataSubscription?.Dispose();
        }
    }
}
