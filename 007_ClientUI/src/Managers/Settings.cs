/*
 * Holds every per-window and general user setting section as one bindable singleton, and moves it
 * between a settings service, an XML file per booth and user, and memory. Reload stores the
 * service, then GetSettingsAsync asks the server for an XML string and falls back to the local
 * file when that string is null or empty. The sections of the result are then copied one by one
 * into the singleton. SaveSettingsAsync sends the serialized singleton to the server and writes
 * the local file only when the server reports failure. BeginEdit, EndEdit and CancelEdit forward
 * to each section, so all sections are committed or rolled back together.
 */
using Client.Global.Helper;
using Client.Interfaces;
using Client.LibBO.DTOs;
using Client.UI.Data;
using Client.UI.Settings;
using DevExpress.Mvvm;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Client.UI.Managers
{
    /// <summary>
    /// Settings manager class.
    /// </summary>
    public class Settings : BindableBase, IEditableObject
    {
        /// <summary>
        /// The Instance field.
        /// </summary>
        private static Settings settings;
        /// <summary>
        /// Relative folder Settings/&lt;booth&gt;/&lt;user&gt;; it is shared static state,
        /// recomputed by SerializeOnLocalFile and DeserializeFromLocalFile on each call and then
        /// combined with the application base directory and fileName.
        /// </summary>
        private static string rootFilePath;
        private static string fileName = "Settings.xml";

        /// <summary>
        /// Assigned only in Reload. GetSettingsAsync and SaveSettingsAsync call through it, so
        /// Reload must have run first or those calls hit a null reference.
        /// </summary>
        private ISettingService settingService;
        private SettingDTO settingParameter;

        private static readonly object _lock = new object();

        /// <summary>
        /// Property to hold the singleton object of the class.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                // Same double-checked locking as elsewhere: the outer test avoids the lock after
                // creation, and the inner test keeps racing threads from creating two instances.
                if (settings == null)
                {
                    lock (_lock)
                    {
                        if (settings == null)
                        {
                            settings = new Settings();
                        }
                    }
                }

                return settings;
            }
        }

        public string ClientVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Every section starts as a fresh default object, so any Settings built here has no null
        /// sections. That covers the singleton, the placeholder in GetSettingsAsync and
        /// DeserializeFromLocalFile's default.
        /// </summary>
        private Settings()
        {
            StockTicketSettings = new StockTicketSettings();
            OptionStockTicketSettings = new OptionTicketSettings();
            ComplexOrderTicketSettings = new ComplexTicketSettings();
            L2Settings = new L2Settings();
            QuickEntrySettings = new QuickEntrySettings();
            MktWatchSettings = new MarketWatchSettings();
            PositionWindowSettings = new PositionWindowSettings();
            OptionPositionWindowSettings = new OptionPositionWindowSettings();
            OrderBlotterWindowSettings = new OrderBlotterWindowSettings();
            BlotterOptionTradeWindowSettings = new BlotterOptionTradeWindowSettings();
            HistoricalOrdersWindowSettings = new HistoricalOrdersWindowSettings();
            FeeAndCommissionSetting = new FeeAndCommissionSetting();
            HotKeySettings = new HotKeySettings();
            LocateSettings = new LocateSettings();
            GeneralSettings = new GeneralSettings();
            ShortcutHotKeysSettings = new ShortcutHotKeysSettings();
            FilteredRecordsWindowSettings = new FilteredRecordsWindowSettings();
            ChartSettings = new ChartSettings();
            OptMktWatchSettings = new OptionsMarketWatchSettings();
            PortfolioSummaryWindowSettings = new PortfolioSummaryWindowSettings();
        }

        /// <summary>
        /// Each section property keeps its value in BindableBase's storage keyed by the property
        /// name. SetValue raises a change notification when the stored value changes, which is how
        /// Reload's assignments reach listeners.
        /// </summary>
        public StockTicketSettings StockTicketSettings
        {
            get { return GetValue<StockTicketSettings>(nameof(StockTicketSettings)); }
            set { SetValue(value, nameof(StockTicketSettings)); }
        }

        public OptionTicketSettings OptionStockTicketSettings
        {
            get { return GetValue<OptionTicketSettings>(nameof(OptionStockTicketSettings)); }
            set { SetValue(value, nameof(OptionStockTicketSettings)); }
        }

        public ComplexTicketSettings ComplexOrderTicketSettings
        {
            get { return GetValue<ComplexTicketSettings>(nameof(ComplexOrderTicketSettings)); }
            set { SetValue(value, nameof(ComplexOrderTicketSettings)); }
        }

        public L2Settings L2Settings
        {
            get { return GetValue<L2Settings>(nameof(L2Settings)); }
            set { SetValue(value, nameof(L2Settings)); }
        }

        public QuickEntrySettings QuickEntrySettings
        {
            get { return GetValue<QuickEntrySettings>(nameof(QuickEntrySettings)); }
            set { SetValue(value, nameof(QuickEntrySettings)); }
        }

        public MarketWatchSettings MktWatchSettings
        {
            get { return GetValue<MarketWatchSettings>(nameof(MktWatchSettings)); }
            set { SetValue(value, nameof(MktWatchSettings)); }
        }

        public PositionWindowSettings PositionWindowSettings
        {
            get { return GetValue<PositionWindowSettings>(nameof(PositionWindowSettings)); }
            set { SetValue(value, nameof(PositionWindowSettings)); }
        }

        public OptionPositionWindowSettings OptionPositionWindowSettings
        {
            get { return GetValue<OptionPositionWindowSettings>(nameof(OptionPositionWindowSettings)); }
            set { SetValue(value, nameof(OptionPositionWindowSettings)); }
        }

        public OrderBlotterWindowSettings OrderBlotterWindowSettings
        {
            get { return GetValue<OrderBlotterWindowSettings>(nameof(OrderBlotterWindowSettings)); }
            set { SetValue(value, nameof(OrderBlotterWindowSettings)); }
        }
        public BlotterOptionTradeWindowSettings BlotterOptionTradeWindowSettings
        {
            get { return GetValue<BlotterOptionTradeWindowSettings>(nameof(BlotterOptionTradeWindowSettings)); }
            set { SetValue(value, nameof(BlotterOptionTradeWindowSettings)); }
        }

        public HistoricalOrdersWindowSettings HistoricalOrdersWindowSettings
        {
            get { return GetValue<HistoricalOrdersWindowSettings>(nameof(HistoricalOrdersWindowSettings)); }
            set { SetValue(value, nameof(HistoricalOrdersWindowSettings)); }
        }

        public FeeAndCommissionSetting FeeAndCommissionSetting
        {
            get { return GetValue<FeeAndCommissionSetting>(nameof(FeeAndCommissionSetting)); }
            set { SetValue(value, nameof(FeeAndCommissionSetting)); }
        }

        public HotKeySettings HotKeySettings
        {
            get { return GetValue<HotKeySettings>(nameof(HotKeySettings)); }
            set { SetValue(value, nameof(HotKeySettings)); }
        }

        public LocateSettings LocateSettings
        {
            get { return GetValue<LocateSettings>(nameof(LocateSettings)); }
            set { SetValue(value, nameof(LocateSettings)); }
        }

        public GeneralSettings GeneralSettings
        {
            get { return GetValue<GeneralSettings>(nameof(GeneralSettings)); }
            set { SetValue(value, nameof(GeneralSettings)); }
        }

        public ShortcutHotKeysSettings ShortcutHotKeysSettings
        {
            get { return GetValue<ShortcutHotKeysSettings>(nameof(ShortcutHotKeysSettings)); }
            set { SetValue(value, nameof(ShortcutHotKeysSettings)); }
        }

        public FilteredRecordsWindowSettings FilteredRecordsWindowSettings
        {
            get { return GetValue<FilteredRecordsWindowSettings>(nameof(FilteredRecordsWindowSettings)); }
            set { SetValue(value, nameof(FilteredRecordsWindowSettings)); }
        }

        public ChartSettings ChartSettings
        {
            get { return GetValue<ChartSettings>(nameof(ChartSettings)); }
            set { SetValue(value, nameof(ChartSettings)); }
        }

        public OptionsMarketWatchSettings OptMktWatchSettings
        {
            get { return GetValue<OptionsMarketWatchSettings>(nameof(OptMktWatchSettings)); }
            set { SetValue(value, nameof(OptMktWatchSettings)); }
        }

        public PortfolioSummaryWindowSettings PortfolioSummaryWindowSettings
        {
            get { return GetValue<PortfolioSummaryWindowSettings>(nameof(PortfolioSummaryWindowSettings)); }
            set { SetValue(value, nameof(PortfolioSummaryWindowSettings)); }
        }

        /// <summary>
        /// Returns a separate Settings object and leaves the singleton untouched; Reload is what
        /// copies its sections across.
        /// </summary>
        public async Task<Settings> GetSettingsAsync()
        {
            Settings userSettings = new Settings();
            settingParameter = CreateSettingParameter();

            // The reply is treated as the whole Settings object serialized to XML.
            var settingsXMLstring = await settingService.GetSettingFromServerAsync(settingParameter);

            // A null or empty reply switches to the per-user local file. If that file is missing
            // too, DeserializeFromLocalFile returns defaults.
            if (!string.IsNullOrEmpty(settingsXMLstring))
            {
                userSettings = Client.Global.Helper.SerializationHelper.DeserializeFromXMLString<Settings>(settingsXMLstring);

            }

            else
            {
                userSettings = DeserializeFromLocalFile();
            }

            return userSettings;
        }

        /// <summary>
        /// Returns the server's result, so false means the settings were written to the local file
        /// instead.
        /// </summary>
        public async Task<bool> SaveSettingsAsync()
        {
            settingParameter = CreateSettingParameter();

            // Serializes the static singleton, not this instance; the two are the same object when
            // called through Instance.
            settingParameter.userSettings = Client.Global.Helper.SerializationHelper.SerializeToXmlString(settings);

            var isSaved = await settingService.SaveSettingOnServerAsync(settingParameter);
            if (!isSaved)
            {
                SerializeOnLocalFile();
            }
            return isSaved;
        }

        /// <summary>
        /// Builds a fresh request on each call, reading user, booth and computer identifier from
        /// StaticData at that moment, so a later login changes what is sent.
        /// </summary>
        private SettingDTO CreateSettingParameter()
        {
            return new SettingDTO() { ClientVersion = ClientVersion, UserName = StaticData.Instance.OriginatingUserDesc, BoothID = StaticData.Instance.BoothID, ClientName = "ixneVex", ComputerIdentifier = StaticData.Instance.ComputerIdentifierUserDesc };
        }

        /// <summary>
        /// Copies section by section into the static singleton rather than replacing it. Anything
        /// holding Settings.Instance keeps the same object and gets one change notification per
        /// section.
        /// </summary>
        public async Task Reload(ISettingService settingServiceParam)
        {
            // The service must be stored before GetSettingsAsync runs, because that method reads
            // this field.
            settingService = settingServiceParam;
            var item = await GetSettingsAsync();

            // The settings field is read directly, so the singleton must already have been created
            // through Instance.
            settings.StockTicketSettings = item.StockTicketSettings;
            settings.OptionStockTicketSettings = item.OptionStockTicketSettings;
            settings.ComplexOrderTicketSettings = item.ComplexOrderTicketSettings;
            settings.L2Settings = item.L2Settings;
            settings.QuickEntrySettings = item.QuickEntrySettings;
            settings.MktWatchSettings = item.MktWatchSettings;
            settings.PositionWindowSettings = item.PositionWindowSettings;
            settings.OptionPositionWindowSettings = item.OptionPositionWindowSettings;
            settings.OrderBlotterWindowSettings = item.OrderBlotterWindowSettings;
            settings.BlotterOptionTradeWindowSettings = item.BlotterOptionTradeWindowSettings;
            settings.HistoricalOrdersWindowSettings = item.HistoricalOrdersWindowSettings;
            settings.FeeAndCommissionSetting = item.FeeAndCommissionSetting;
            settings.HotKeySettings = item.HotKeySettings;
            settings.LocateSettings = item.LocateSettings;
            settings.GeneralSettings = item.GeneralSettings;
            settings.ShortcutHotKeysSettings = item.ShortcutHotKeysSettings;
            settings.FilteredRecordsWindowSettings = item.FilteredRecordsWindowSettings;
            settings.ChartSettings = item.ChartSettings;
            settings.OptMktWatchSettings = item.OptMktWatchSettings;
            settings.PortfolioSummaryWindowSettings = item.PortfolioSummaryWindowSettings;
        }

        /// <summary>
        /// Signals the object that editing has begun.
        /// </summary>
        public void BeginEdit()
        {
            // Forwards to each of the 20 sections; the call order differs from the property order,
            // but every section is covered.
            StockTicketSettings.BeginEdit();
            OptionStockTicketSettings.BeginEdit();
            ComplexOrderTicketSettings.BeginEdit();
            L2Settings.BeginEdit();
            QuickEntrySettings.BeginEdit();
            MktWatchSettings.BeginEdit();
            PositionWindowSettings.BeginEdit();
            OrderBlotterWindowSettings.BeginEdit();
            BlotterOptionTradeWindowSettings.BeginEdit();
            HistoricalOrdersWindowSettings.BeginEdit();
            HotKeySettings.BeginEdit();
            LocateSettings.BeginEdit();
            GeneralSettings.BeginEdit();
            ShortcutHotKeysSettings.BeginEdit();
            FeeAndCommissionSetting.BeginEdit();
            FilteredRecordsWindowSettings.BeginEdit();
            OptionPositionWindowSettings.BeginEdit();
            OptMktWatchSettings.BeginEdit();
            ChartSettings.BeginEdit();
            PortfolioSummaryWindowSettings.BeginEdit();
        }

        /// <summary>
        /// Signals the object that editing is complete.
        /// </summary>
        public void EndEdit()
        {
            // Commits the pending edits in all 20 sections, in the same order as BeginEdit.
            StockTicketSettings.EndEdit();
            OptionStockTicketSettings.EndEdit();
            ComplexOrderTicketSettings.EndEdit();
            L2Settings.EndEdit();
            QuickEntrySettings.EndEdit();
            MktWatchSettings.EndEdit();
            PositionWindowSettings.EndEdit();
            OrderBlotterWindowSettings.EndEdit();
            BlotterOptionTradeWindowSettings.EndEdit();
            HistoricalOrdersWindowSettings.EndEdit();
            HotKeySettings.EndEdit();
            LocateSettings.EndEdit();
            GeneralSettings.EndEdit();
            ShortcutHotKeysSettings.EndEdit();
            FeeAndCommissionSetting.EndEdit();
            FilteredRecordsWindowSettings.EndEdit();
            OptionPositionWindowSettings.EndEdit();
            OptMktWatchSettings.EndEdit();
            ChartSettings.EndEdit();
            PortfolioSummaryWindowSettings.EndEdit();
        }

        /// <summary>
        /// Signals the object to discard changes and restore the original state.
        /// </summary>
        public void CancelEdit()
        {
            // Rolls back all 20 sections to the state captured by BeginEdit.
            StockTicketSettings.CancelEdit();
            OptionStockTicketSettings.CancelEdit();
            ComplexOrderTicketSettings.CancelEdit();
            L2Settings.CancelEdit();
            QuickEntrySettings.CancelEdit();
            MktWatchSettings.CancelEdit();
            PositionWindowSettings.CancelEdit();
            OrderBlotterWindowSettings.CancelEdit();
            BlotterOptionTradeWindowSettings.CancelEdit();
            HistoricalOrdersWindowSettings.CancelEdit();
            HotKeySettings.CancelEdit();
            LocateSettings.CancelEdit();
            GeneralSettings.CancelEdit();
            ShortcutHotKeysSettings.CancelEdit();
            FeeAndCommissionSetting.CancelEdit();
            FilteredRecordsWindowSettings.CancelEdit();
            OptionPositionWindowSettings.CancelEdit();
            OptMktWatchSettings.CancelEdit();
            ChartSettings.CancelEdit();
            // Runs after ChartSettings.CancelEdit, so whatever it notifies reads the restored
            // chart values.
            ChartSettings.RaiseUpdatedChartsSettings();
            PortfolioSummaryWindowSettings.CancelEdit();
        }

        /// <summary>
        /// Method to serialize the user setting to fileName.
        /// </summary>
        public static void SerializeOnLocalFile()
        {
            // DefaultBooth or DefaultUser is used only when StaticData.Instance or the value
            // itself is null; an empty string passes through unchanged. Example: booth B1 and user
            // U1 give BaseDirectory/Settings/B1/U1/Settings.xml.
            rootFilePath = Path.Combine("Settings", StaticData.Instance?.BoothID ?? "DefaultBooth", StaticData.Instance?.OriginatingUserDesc ?? "DefaultUser");

            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName);
            StreamWriter streamWriter = null;
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Settings));

            // StreamWriter(path) overwrites an existing file from its start. The other branch
            // first makes sure the folder tree exists.
            if (File.Exists(filePath))
            {
                streamWriter = new StreamWriter(filePath);
            }
            else
            {
                if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath)))
                {
                    Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath));
                }

                streamWriter = new StreamWriter(filePath, new FileStreamOptions { Access = FileAccess.ReadWrite, Mode = FileMode.Create });
            }

            // Writes the static singleton, whichever instance triggered the save.
            xmlSerializer.Serialize(streamWriter, settings);
            streamWriter.Close();
        }

        /// <summary>
        /// Reads one Settings object from the XML file at path; a read or parse error propagates to
        /// the caller because nothing here catches it.
        /// </summary>
        private static Settings desearlizeFromPath(string path)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(Managers.Settings));
            StreamReader streamReader = new StreamReader(path);

            Settings _settings = xmlSerializer.Deserialize(streamReader) as Settings;

            streamReader.Close();
            return _settings;
        }

        /// <summary>
        /// Method to deserialize.
        /// </summary>
        /// <returns>The settings.</returns>
        public static Settings DeserializeFromLocalFile()
        {
            // These defaults are returned when booth or user is null or empty, or when neither
            // candidate file exists.
            Settings _settings = new Settings();

            if (!string.IsNullOrEmpty(StaticData.Instance?.BoothID))
            {
                if (!string.IsNullOrEmpty(StaticData.Instance?.OriginatingUserDesc))
                {
                    // Both values are non-empty at this point, so the Default fallbacks never
                    // apply on this path. This also overwrites the shared rootFilePath.
                    rootFilePath = Path.Combine("Settings", StaticData.Instance?.BoothID ?? "DefaultBooth", StaticData.Instance?.OriginatingUserDesc ?? "DefaultUser");

                    // The per-user file is tried first, and a Settings.xml directly in the base
                    // directory is the shared fallback.
                    if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName)))
                    {
                        _settings = desearlizeFromPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName));
                    }
                    else if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)))
                    {
                        _settings = desearlizeFromPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
                    }
                }
            }
            return _settings;
        }
    }
}
