/*
 * Loads ticker settings from TickerSettings.xml in the application base directory and hands them
 * out as one shared TickerSetting. The first read of Instance deserializes the file, or creates
 * defaults when the file is missing, and later reads return that same object. Serialize writes
 * that shared object back to the same file and replaces its contents, so changes made through
 * Instance are what get saved.
 */
using System;
using System.IO;
using Client.UI.Data;
using Client.UI.Settings;
using DevExpress.Mvvm;
using System.Xml.Serialization;


namespace Client.UI.Managers
{
    /// <summary>
    /// Ticker settingManager class.
    /// </summary>
    internal class TickerSettingManager : BindableBase
    {        
        /// <summary>
        /// Ticker setting tickersetting.
        /// </summary>
        private static TickerSetting tickersettings;

        private static string fileName = "TickerSettings.xml";

        private static readonly object _lock = new object();

        /// <summary>
        /// Property to hold the singleton object of the class.
        /// </summary>
        public static TickerSetting Instance
        {
            get
            {
                // Only the first caller reads the file. If parsing throws there, the exception
                // propagates and the field stays null, so the next read of Instance tries again.
                if (tickersettings == null)
                {
                    lock (_lock)
                    {
                        if (tickersettings == null)
                        {
                            tickersettings = Deserialize();
                        }
                    }
                }

                return tickersettings;
            }
        }

        private TickerSettingManager()
        {
            _tickerSettings = new TickerSetting();
        }

        /// <summary>
        /// Property for ticker settings.
        /// </summary>
        public TickerSetting _tickerSettings
        {
            get
            {
                return this.GetValue<TickerSetting>(nameof(_tickerSettings));
            }

            set
            {
                this.SetValue<TickerSetting>(value, nameof(_tickerSettings));
            }
        }

        /// <summary>
        /// Method to serialize the user setting to fileName.
        /// </summary>
        public static void Serialize()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(TickerSetting));
            // A StreamWriter on a path creates the file or overwrites it from the start. It writes
            // the field behind Instance, which stays null until Instance has been read once.
            StreamWriter streamWriter = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
            xmlSerializer.Serialize(streamWriter, tickersettings);
            streamWriter.Close();
        }

        /// <summary>
        /// Method to deserialize.
        /// </summary>
        /// <returns>The ticker settings.</returns>
        public static TickerSetting Deserialize()
        {
            TickerSetting _tickersetting;

            // A missing file yields default settings, and the file is not created until Serialize
            // runs.
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(TickerSetting));
                StreamReader streamReader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
                _tickersetting = xmlSerializer.Deserialize(streamReader) as TickerSetting;
                streamReader.Close();
            }
            else
            {
                _tickersetting = new TickerSetting();
            }

            return _tickersetting;
        }
    }
}
