/*
 * Shows a live stream of position trail records in a grid and keeps its display formats in step
 * with user settings. The constructor loads the continuous position-trail query, builds a currency
 * format string and a time-offset expression, and hooks the settings objects so both are rebuilt
 * when those settings change. OnParameterChanged connects to the provider's cache and copies its
 * adds and removes into SourceList on the dispatcher thread. Closing undoes all of this: it drops
 * both subscriptions, clears the list, unsubscribes the query at the provider and unhooks the
 * settings handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.UI.Data;
using Client.UI.Managers;
using Client.UI.Settings;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DynamicData;
using Client.Communication;
using NLog;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class PositionAuditTrailViewModel
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");
        /// <summary>
        /// Bound collection filled only from the dispatcher-thread subscription in
        /// OnParameterChanged; it is never replaced, so the binding keeps one instance.
        /// </summary>
        public ObservableCollection<PositionTrail> SourceList { get; set; } = new ObservableCollection<PositionTrail>();

        #region PROPERTIES
        /// <summary>
        /// Under the DevExpress POCO convention, a change to this virtual property calls
        /// OnParameterChanged; Closing later reads its QueryType to build the unsubscribe request.
        /// </summary>
        public virtual QueryRequest Parameter { get; set; }
        public virtual string CurrencyFormat { get; set; }

        /// <summary>
        /// Last connection state reported by the provider, stored as the enum's integer value.
        /// </summary>
        public virtual int ConnectionState { get; set; }

        public virtual PositionWindowSettings PositionWindowSettings { get; set; }
        public virtual GeneralSettings GeneralSettingsWindowSettings { get; set; }
        /// <summary>
        /// Grid expression that shifts the UTC TransactTime by the selected time zone's offset;
        /// built by UpdateTransactTimeExpression.
        /// </summary>
        public virtual string TransactTimeExpression { get; set; }
        #endregion

        #region VARIABLES
        /// <summary>
        /// Both subscriptions are created in OnParameterChanged and disposed in Closing.
        /// </summary>
        private IDisposable gridDataSubscription;
        private IDisposable connectionStateSubscription;
        #endregion

        #region COMMANDS

        /// <summary>
        /// Manually defined since DX Creates the property when the View is loaded which might be queued behind other
        /// UI thread proccesses and sometimes stale messages are already queued to arrive before the Onload
        /// </summary>
        public void Onload()
        { }
        #endregion

        #region CONSTRUCTORS

        public PositionAuditTrailViewModel()
        {
            _logger.Info("{Class} : {Method}, Loading Position Audit Trail View Window.", nameof(PositionAuditTrailViewModel), nameof(PositionAuditTrailViewModel));
            Parameter = QueryGenerator.Instance.GetContinousQueryRequest(QueryType.PositionTrails);
            PositionWindowSettings = Managers.Settings.Instance.PositionWindowSettings;
            GeneralSettingsWindowSettings = Managers.Settings.Instance.GeneralSettings;
            // The culture is fixed to en-US, so group sizes, separators, symbol and sign patterns
            // come from that culture whatever the user's locale; only the decimal count comes from
            // settings.
            var culture = CultureInfo.CreateSpecificCulture("en-US");
            this.CurrencyFormat = generateCurrencyFormat(this.PositionWindowSettings.Textformat.CurrencyFormat, culture);
            // These handlers are attached to long-lived settings objects; Closing must detach them
            // or those objects keep this view model reachable.
            this.PositionWindowSettings.Textformat.PropertyChanged += OnPositionWindowSettings_TextFormat_PropertyChanged;
            this.GeneralSettingsWindowSettings.PropertyChanged += OnGeneralSettingsWindowSettings_PropertyChanged;
            UpdateTransactTimeExpression();
        }
        #endregion CONSTRUCTORS

        private void OnGeneralSettingsWindowSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty property name means every property may have changed, so it triggers the
            // same rebuild as a TimeZone change.
            switch (e.PropertyName)
            {
                case nameof(GeneralSettings.TimeZone):
                case "":
                    {
                        UpdateTransactTimeExpression();
                        break;
                    }
            }
        }
        /// <summary>
        /// Example: for a zone at UTC-5 the result is AddHours([TransactTime], -5); a half-hour
        /// zone gives a value such as 5.5, printed with the invariant culture so the decimal point
        /// is always a dot. The offset is the one in force at the moment of the call, so a
        /// daylight-saving change appears only after the next rebuild.
        /// </summary>
        private void UpdateTransactTimeExpression()
        {
            var selectedTimeZone = Managers.Settings.Instance.GeneralSettings.TimeZone;

            TimeZoneInfo tz;
            // An unset time zone or one missing from the lookup falls back to the machine's local
            // zone; a lookup entry without a TimeZoneInfo value falls back to UTC.
            if (string.IsNullOrEmpty(selectedTimeZone) || !StaticData.Instance.CmbTimeZones.Contains(selectedTimeZone))
                tz = TimeZoneInfo.Local;
            else
                tz = ((ExpandoObject)StaticData.Instance.CmbTimeZones[selectedTimeZone]).GetValueOrDefault("TimeZoneInfo", TimeZoneInfo.Utc);

            //The TransactTime was converted to UTC in TransactTimePatchConverter to ensure correct sorting,
            //Converting it back to the selected TimeZone other wise TransactTime displayed in Client.UI and Report Exporter will not match 
            this.TransactTimeExpression = $"AddHours([TransactTime], {tz.GetUtcOffset(DateTime.UtcNow).TotalHours.ToString(CultureInfo.InvariantCulture)})";
        }

        /// <summary>
        /// Any text-format property change rebuilds the whole currency format, with the same fixed
        /// culture as the constructor.
        /// </summary>
        private void OnPositionWindowSettings_TextFormat_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var culture = CultureInfo.CreateSpecificCulture("en-US");
            this.CurrencyFormat = generateCurrencyFormat(this.PositionWindowSettings.Textformat.CurrencyFormat, culture);
        }

        public void Closing()
        {
            _logger.Info("{Class} : {Method}, Shutting down the Position window.", nameof(PositionAuditTrailViewModel), nameof(Closing));
            // The subscriptions are disposed before the list is cleared, so the stream stops
            // feeding SourceList before it is emptied.
            gridDataSubscription?.Dispose();
            connectionStateSubscription?.Dispose();
            SourceList.Clear();
            // The unsubscribe request is built from the same query type as the subscription, with
            // an empty string as the second argument.
            QueryRequest override_unsubscribeQueryRequest = QueryGenerator.Instance.GetUnsubscribeQueryRequest((QueryType)Parameter.QueryType, "");
            IStreamableDataProvider<QueryDetail> dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(override_unsubscribeQueryRequest.Provider);
            // If no provider is registered under that name, nothing is unsubscribed.
            if (dataProvider != null)
            {
                dataProvider.UnSubscribe(override_unsubscribeQueryRequest.QueryObject);
            }
            this.PositionWindowSettings.Textformat.PropertyChanged -= OnPositionWindowSettings_TextFormat_PropertyChanged;
            this.GeneralSettingsWindowSettings.PropertyChanged -= OnGeneralSettingsWindowSettings_PropertyChanged;
        }

        protected virtual void OnParameterChanged()
        {
            try
            {
                _logger.Info("{Class} : {Method}, Fetching data from the provider.", nameof(PositionAuditTrailViewModel), nameof(OnParameterChanged));
                // The provider is looked up by the name carried in Parameter.
                var dataProvider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider<QueryDetail>>(Parameter.Provider);

                // Connection states are marshalled to the dispatcher because the bound property is
                // read by the UI.
                connectionStateSubscription = dataProvider.ConnectionState
                                                              .ObserveOnDispatcher()
                                                              .Subscribe(x =>
                                                              {
                                                                  ConnectionState = (int)x;
                                                              });

                if (dataProvider != null)
                {

                    // Only Add and Remove changes pass; updates and refreshes to an existing key
                    // are dropped, so a changed trail keeps its old row. DisposeMany disposes
                    // items that implement IDisposable when they leave the cache.
                    var trailCache = dataProvider
                                        .GetData<IObservableCache<PositionTrail, string>>(Parameter.QueryObject)
                                        .Connect()
                                        .WhereReasonsAre(ChangeReason.Add, ChangeReason.Remove)
                                        .DisposeMany();

                    // ObserveOnDispatcher is needed because the ObservableCollection must be
                    // changed on the UI thread that owns its bindings.
                    gridDataSubscription = trailCache.ObserveOnDispatcher()
                                                .Subscribe(updates =>
                                                {
                                                    foreach (Change<PositionTrail, string> change in updates)
                                                    {
                                                        switch (change.Reason)
                                                        {
                                                            case ChangeReason.Add:
                                                                SourceList.Add(change.Current);
                                                                break;
                                                            case ChangeReason.Remove:
                                                                // Remove finds the row by PositionTrail equality; if
                                                                // none matches, nothing is removed.
                                                                SourceList.Remove(change.Current);
                                                                break;
                                                        }
                                                    }
                                                });
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting is logged and swallowed, leaving the grid empty.
                _logger.Error(ex, ex.Message); 
            }

            
        }


        #region FORMAT CURRENCY
        /// <summary>
        /// Builds a .NET custom numeric format "positive;negative". Group part: one separator plus
        /// N '#' per entry in CurrencyGroupSizes; en-US has [3], giving "#,###". The second
        /// character of currencyFormat is the decimal count, e.g. "C2" gives 2 and appends "0.00",
        /// so "#,###0.00"; a non-digit or 0 there adds no decimals, and a string shorter than two
        /// characters throws. Positive pattern 0 then yields "$#,###0.00".
        /// </summary>
        public string generateCurrencyFormat(string currencyFormat, CultureInfo culture)
        {
            string format = "#";
            for (int i = 0; i < culture.NumberFormat.CurrencyGroupSizes.Length; i++)
            {
                format += culture.NumberFormat.NumberGroupSeparator;
                for (int w = 0; w < culture.NumberFormat.CurrencyGroupSizes[i]; w++)
                {
                    format += "#";
                }
            }
            int decimals;
            if (Int32.TryParse(currencyFormat[1].ToString(), out decimals))
            {
                if (decimals > 0)
                {
                    format = format + "0" + culture.NumberFormat.CurrencyDecimalSeparator;
                    for (int x = 0; x < decimals; x++)
                    {
                        format += "0";
                    }
                }
            }

            var currPositiveFormat = GetPositiveFormat(culture.NumberFormat.CurrencyPositivePattern, culture.NumberFormat.CurrencySymbol, format);
            var currNegativeFormat = GetNegativeFormat(culture.NumberFormat.CurrencyNegativePattern, culture.NumberFormat.NegativeSign, culture.NumberFormat.CurrencySymbol, format);
            string combined_format = currPositiveFormat + ";" + currNegativeFormat;
            return combined_format;
        }

        /// <summary>
        /// Maps NumberFormatInfo.CurrencyPositivePattern values 0 to 3 to symbol placement; any
        /// other value returns null.
        /// </summary>
        public static string GetPositiveFormat(int pattern, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                case 0:
                    return currSym + numberFormat; //$n
                case 1:
                    return numberFormat + currSym; //n$
                case 2:
                    return currSym + " " + numberFormat; //$ n
                case 3:
                    return numberFormat + " " + currSym; //n $
                default:
                    return null;

            }
        }

        /// <summary>
        /// Maps CurrencyNegativePattern values 0 to 15, placing the sign or parentheses around
        /// number and symbol; e.g. pattern 1 with "#,###0.00" gives "-$#,###0.00". Any other value
        /// returns null, which concatenates as empty after the ';'.
        /// </summary>
        public static string GetNegativeFormat(int pattern, string negsign, string currSym, string numberFormat)
        {
            switch (pattern)
            {
                case 0:
                    return "(" + currSym + numberFormat + ")"; //($n)
                case 1:
                    return negsign + currSym + numberFormat; //-$n
                case 2:
                    return currSym + negsign + numberFormat; //$-n
                case 3:
                    return currSym + numberFormat + negsign; //$n-
                case 4:
                    return "(" + numberFormat + currSym + ")"; //(n$)
                case 5:
                    return negsign + numberFormat + currSym; //-n$
                case 6:
                    return numberFormat + negsign + currSym; //n-$
                case 7:
                    return numberFormat + currSym + negsign; //n$-
                case 8:
                    return negsign + numberFormat + " " + currSym;//-n $
                case 9:
                    return negsign + currSym + " " + numberFormat;//-$ n
                case 10:
                    return numberFormat + " " + currSym + negsign; //n $-
                case 11:
                    return currSym + " " + numberFormat + negsign; // $ n-
                case 12:
                    return currSym + " " + negsign + numberFormat; // $ -n
                case 13:
                    return numberFormat + negsign + " " + currSym; //n- $
                case 14:
                    return "(" + currSym + " " + numberFormat + ")"; // ($ n)
                case 15:
                    return "(" + numberFormat + " " + currSym + ")"; // (n $)
                default:
                    return null;
            }
        }
        #endregion

    }

}
