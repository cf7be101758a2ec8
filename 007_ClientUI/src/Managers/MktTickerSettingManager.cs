/*
 * Reads and writes a list of market ticker settings as XML under the application base directory,
 * in a folder named for the booth and user from StaticData, using "DefaultBooth" and "DefaultUser"
 * when those values are null. Instance reads the list once and caches it in a static field.
 * Serialize writes that cached list back to the per-booth, per-user file. Reading tries the
 * per-user file first, then a same-named file directly in the base directory, and otherwise yields
 * an empty list.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Windows;
using DevExpress.Mvvm;

using Client.UI.Data;
using Client.UI.Settings;

namespace Client.UI.Managers
{
    public class MktTickerSettingManager : BindableBase
    {
        private static string fileName = "MktTickerSettings.xml";
        /// <summary>
        /// Relative folder such as MktTickerSettings/DefaultBooth/DefaultUser; Serialize and
        /// Deserialize both rebuild it, so each call uses the booth and user current at that
        /// moment.
        /// </summary>
        private static string rootFilePath;
        static readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        private static readonly object _lock = new object();

        private static List<MktTickerSettings> MktTickersettingsList;
        public static List<MktTickerSettings> Instance
        {
            get
            {
                if (MktTickersettingsList == null)
                {
                    lock (_lock)
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from each deserializing and replacing the cached list.
                        if (MktTickersettingsList == null)
                        {
                            MktTickersettingsList = Deserialize();
                        }

                    }
                }
                return MktTickersettingsList;
            }
        }

        /// <summary>
        /// Bindable per-instance list that raises change notification through BindableBase; it is a
        /// separate object from the static list returned by Instance.
        /// </summary>
        public List<MktTickerSettings> MktTicker_Settings { get { return GetValue<List<MktTickerSettings>>(); } set { SetValue(value); } }

        private MktTickerSettingManager()
        {
            MktTicker_Settings = new List<MktTickerSettings>();
        }

        /// <summary>
        /// Write Settings XML File
        /// </summary>
        public static void Serialize()
        {
            rootFilePath = Path.Combine("MktTickerSettings", StaticData.Instance?.BoothID ?? "DefaultBooth", StaticData.Instance?.OriginatingUserDesc ?? "DefaultUser");

            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName);
            XmlSerializer x = new XmlSerializer(typeof(List<MktTickerSettings>));

            StreamWriter sw = null;
            // An existing file is opened with StreamWriter's default of overwriting; otherwise the
            // folder is created first, because creating the file fails when its directory is
            // missing.
            if (File.Exists(filePath))
            {
                sw = new StreamWriter(filePath);
            }
            else
            {
                if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath)))
                {
                    Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath));
                }

                sw = new StreamWriter(filePath, new FileStreamOptions()
                {
                    Access = FileAccess.ReadWrite,
                    Mode = FileMode.Create
                });
            }

            x.Serialize(sw, MktTickersettingsList);
            // Closing flushes the buffered XML to disk; without it the file could be left partial.
            sw.Close();
        }

        private static List<MktTickerSettings> desearlizeFromPath(string path)
        {
            List<MktTickerSettings> MktTicker_Settings;

            try
            {
                XmlSerializer xmlSerializer = new(typeof(List<MktTickerSettings>));
                StreamReader fileStream = new StreamReader(path);
                MktTicker_Settings = xmlSerializer.Deserialize(fileStream) as List<MktTickerSettings>;
                fileStream.Close();
            }
            catch (Exception ex)
            {
                // A read or parse failure is logged and turned into an empty list, so callers get
                // an empty list instead of an exception.
                _logger.Info("{Class} : {Method}, Unable to deserialize : {fileName}.", nameof(MktTickerSettingManager), nameof(desearlizeFromPath), fileName);
                _logger.Error(ex, ex.Message);
                MktTicker_Settings = new List<MktTickerSettings>();

            }

            return MktTicker_Settings;
        }

        /// <summary>
        /// Read Settings XML File
        /// </summary>
        public static List<MktTickerSettings> Deserialize()
        {
            rootFilePath = Path.Combine("MktTickerSettings", StaticData.Instance?.BoothID ?? "DefaultBooth", StaticData.Instance?.OriginatingUserDesc ?? "DefaultUser");

            List<MktTickerSettings> MktTicker_Settings = new();

            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName)))
            {
                MktTicker_Settings = desearlizeFromPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName));
            }
            else if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)))
            {
                MktTicker_Settings = desearlizeFromPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
            }

            return MktTicker_Settings;
        }
    }
}
