/*
 * Loads the client's reference data into one shared object and exposes it as bindable lists,
 * per-account and per-booth lookups, chosen defaults and a few plain settings. LoadAllData fires
 * one-time queries through LoadData, which resolves a data provider, takes the first change set
 * from its cache and hands each change to a processor built by GetProcessTraderBasedSettings or
 * GetProcessAccountBasedSettings. Those processors fill the private keyed collections and call
 * UpdateDefault for rows flagged IsDefault. Dependent loads are chained: account sides wait for
 * sides, booth queries wait for accounts, destinations wait for account relations, and SELVATRO
 * relations wait for both batches. Destination rows are then enriched from CmbDestinations and
 * split by their type flags into the dictionaries that GetAccountBasedDestinations reads;
 * ETBHTBSymbolList alone stays subscribed to a continuous query afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DynamicData;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.Global.HelperObjects;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.Interfaces;
using System.Reactive.Linq;
using System.Windows.Media;
using System.Timers;
using NLog;

namespace Client.UI.Data
{
    /// <summary>
    /// Most public collection properties have private setters and are assigned only in the
    /// constructor, over the private fields that the load code fills. Consumers read through these
    /// properties, and only this class adds or removes items.
    /// </summary>
    public class StaticData : BindableBase
    {
        /// <summary>
        /// Command and permission names of the position actions.
        /// </summary>
        public const string AddPosition = nameof(AddPosition), UpdatePosition = nameof(UpdatePosition), DeletePosition = nameof(DeletePosition);
        private ExpandoObject aggrementsAccepted;
        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        #region Singleton Instance
        /// <summary>
        /// Lazily created singleton. The constructor is private, so Instance is the only way to get
        /// an object.
        /// </summary>
        private static StaticData staticData = null;
        private static readonly object _lock = new Object();
        public static StaticData Instance
        {
            get
            {
                // Double-checked locking. The outer test skips the lock once the instance exists.
                // The inner test stops a thread that was waiting on the lock from creating a
                // second instance.
                if (staticData == null)
                {
                    lock (_lock)
                    {
                        if (staticData == null)
                        {
                            staticData = new StaticData();
                        }
                    }
                }
                return staticData;
            }
        }
        #endregion

        #region Live Data
        /// <summary>
        /// Most single-list collections key each row by its "Value" field, so a lookup such as
        /// cmbSides[id] elsewhere needs an id equal to some row's Value.
        /// </summary>
        private ObservableKeyedCollection<string, ExpandoObject> cmbSides = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbAccounts = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbCustomerOrFirm = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbCoveredOrUncovered = new(x => x.GetValue<string>("Value"));
        /// <summary>
        /// Keyed by Account and RecordID joined with an underscore. For example, Account ACC1 and
        /// RecordID 7 give the key "ACC1_7", so one record can appear once per account.
        /// </summary>
        private ObservableKeyedCollection<string, ExpandoObject> cmbSelvatroAccountRelationWith = new(x => (x.GetValue<string>("Account") + "_" + x.GetValue<string>("RecordID")));
        private ObservableKeyedCollection<string, ExpandoObject> cmbSelvatro = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbDestinations = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbCommission = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbOrderTypes = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbOptionOrderTypes = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbTIF = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbLocateTIF = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbExecInst = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> cmbPutCall = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> marketTopPerformanceCategories = new(x => x.GetValue<string>("Value"));
        private ObservableKeyedCollection<string, ExpandoObject> marketTopPerformanceExchanges = new(x => x.GetValue<string>("Value"));
        /// <summary>
        /// Permission objects are keyed by their Name rather than by a Value field.
        /// </summary>
        private ObservableKeyedCollection<string, Permission> traderPermission = new(x => x.Name);
        private ObservableKeyedCollection<string, ExpandoObject> cmbTimeZones = new(x => x.GetValue<string>("Value"));

        // Account Based
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbAccountSides = new();
        #endregion

        #region Properties
        /// <summary>
        /// Each public property stores its value through BindableBase GetValue/SetValue under the
        /// property's own name, so assigning it raises PropertyChanged.
        /// </summary>
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbAccounts
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbCustomerOrFirm
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbCoveredOrUncovered
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbSelvatroAccountRelationWith
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbSelvatro
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Set by UpdateDefault when an Account row arrives with IsDefault true. If several rows
        /// carry the flag, the last one processed wins.
        /// </summary>
        public ExpandoObject DefaultAccount
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbDestinations
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultDestination
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbTraders
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbCommission
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultCommision
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbOrderTypes
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbOptionOrderTypes
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultOrderType
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbTIF
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultTIF
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbOptionTIF
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultOptionTIF
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbSides
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> MarketTopPerformanceCategories
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultMarketTopPerformanceCategory
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> MarketTopPerformanceExchanges
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultMarketTopPerformanceExchange
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbLocateTIF
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }

        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbTimeZones
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// ReadOnlyDictionary is a live view of cmbAccountSides, so accounts added during loading
        /// appear here without reassigning the property. The inner collections themselves stay
        /// mutable.
        /// </summary>
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbAccountSides
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbExecInst
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbPutCall
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ExpandoObject DefaultExecInst
        {
            get => GetValue<ExpandoObject>();
            private set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Filled and kept current by the continuous subscription in LoadEtbHtbSymbolData. The
        /// constructor assigns it a collection keyed by BoothID and Symbol joined with an
        /// underscore.
        /// </summary>
        public ObservableKeyedCollection<string, ExpandoObject> ETBHTBSymbolList { get; set; }
        /// <summary>
        /// Booth rows are keyed by BoothID rather than Value.
        /// </summary>
        private ObservableKeyedCollection<string, ExpandoObject> cmbBoothList = new(x => x.GetValue<string>("BoothID"));
        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbBoothList
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyKeyedObservableCollection<string, Permission> TraderPermissions
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, Permission>>();
            private set
            {
                SetValue(value);
            }
        }
        private ObservableKeyedCollection<string, ExpandoObject> cmbOptionTIF = new(x => x.GetValue<string>("Value"));
        /// <summary>
        /// Account-to-destination relation rows, keyed by Account_RecordID like the SELVATRO
        /// relations. AddUpdateProperties later copies destination details onto them.
        /// </summary>
        private ObservableKeyedCollection<string, ExpandoObject> cmbDestinationsAccountRelationWith = new(x => (x.GetValue<string>("Account") + "_" + x.GetValue<string>("RecordID")));

        // Account Based
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbEquityDestinationsAccountRelationWith = new();
        /// <summary>
        /// Each of these per-account dictionaries maps an account to the relation rows whose
        /// destination-type flag matches. PopulateAccountDestinations fills them after loading, and
        /// GetAccountBasedDestinations reads them.
        /// </summary>
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbOptionsDestinationsAccountRelationWith = new();
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbComplexDestinationsAccountRelationWith = new();
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbFractionalDestinationsAccountRelationWith = new();

        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbDestinationsAccountRelationWith
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbEquityDestinationsAccountRelationWith
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbOptionsDestinationsAccountRelationWith
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbComplexDestinationsAccountRelationWith
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbFractionalDestinationsAccountRelationWith
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Booth destination rows keyed by BoothID_RecordID. The BoothDestinations query fills
        /// them, AddUpdateProperties enriches them, and they are then split into the per-booth
        /// dictionaries below.
        /// </summary>
        private ObservableKeyedCollection<string, ExpandoObject> cmbBoothDestinations = new(x => (x.GetValue<string>("BoothID") + "_" + x.GetValue<string>("RecordID")));

        public ReadOnlyKeyedObservableCollection<string, ExpandoObject> CmbBoothDestinations
        {
            get => GetValue<ReadOnlyKeyedObservableCollection<string, ExpandoObject>>();
            set
            {
                SetValue(value);
            }
        }

        // Account Based
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbEquityBoothDestinations = new();

        /// <summary>
        /// Per-booth dictionaries keyed by the row's BoothID, or the empty string when it is
        /// missing. PopulateBoothDestinations fills them, and GetAccountBasedDestinations uses them
        /// as the fallback when an account has no entry.
        /// </summary>
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbOptionsBoothDestinations = new();
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbComplexBoothDestinations = new();
        private Dictionary<string, ObservableKeyedCollection<string, ExpandoObject>> cmbFractionalBoothDestinations = new();


        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbEquityBoothDestinations
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbOptionsBoothDestinations
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbComplexBoothDestinations
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }
        public ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> CmbFractionalBoothDestinations
        {
            get => GetValue<ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>>();
            private set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Starts empty from the constructor and is filled by LoadStrikePxExpirySortCriteria during
        /// LoadAllData.
        /// </summary>
        public List<string> StrikePxExpirySortCriterias { get; internal set; }
        /// <summary>
        /// Taken from Constants.OrderStatusDescriptions when the instance is built, not loaded from
        /// the server.
        /// </summary>
        public Dictionary<string, string> OrderStatusDescriptions { get; internal set; }
        public List<string> CmbHistoryOptionTypes { get; internal set; }
        public int PageSize { get; set; } = 5000;
        public string BoothID { get; internal set; }
        public string Environment { get; internal set; }
        public string OriginatingUserDesc { get; internal set; }
        public string AllowedTraders { get; internal set; }

        public Package Package { get; internal set; }
        /// <summary>
        /// Setting this also recomputes MarketDataAggrementsAccepted from the "Market Data
        /// Agreement" entry. That entry is read as a list and each element is cast to string. A
        /// missing entry leaves the derived list null, and a non-string element makes the cast
        /// throw.
        /// </summary>
        public ExpandoObject AggrementsAccepted
        {
            get => aggrementsAccepted;
            set
            {
                aggrementsAccepted = value;
                MarketDataAggrementsAccepted = aggrementsAccepted.GetValueOrDefault<List<object>>("Market Data Agreement", null)?.Cast<string>().ToList();
            }
        }
        public List<string> MarketDataAggrementsAccepted { get; set; }
        public string JWTToken { get; internal set; }
        public double ClientLogoutTimePeriod { get; internal set; }
        /// <summary>
        /// Each read runs a new WMI query through GetComputerIdentifier; the value is not cached.
        /// </summary>
        public string ComputerIdentifierUserDesc
        {
            get
            {
                return GetComputerIdentifier();
            }
        }
        /// <summary>
        /// Copies Name, Value and the four destination-type flags from the matching CmbDestinations
        /// row onto a relation or booth-destination row. It is assigned in the constructor and
        /// applied after loading in LoadAllData.
        /// </summary>
        private Action<ExpandoObject> AddUpdateProperties;

        /// <summary>
        /// Distinct booths taken from the loaded accounts by LoadBooths. It is null until that
        /// runs, and the booth-filtered queries build their predicates from it.
        /// </summary>
        public List<string> BoothList { get; set; }

        /// <summary>
        /// Built by LoadLinkedColorPaletteCollection during LoadAllData.
        /// </summary>
        public PaletteCollection LinkedColorPaletteCollection { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Wraps each private collection before any load runs, so every collection property is
        /// non-null before LoadAllData fills anything.
        /// </summary>
        private StaticData()
        {
            this.CmbSides = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbSides);
            this.CmbAccounts = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbAccounts);
            this.CmbCustomerOrFirm = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbCustomerOrFirm);
            this.CmbCoveredOrUncovered = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbCoveredOrUncovered);
            this.CmbSelvatroAccountRelationWith = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbSelvatroAccountRelationWith);
            this.CmbSelvatro = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbSelvatro);
            this.CmbDestinations = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbDestinations);
            this.CmbCommission = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbCommission);
            this.CmbOrderTypes = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbOrderTypes);
            this.CmbOptionOrderTypes = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbOptionOrderTypes);
            this.CmbTIF = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbTIF);
            this.CmbLocateTIF = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbLocateTIF);
            this.CmbExecInst = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbExecInst);
            this.CmbPutCall = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbPutCall);
            this.MarketTopPerformanceCategories = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(marketTopPerformanceCategories);
            this.MarketTopPerformanceExchanges = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(marketTopPerformanceExchanges);
            this.TraderPermissions = new ReadOnlyKeyedObservableCollection<string, Permission>(traderPermission);
            this.CmbTimeZones = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbTimeZones);
            this.CmbAccountSides = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbAccountSides);
            this.CmbBoothList = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbBoothList);
            // Unlike the others, this list is exposed directly as a mutable collection with a
            // public setter, keyed by BoothID_Symbol.
            this.ETBHTBSymbolList = new ObservableKeyedCollection<string, ExpandoObject>(x => x.GetValue<string>("BoothID") + "_" + x.GetValue<string>("Symbol"));
            this.CmbOptionTIF = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbOptionTIF);
            this.CmbDestinationsAccountRelationWith = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbDestinationsAccountRelationWith);
            this.CmbEquityDestinationsAccountRelationWith = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbEquityDestinationsAccountRelationWith);
            this.CmbOptionsDestinationsAccountRelationWith = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbOptionsDestinationsAccountRelationWith);
            this.CmbComplexDestinationsAccountRelationWith = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbComplexDestinationsAccountRelationWith);
            this.CmbFractionalDestinationsAccountRelationWith = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbFractionalDestinationsAccountRelationWith);
            this.CmbBoothDestinations = new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(cmbBoothDestinations);
            this.CmbEquityBoothDestinations = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbEquityBoothDestinations);
            this.CmbOptionsBoothDestinations = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbOptionsBoothDestinations);
            this.CmbComplexBoothDestinations = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbComplexBoothDestinations);
            this.CmbFractionalBoothDestinations = new ReadOnlyDictionary<string, ObservableKeyedCollection<string, ExpandoObject>>(cmbFractionalBoothDestinations);
            this.StrikePxExpirySortCriterias = new List<string>();
            this.OrderStatusDescriptions = Constants.OrderStatusDescriptions;
            this.CmbHistoryOptionTypes = new List<string>() { "Equity", "Options" };

            this.AddUpdateProperties = new Action<ExpandoObject>((x) =>
            {
                try
                {
                    // Rows are matched by RecordID against CmbDestinations, which is keyed by
                    // Value, so a relation's RecordID must equal a destination's Value. Rows with
                    // no match are left untouched and get no ISEQUITY to ISFRACTIONAL flags, so
                    // PopulateAccountDestinations and PopulateBoothDestinations skip them.
                    if (this.CmbDestinations.Contains((x.GetValueOrDefault<string>("RecordID", null))))
                    {
                        x.AddOrUpdate("Name", this.CmbDestinations[(x.GetValueOrDefault<string>("RecordID", null))].GetValueOrDefault<string>("Name", null));
                        x.AddOrUpdate("Value", this.CmbDestinations[(x.GetValueOrDefault<string>("RecordID", null))].GetValueOrDefault<string>("Value", null));
                        // The flags are stored under the upper-case names ISEQUITY, ISOPTIONS,
                        // ISCOMPLEX and ISFRACTIONAL. The populate methods read these names, not
                        // the destination's own IsEquityDestination-style fields.
                        x.AddOrUpdate("ISEQUITY", this.CmbDestinations[(x.GetValueOrDefault<string>("RecordID", null))].GetValueOrDefault<bool>("IsEquityDestination", false));
                        x.AddOrUpdate("ISOPTIONS", this.CmbDestinations[(x.GetValueOrDefault<string>("RecordID", null))].GetValueOrDefault<bool>("IsOptionsDestination", false));
                        x.AddOrUpdate("ISCOMPLEX", this.CmbDestinations[(x.GetValueOrDefault<string>("RecordID", null))].GetValueOrDefault<bool>("IsComplexDestination", false));
                        x.AddOrUpdate("ISFRACTIONAL", this.CmbDestinations[(x.GetValueOrDefault<string>("RecordID", null))].GetValueOrDefault<bool>("IsFractionalDestination", false));
                    }

                }
                catch (Exception ex)
                {
                    // A failure on one row is logged and swallowed, so the ForEach in LoadAllData
                    // carries on with the remaining rows.
                    _logger.Error(
                            "{Class} : {Method}, Loading Static Data.", "StaticData", ex.ToString());
                }
                return;
            });
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the computer identifier through WMISystemParams, using the query object and
        /// property constants that class defines.
        /// </summary>
        private string GetComputerIdentifier()
        {
            var wmiQuery = new WMISystemParams();
            return wmiQuery.GetSystemParameterValue(WMISystemParams.COMPUTER_IDENTIFIER_QUERY_OBJECT, WMISystemParams.COMPUTER_IDENTIFIER_QUERY_OBJECT_PROPERTY);
        }

        /// <summary>
        /// Doubles each single quote so the values can sit inside quoted literals in query
        /// predicates; for example, a'b becomes a''b. Null elements stay null, and a null input
        /// sequence makes Select throw ArgumentNullException.
        /// </summary>
        private static IEnumerable<string> EscapeQuotes(IEnumerable<string> values)
        {
            return values.Select(v => v?.Replace("'", "''"));
        }

        /// <summary>
        /// Builds a processor for a flat collection. Add changes are converted and appended, and
        /// Remove changes are converted again and removed. Update and other reasons are ignored, so
        /// a changed row keeps its earlier value here.
        /// </summary>
        private Action<QueryType, Change<ExpandoObject, string>> GetProcessTraderBasedSettings<T>(ICollection<T> DataObj, Func<ExpandoObject, T> convertor)
        {
            return (_query, update) =>
            {
                IDictionary<string, object> currentDictionary = update.Current;
                switch (update.Reason)
                {
                    case ChangeReason.Add:
                        // Rows with IsDisabled true are never added. The direct bool cast throws
                        // if the field holds anything but a boxed bool, and LoadData's catch then
                        // reports the whole load as failed.
                        if (currentDictionary.ContainsKey("IsDisabled") && ((bool)(currentDictionary["IsDisabled"]))) { break; }
                        T currentValue = convertor(update.Current);
                        // A converter may return null to drop a row, as the SELVATRO relation
                        // converter does for records that are not loaded.
                        if (currentValue == null)
                            break;
                        DataObj.Add(currentValue);
                        // Only rows flagged IsDefault update the matching Default property, and
                        // the row is already in the collection by then.
                        if (currentDictionary.ContainsKey("IsDefault"))
                        {
                            if ((bool)(currentDictionary["IsDefault"]))
                            {
                                this.UpdateDefault(_query, currentValue);
                            }
                        }
                        break;
                    // Removal skips the IsDisabled and null checks that Add applies.
                    case ChangeReason.Remove:
                        T currentValue2 = convertor(update.Current);
                        DataObj.Remove(currentValue2);
                        break;
                }
            };
        }

        /// <summary>
        /// Single-value variant. The newest Add or Update replaces the value held by the VarRef,
        /// and Remove resets it to default(T), which is null for a reference type such as Package.
        /// </summary>
        private Action<QueryType, Change<ExpandoObject, string>> GetProcessTraderBasedSettings<T>(VarRef<T> DataObj, Func<ExpandoObject, T> convertor)
        {
            return (_query, update) =>
            {
                switch (update.Reason)
                {
                    case ChangeReason.Add:
                    case ChangeReason.Update:
                        DataObj.Value = convertor(update.Current);
                        break;
                    case ChangeReason.Remove:
                        DataObj.Value = default(T);
                        break;
                }
            };
        }

        /// <summary>
        /// Account-based variant. Each row is filed under its Account in a collection that
        /// construct creates on demand. Add and Update both append, and Remove deletes the row's
        /// RecordID from that account's collection.
        /// </summary>
        private Action<QueryType, Change<ExpandoObject, string>> GetProcessAccountBasedSettings<T>(IDictionary<string, ObservableKeyedCollection<string, T>> dict, Func<ExpandoObject, T> convertor, Func<ObservableKeyedCollection<string, T>> construct)
        {
            return (_query, update) =>
            {
                IDictionary<string, object> currentDictionary = update.Current;
                // The Account field is required. On an ExpandoObject the dictionary indexer throws
                // KeyNotFoundException for a missing key, and LoadData's catch then fails the
                // load.
                var currentAccount = currentDictionary["Account"] as string;
                switch (update.Reason)
                {
                    case ChangeReason.Add:
                    case ChangeReason.Update:
                        if (currentDictionary.ContainsKey("IsDisabled") && ((bool)(currentDictionary["IsDisabled"]))) { break; }
                        // The account's collection is created before conversion, so an account
                        // whose rows all convert to null still gets an empty collection. For
                        // example, an AccountSide row whose RecordID matches no side leaves
                        // CmbAccountSides[account] present but empty.
                        if (!dict.ContainsKey(currentAccount))
                        {
                            dict.Add(currentAccount, construct());
                        }
                        var currentValue = convertor(update.Current);
                        // Null results from the converter are not added.
                        if (currentValue != null)
                            dict[currentAccount].Add(currentValue);
                        if (currentDictionary.ContainsKey("IsDefault"))
                        {
                            if ((bool)(currentDictionary["IsDefault"]))
                            {
                                this.UpdateDefault(_query, currentValue);
                            }
                        }
                        break;
                    case ChangeReason.Remove:
                        dict[currentAccount].Remove((currentDictionary["RecordID"] as string));
                        break;
                }
            };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs the whole load on a thread-pool thread and blocks on its result, so the returned
        /// task is complete before the method returns. An exception from the body is stored in that
        /// task wrapped in an AggregateException. The result is true only when every necessaryData
        /// task succeeds; failures in otherData and in the SELVATRO relation load do not change it.
        /// </summary>
        public async Task<bool> LoadAllData()
        {
            return Task.Run(async () =>
            {
                _logger.Info(
                        "{Class} : {Method}, Loading Static Data.", "StaticData", "LoadAllData");

                // Loads whose success decides the return value. This array and otherData start
                // their loads as soon as they are built, so the two batches run concurrently and
                // the later awaits only wait for completion.
                var necessaryData = new Task<bool>[]
                {
                         LoadData(QueryType.Side,GetProcessTraderBasedSettings<ExpandoObject>(cmbSides,x=>x))
                        .ContinueWith((e) =>
                        {
                                // AccountSide rows are resolved against cmbSides, so this load is
                                // only started after the Side load has completed. The inner task
                                // is waited on, so the task for this array element finishes only
                                // after the account sides are filled.
                                var accountSidesLoaded = LoadData(QueryType.AccountSide,GetProcessAccountBasedSettings(
                                    cmbAccountSides,
                                    (x)=>
                                    {
                                        // AccountSide rows point at sides by RecordID, which must
                                        // equal a side's Value key. The existing side object
                                        // itself is returned, so cmbSides and the per-account
                                        // collections share instances.
                                        if(!cmbSides.Contains(x.GetValue<string>("RecordID"))) { return null; }
                                        return cmbSides[x.GetValue<string>("RecordID")];
                                    },
                                    ()=>new ObservableKeyedCollection<string, ExpandoObject>(x=>x.GetValue<string>("Value")))
                                ).Result;
                                // The Side load's result and the AccountSide result must both be
                                // true for this element to count as a success.
                                return e.Result && accountSidesLoaded;
                        }),
                        LoadData(QueryType.TIF,GetProcessTraderBasedSettings<ExpandoObject>(cmbTIF,x=>x)),
                        LoadData(QueryType.OptionTIF,GetProcessTraderBasedSettings<ExpandoObject>(cmbOptionTIF,x=>x)),
                        LoadData(QueryType.OrdType,GetProcessTraderBasedSettings<ExpandoObject>(cmbOrderTypes,x=>x)),
                        LoadData(QueryType.MktTopPerfCateg,GetProcessTraderBasedSettings<ExpandoObject>(marketTopPerformanceCategories,x=>x)),
                        LoadData(QueryType.MktTopPerfExchange,GetProcessTraderBasedSettings<ExpandoObject>(marketTopPerformanceExchanges,x=>x)),
                        LoadData(QueryType.LocateTIF,GetProcessTraderBasedSettings<ExpandoObject>(cmbLocateTIF,x=>x)),
                        LoadData(QueryType.Booth,GetProcessTraderBasedSettings<ExpandoObject>(cmbBoothList,x => x)),
                        LoadData(QueryType.Account,GetProcessTraderBasedSettings<ExpandoObject>(cmbAccounts,x => x))
                            .ContinueWith((e)=>
                            {
                                // BoothList must be rebuilt from the freshly loaded accounts
                                // before anything below builds a booth predicate.
                                LoadBooths();
                                // For example, booths B1 and O'K give BoothID IN ('B1','O''K') and
                                // USERNAME IN (''). An empty booth list gives BoothID IN ('').
                                var standardCondition=@$"BoothID IN ('{string.Join("','", EscapeQuotes(this.BoothList))}') and USERNAME IN ('')";
                                // Starts the continuous ETBHTB subscription here because it
                                // filters by BoothList. The call returns without waiting for any
                                // data.
                                LoadEtbHtbSymbolData();
                                // Blocks this continuation until both booth destinations and the
                                // destination chain are done, so the enrichment step after it sees
                                // every row. If either task faults or is cancelled, WaitAll throws
                                // and this continuation faults.
                                Task.WaitAll(
                                        LoadData(QueryType.BoothDestinations,GetProcessTraderBasedSettings<ExpandoObject>(cmbBoothDestinations,x=>x),standardCondition),
                                        LoadData(QueryType.DestinationAccountRelationWith,GetProcessTraderBasedSettings<ExpandoObject>(cmbDestinationsAccountRelationWith,x=>x))
                                .ContinueWith(a=>{
                                // Collects the RecordID of every account relation, so destinations
                                // reachable only through an account, and not through a booth, are
                                // loaded too.
                                List<string> destinations= new List<string>();
                                 cmbDestinationsAccountRelationWith.ForEach(p=>destinations.Add(p.GetValue<string>("RecordID")));
                                // The Destination predicate keeps destinations tied to the booths
                                // in BoothList or named by any account relation, then appends the
                                // join and grouping text. The Wait means this continuation ends
                                // only after cmbDestinations is filled.
                                LoadData(QueryType.Destination,GetProcessTraderBasedSettings<ExpandoObject>(cmbDestinations,x=>x),$@"((b.BoothID IN ('{string.Join("','", EscapeQuotes(this.BoothList))}') and b.USERNAME IN('')) OR (a.Value IN('{string.Join("', '", EscapeQuotes(destinations))}')) )"+ 
                                    $@"AND a.value = b.recordID GROUP BY a.NAME,a.VALUE").Wait();

                                },TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled))
                                    ;
                                // The Destination and BoothDestinations outcomes are not checked
                                // here; only the Account load's result flows on.
                                return e.Result;
                            },TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled)
                            .ContinueWith((e)=>{
                                // Runs after destinations are loaded, because AddUpdateProperties
                                // looks up each RecordID in CmbDestinations. With NotOnFaulted and
                                // NotOnCanceled, an earlier failure cancels this step instead of
                                // running it. The array element then ends Canceled, which makes
                                // the await of necessaryData throw.
                                this.cmbDestinationsAccountRelationWith.ForEach(x=>this.AddUpdateProperties(x));
                                this.cmbBoothDestinations.ForEach(x=>this.AddUpdateProperties(x));
                                return e.Result;
                            },TaskContinuationOptions.RunContinuationsAsynchronously | TaskContinuationOptions.NotOnFaulted | TaskContinuationOptions.NotOnCanceled),

                        LoadData(QueryType.TimeZone,GetProcessTraderBasedSettings<ExpandoObject>(cmbTimeZones,x=>
                        {
                            // The time zone converter resolves each row's WindowsValue to a
                            // TimeZoneInfo and stores it on the row, together with a display text.
                            var windowsValue = x.GetValue<string>("WindowsValue");
                            TimeZoneInfo timeZoneInfo;
                            string ianaId = string.Empty;

                            // An empty WindowsValue, or one that TryConvertWindowsIdToIanaId does
                            // not recognise, falls back to the machine's local zone.
                            if (string.IsNullOrEmpty(windowsValue) || !TimeZoneInfo.TryConvertWindowsIdToIanaId(windowsValue, null, out ianaId))
                            {
                                timeZoneInfo = TimeZoneInfo.Local;
                            }
                            else
                            {
                                // FindSystemTimeZoneById throws TimeZoneNotFoundException for an
                                // id the machine does not have. LoadData's catch would then report
                                // the TimeZone load as failed.
                                timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(windowsValue);
                            }

                            x.UpdateValue("TimeZoneInfo", timeZoneInfo);
                            // DisplayText joins ShortName and the zone's DisplayName with " - ";
                            // for example, ShortName X and DisplayName Y give "X - Y".
                            x.UpdateValue("DisplayText", x.GetValue<string>("ShortName") + " - " + timeZoneInfo.DisplayName);
                            return x;
                        })),
                 };

                // Loads whose outcome does not affect the return value, plus two in-memory setups
                // run on the thread pool.
                var otherData = new Task[]
                {
                        LoadData(QueryType.SELVATRO,GetProcessTraderBasedSettings<ExpandoObject>(cmbSelvatro,x=>x)),
                        LoadData(QueryType.CustomerFirm,GetProcessTraderBasedSettings<ExpandoObject>(cmbCustomerOrFirm,x=>x)),
                        LoadData(QueryType.CoverUnCover,GetProcessTraderBasedSettings<ExpandoObject>(cmbCoveredOrUncovered,x=>x)),
                        LoadData(QueryType.OptionOrdType,GetProcessTraderBasedSettings<ExpandoObject>(cmbOptionOrderTypes,x=>x)),
                        LoadData(QueryType.Package,GetProcessTraderBasedSettings<Package>(new VarRef<Package>(()=>{return this.Package;},(value)=>{this.Package=value;}),x=>JsonConvert.DeserializeObject<Package>(JsonConvert.SerializeObject(x)))),
                        LoadData(QueryType.TraderPermission,GetProcessTraderBasedSettings<Permission>(traderPermission,x=>JsonConvert.DeserializeObject<Permission>(JsonConvert.SerializeObject(x)))),
                        LoadData(QueryType.ExecInst,GetProcessTraderBasedSettings<ExpandoObject>(cmbExecInst,x=>x)),
                        LoadData(QueryType.PutCall,GetProcessTraderBasedSettings<ExpandoObject>(cmbPutCall,x=>x)),
                        Task.Run(() =>
                        {
                            LoadLinkedColorPaletteCollection();
                        }),
                        Task.Run(() =>
                        {
                            LoadStrikePxExpirySortCriteria();
                        }),
                        LoadData(QueryType.Package,GetProcessTraderBasedSettings<Package>(new VarRef<Package>(()=>{return this.Package;},(value)=>{this.Package=value;}),x=>JsonConvert.DeserializeObject<Package>(JsonConvert.SerializeObject(x)))),
                };

                // Necessary data is awaited first. An exception from any of its tasks ends
                // LoadAllData here, before the later steps run.
                await Task.WhenAll(necessaryData).ConfigureAwait(false);

                await Task.WhenAll(otherData).ConfigureAwait(false);

                // Runs only after both batches finish, because the converter looks each row up in
                // cmbSelvatro by RecordID and drops rows whose SELVATRO is not loaded yet; running it
                // earlier would silently return an empty relation list.
                await LoadData(QueryType.SELVATROAccountRelationWith, GetProcessTraderBasedSettings<ExpandoObject>(this.cmbSelvatroAccountRelationWith, (x) =>
                {
                    if (this.cmbSelvatro.Contains(x.GetValue<string>("RecordID")))
                    {
                        x.AddOrUpdate("Name", this.cmbSelvatro[x.GetValue<string>("RecordID")].GetValue<string>("Name"));
                        x.AddOrUpdate("Value", this.cmbSelvatro[x.GetValue<string>("RecordID")].GetValue<string>("Value"));
                    }
                    else { return null; }
                    return x;
                }));

                // These splits read the ISEQUITY-style flags that AddUpdateProperties wrote during
                // the Account chain, so they must come after both awaits.
                PopulateAccountDestinations();
                PopulateBoothDestinations();
                // Sorting comes last, once every collection it touches has its final rows.
                SortingStaticData();

                // Only necessaryData decides the result. For example, if every necessary load
                // succeeds but the PutCall load returns false, LoadAllData still returns true.
                bool result = necessaryData.All((j) => { return j.Result; });
                if (result)
                {
                    _logger.Info(
                        "{Class} : {Method}, Static Data loaded.", "StaticData", "LoadAllData");
                }
                return result;

            }).Result;
        }

        /// <summary>
        /// Called at the end of LoadAllData to reorder accounts, booth destinations and both TIF
        /// lists through the collections' own Sort.
        /// </summary>
        public void SortingStaticData()
        {
            string Value;
            cmbAccounts.Sort(i => i.TryGetValue("Name", out Value));
            cmbBoothDestinations.Sort(i => i.TryGetValue("Name", out Value));
            cmbTIF.Sort(i => i.TryGetValue("Name", out Value));
            cmbOptionTIF.Sort(i => i.TryGetValue("Name", out Value));
        }

        /// <summary>
        /// Files each account relation row into every per-account dictionary whose flag is set, so
        /// one row can appear in several. For example, a row with ISEQUITY and ISOPTIONS true lands
        /// under its account in both the equity and the options dictionaries. Rows with no flags,
        /// such as those AddUpdateProperties could not match, are skipped.
        /// </summary>
        private void PopulateAccountDestinations()
        {
            foreach (ExpandoObject item in cmbDestinationsAccountRelationWith)
            {
                var searchText = "Account";
                // A row without an Account is filed under the empty-string key.
                var accountKey = item.GetValueOrDefault(searchText, "");
                var boolean = false;
                // TryGetValue must succeed and yield true, so a missing flag counts as false.
                if (item.TryGetValue("ISEQUITY", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbEquityDestinationsAccountRelationWith, searchText, accountKey, item);
                    boolean = false;
                }

                if (item.TryGetValue("ISOPTIONS", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbOptionsDestinationsAccountRelationWith, searchText, accountKey, item);
                    boolean = false;
                }
                if (item.TryGetValue("ISCOMPLEX", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbComplexDestinationsAccountRelationWith, searchText, accountKey, item);
                    boolean = false;
                }
                if (item.TryGetValue("ISFRACTIONAL", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbFractionalDestinationsAccountRelationWith, searchText, accountKey, item);
                    boolean = false;
                }
            }
        }

        /// <summary>
        /// Performs the same split as PopulateAccountDestinations, but over booth destination rows
        /// keyed by BoothID. It feeds the booth dictionaries that GetAccountBasedDestinations falls
        /// back to.
        /// </summary>
        private void PopulateBoothDestinations()
        {
            foreach (ExpandoObject item in cmbBoothDestinations)
            {
                var searchText = "BoothID";
                // The key here is the row's BoothID. Rows without one go under the empty-string
                // key, which is also the default boothId of GetAccountBasedDestinations.
                var accountKey = item.GetValueOrDefault(searchText, "");
                var boolean = false;
                if (item.TryGetValue("ISEQUITY", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbEquityBoothDestinations, searchText, accountKey, item);
                    boolean = false;
                }
                if (item.TryGetValue("ISOPTIONS", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbOptionsBoothDestinations, searchText, accountKey, item);
                    boolean = false;
                }
                if (item.TryGetValue("ISCOMPLEX", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbComplexBoothDestinations, searchText, accountKey, item);
                    boolean = false;
                }
                if (item.TryGetValue("ISFRACTIONAL", out boolean) && boolean)
                {
                    AddUpdateCollection(cmbFractionalBoothDestinations, searchText, accountKey, item);
                    boolean = false;
                }
            }
        }

        /// <summary>
        /// Adds a row to the collection for key, creating that collection on first use. New
        /// collections key their rows by the keyStr field and RecordID; for example, keyStr Account
        /// with Account ACC1 and RecordID 7 gives "ACC1_7".
        /// </summary>
        private void AddUpdateCollection(IDictionary<string, ObservableKeyedCollection<string, ExpandoObject>> dict, string keyStr, string key, ExpandoObject value)
        {
            if (!dict.ContainsKey(key))
            {
                ObservableKeyedCollection<string, ExpandoObject> customers = new(x => x.GetValue<string>(keyStr) + "_" + x.GetValue<string>("RecordID"));
                dict.Add(key, customers);
            }
            // The same row object is added, so it is shared with the source collection and with
            // any other dictionary it was filed into.
            dict[key].Add(value);
        }

        /// <summary>
        /// Builds one custom palette with an empty name, holding ten fixed colours in the order
        /// listed, and wraps it in a PaletteCollection that also has an empty name.
        /// </summary>
        private void LoadLinkedColorPaletteCollection()
        {
            List<System.Windows.Media.Color> linkedColors = new List<System.Windows.Media.Color>() { Colors.Transparent,
                                                                                           Colors.White,
                                                                                           Colors.Maroon,
                                                                                           Colors.Red,
                                                                                           Colors.Orange,
                                                                                           Colors.Yellow,
                                                                                           Colors.Green,
                                                                                           Colors.Silver,
                                                                                           Colors.Blue,
                                                                                           Colors.Cyan };

            LinkedColorPaletteCollection = new PaletteCollection(string.Empty, new ColorPalette[] { new CustomPalette(string.Empty, linkedColors) });
        }

        /// <summary>
        /// Runs the primary one-time query for _query. Only if that returns false does it ask
        /// QueryGenerator for the fallback query and try it once. A DataException is thrown rather
        /// than returned, so it skips the fallback and reaches the caller.
        /// </summary>
        private async Task<bool> LoadData(QueryType _query, Action<QueryType, Change<ExpandoObject, string>> process, string predicate = "")
        {
            _logger.Info(
                        "{Class} : {Method}, Loading Static Data for {_query}.", "StaticData", "LoadData", _query);
            // The second argument selects the fallback variant: false here and true below.
            var queryInfo = QueryGenerator.Instance.GetOneTimeQuery(_query, false, predicate);
            if (!await LoadData(_query, process, queryInfo).ConfigureAwait(false))
            {
                var queryInfo2 = QueryGenerator.Instance.GetOneTimeQuery(_query, true, predicate);
                if (queryInfo2 != null)
                {
                    _logger.Info(
                        "{Class} : {Method}, Loading Static Data for {_query} from fallback.", "StaticData", "LoadData", _query);
                    return await LoadData(_query, process, queryInfo2).ConfigureAwait(false);
                }
                // No fallback query exists for this type, so the failure stands.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the provider named in queryInfo, takes the first change set from its observable
        /// cache and applies each change with process, in order. Later changes to that cache are
        /// not applied by this method.
        /// </summary>
        private async Task<bool> LoadData(QueryType _query, Action<QueryType, Change<ExpandoObject, string>> process, ExpandoObject queryInfo)
        {

            var provider = GlobalProvider.Instance.GetProvider<IDataProvider>(queryInfo.GetValue<string>("Provider"));
            // A missing provider counts as a failed load, which lets the caller try the fallback
            // query.
            if (provider == null)
                return false;
            var dataObj = provider.GetData<IObservableCache<ExpandoObject, string>>(queryInfo.GetValue<ExpandoObject>("QueryObject"));
            try
            {
                // FirstAsync completes with the first change set the cache emits and then
                // unsubscribes.
                var data = await dataObj.Connect().FirstAsync();
                foreach (var update in data)
                {
                    // Exceptions from the processor land in the catches below, so one bad row
                    // fails the whole load. Rows applied before it stay in their collections.
                    process(_query, update);
                }
                _logger.Info(
                        "{Class} : {Method}, Loading Static Data for {_query} was sucessfull.", "StaticData", "LoadData", _query);
            }
            catch (DataException dex)
            {
                _logger.Warn(
                        "{Class} : {Method}, No data received from server for {_query}.", "StaticData", "LoadData", _query);
                // A DataException is logged and rethrown for the UI to handle, which bypasses the
                // fallback in the caller.
                throw dex; //To be handled in UI;
            }
            catch (Exception ex)
            {
                _logger.Warn(
                        "{Class} : {Method}, Loading Static Data for {_query} was unsucessfull.", "StaticData", "LoadData", _query);
                // Any other exception becomes false, which triggers the fallback query when one
                // exists.
                return false;
            }
            return true;
        }


        /// <summary>
        /// Subscribes to a continuous ETBHTB query filtered by BoothList and keeps ETBHTBSymbolList
        /// in step with it; the subscription stays active after the method returns. LoadBooths must
        /// have set BoothList first, because EscapeQuotes throws on a null list.
        /// </summary>
        public void LoadEtbHtbSymbolData()
        {
            var predicate = $@" ( BoothID IN ( '{string.Join("','", EscapeQuotes(this.BoothList))}') )";
            var queryInfo = QueryGenerator.Instance.GetContinousQuery(QueryType.ETBHTB, false, predicate);

            _logger.Info(
                        "{Class} : {Method}, Loading Static Data for {QueryType}.", "StaticData", "LoadAllData", QueryType.ETBHTB);
            var provider = GlobalProvider.Instance.GetProvider<IDataProvider>(queryInfo.GetValue<string>("Provider"));
            if (provider != null)
            {
                var dataObj = provider.GetData<IObservableCache<ExpandoObject, string>>(queryInfo.GetValue<ExpandoObject>("QueryObject"));
                // Each emitted change set is applied in order. Add skips a change whose cache key
                // is already a key of the list, Remove deletes by that key, and Update changes are
                // ignored.
                dataObj.Connect().Subscribe(updates =>
                    {
                        foreach (var update in updates)
                        {
                            switch (update.Reason)
                            {
                                case ChangeReason.Add:
                                    if (!this.ETBHTBSymbolList.Contains(update.Key))
                                    {
                                        this.ETBHTBSymbolList.Add(update.Current);
                                    }
                                    break;
                                case ChangeReason.Remove:
                                    this.ETBHTBSymbolList.Remove(update.Key);
                                    break;
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Returns the destinations for an account and destination type. It uses the account's own
        /// relation rows if it has any of that type, otherwise the rows for boothId, otherwise an
        /// empty sequence. The stored collection itself is returned, not a copy. For example, an
        /// account with no equity relation rows and boothId B1 gets B1's equity booth destinations.
        /// </summary>
        public IEnumerable<ExpandoObject> GetAccountBasedDestinations(string account, DestinationType destinationType, string boothId = "")
        {
            // An empty account returns nothing, even if boothId has destinations.
            if (string.IsNullOrEmpty(account))
            {
                return Enumerable.Empty<ExpandoObject>();
            }

            ObservableKeyedCollection<string, ExpandoObject> destinations;

            switch (destinationType)
            {
                case DestinationType.Equity:
                    // Account rows take priority. Booth rows are consulted only when the account
                    // has no entry at all for this type.
                    if (this.cmbEquityDestinationsAccountRelationWith.TryGetValue(account, out destinations))
                    {
                        return destinations;
                    }
                    else if (this.cmbEquityBoothDestinations.TryGetValue(boothId, out destinations))
                    {
                        return destinations;
                    }
                    return Enumerable.Empty<ExpandoObject>();
                case DestinationType.Option:
                    if (this.cmbOptionsDestinationsAccountRelationWith.TryGetValue(account, out destinations))
                    {
                        return destinations;
                    }
                    else if (this.cmbOptionsBoothDestinations.TryGetValue(boothId, out destinations))
                    {
                        return destinations;
                    }
                    return Enumerable.Empty<ExpandoObject>();
                case DestinationType.Complex:
                    if (this.cmbComplexDestinationsAccountRelationWith.TryGetValue(account, out destinations))
                    {
                        return destinations;
                    }
                    else if (this.cmbComplexBoothDestinations.TryGetValue(boothId, out destinations))
                    {
                        return destinations;
                    }
                    return Enumerable.Empty<ExpandoObject>();
                case DestinationType.Fractional:
                    if (this.cmbFractionalDestinationsAccountRelationWith.TryGetValue(account, out destinations))
                    {
                        return destinations;
                    }
                    else if (this.cmbFractionalBoothDestinations.TryGetValue(boothId, out destinations))
                    {
                        return destinations;
                    }
                    return Enumerable.Empty<ExpandoObject>();
                default:
                    // Any other DestinationType has no lookup and yields an empty sequence.
                    return Enumerable.Empty<ExpandoObject>();
            }
        }

        /// <summary>
        /// Rebuilds BoothList from the loaded accounts, keeping the first occurrence of each
        /// non-empty Booth; for example, accounts with Booth B1, B1 and empty give [B1].
        /// </summary>
        private void LoadBooths()
        {
            BoothList = new List<string>();
            if (this.CmbAccounts.Count > 0)
            {
                foreach (ExpandoObject account in this.CmbAccounts)
                {
                    var booth = account.GetValueOrDefault("Booth", "");
                    if (!string.IsNullOrEmpty(booth) && !BoothList.Contains(booth)) { BoothList.Add(booth); }
                }
            }
        }

        /// <summary>
        /// Routes a row flagged IsDefault to the Default property for its query type. Other types,
        /// such as Side or LocateTIF, are ignored. The as cast yields null when T is not an
        /// ExpandoObject.
        /// </summary>
        private void UpdateDefault<T>(QueryType query, T current)
        {
            _logger.Info(
                        "{Class} : {Method}, Setting default for {query}.", "StaticData", "LoadAllData", query);
            switch (query)
            {
                case QueryType.Account:
                    this.DefaultAccount = current as ExpandoObject;
                    break;
                case QueryType.Destination:
                    this.DefaultDestination = current as ExpandoObject;
                    break;
                case QueryType.TIF:
                    this.DefaultTIF = current as ExpandoObject;
                    break;
                case QueryType.CommType:
                    this.DefaultCommision = current as ExpandoObject;
                    break;
                case QueryType.OrdType:
                    this.DefaultOrderType = current as ExpandoObject;
                    break;
                case QueryType.ExecInst:
                    this.DefaultExecInst = current as ExpandoObject;
                    break;
                case QueryType.MktTopPerfCateg:
                    this.DefaultMarketTopPerformanceCategory = current as ExpandoObject;
                    break;
                case QueryType.MktTopPerfExchange:
                    this.DefaultMarketTopPerformanceExchange = current as ExpandoObject;
                    break;
                case QueryType.OptionTIF:
                    this.DefaultOptionTIF = current as ExpandoObject;
                    break;
            }
        }

        /// <summary>
        /// Appends twelve fixed sort choices: the four single-key orders, then the eight two-key
        /// combinations of strike price and expiry.
        /// </summary>
        private void LoadStrikePxExpirySortCriteria()
        {
            StrikePxExpirySortCriterias.Add(Constants.StrikePxAsc);
            StrikePxExpirySortCriterias.Add(Constants.StrikePxDesc);
            StrikePxExpirySortCriterias.Add(Constants.ExpiryAsc);
            StrikePxExpirySortCriterias.Add(Constants.ExpiryDesc);
            StrikePxExpirySortCriterias.Add(Constants.StrikePxAscExpiryAsc);
            StrikePxExpirySortCriterias.Add(Constants.StrikePxAscExpiryDesc);
            StrikePxExpirySortCriterias.Add(Constants.StrikePxDescExpiryAsc);
            StrikePxExpirySortCriterias.Add(Constants.StrikePxDescExpiryDesc);
            StrikePxExpirySortCriterias.Add(Constants.ExpiryAscStrikePxAsc);
            StrikePxExpirySortCriterias.Add(Constants.ExpiryAscStrikePxDesc);
            StrikePxExpirySortCriterias.Add(Constants.ExpiryDescStrikePxAsc);
            StrikePxExpirySortCriterias.Add(Constants.ExpiryDescStrikePxDesc);
        }

        #endregion
    }
}
