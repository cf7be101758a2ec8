/*
 * Loads and saves hot button settings as an XML-serialized List<HBSettings>. The static Instance
 * list is read from disk once, on first access under _lock. Serialize writes that same cached list
 * back, so changes must be made to the list Instance returns if they are to be saved. Both
 * directions build the folder from StaticData's booth and user, falling back to DefaultBooth and
 * DefaultUser.
 */
using Client.UI.Data;
using Client.UI.Settings;
using DevExpress.Mvvm;
using System;
using System.IO;
using System.Xml.Serialization;

namespace Client.UI.Managers
{
    public class HBSettingsManager:BindableBase
    {
        private static string rootFilePath;
        private static System.Collections.Generic.List<HBSettings> HBsettingsList;
        static string fileName = "HBSettings.xml";
        private static readonly object _lock = new();
        public static System.Collections.Generic.List<HBSettings> Instance
        {
            get
            {
                if (HBsettingsList == null)
                {
                    lock (_lock)
                    {
                        if (HBsettingsList == null)
                        {
                            HBsettingsList = Deserialize();
                        }
                    }
                }
                return HBsettingsList;
            }

        }
        /// <summary>
        /// An instance property kept through BindableBase's GetValue and SetValue, separate from
        /// the static list that Serialize and Deserialize use.
        /// </summary>
        public System.Collections.Generic.List<HBSettings> HB_Settings
        {
            get => GetValue<System.Collections.Generic.List<HBSettings>>(nameof(HB_Settings));
            set => SetValue(value, nameof(HB_Settings));
        }

        private HBSettingsManager()
        {
            HB_Settings = new System.Collections.Generic.List<HBSettings>();
        }



        public static void Serialize()
        {
            // Recomputed on every call, so a change of booth or user between calls moves the
            // target; booth B1 and user U1 give HBSettings\B1\U1\HBSettings.xml under the
            // application base directory.
            rootFilePath = System.IO.Path.Combine("HBSettings", Client.UI.Data.StaticData.Instance?.BoothID ?? "DefaultBooth", Client.UI.Data.StaticData.Instance?.OriginatingUserDesc ?? "DefaultUser");
            string settingFile = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName);
            XmlSerializer stylesSerializer = new XmlSerializer(typeof(System.Collections.Generic.List<HBSettings>));
            StreamWriter stylesWriter = null;
            // An existing file is opened for overwriting; otherwise the folder is created first,
            // since the file cannot be created in a missing directory.
            if (System.IO.File.Exists(settingFile))
            {
                stylesWriter = new StreamWriter(settingFile);
            }
            else
            {
                if (!Directory.Exists(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, rootFilePath)))
                {
                    Directory.CreateDirectory(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, rootFilePath));
                }
                stylesWriter = new StreamWriter(settingFile, new FileStreamOptions { Access = FileAccess.ReadWrite, Mode = FileMode.Create });
            }

            // The whole list is written each time and replaces the previous contents.
            stylesSerializer.Serialize(stylesWriter, HBsettingsList);
            stylesWriter.Close();

        }
        /// <summary>
        /// Reads one XML file into a list; content that does not fit this type makes the
        /// XmlSerializer throw, and Deserialize passes that on.
        /// </summary>
        private static System.Collections.Generic.List<HBSettings> desearlizeFromPath(string path)
        {
            XmlSerializer stylesSerializer = new XmlSerializer(typeof(System.Collections.Generic.List<HBSettings>));
            StreamReader stylesReader = new StreamReader(path);
            var retHB = (System.Collections.Generic.List<HBSettings>)stylesSerializer.Deserialize(stylesReader);
            stylesReader.Close();
            return retHB;
        }

        public static System.Collections.Generic.List<HBSettings> Deserialize()
        {
            rootFilePath = System.IO.Path.Combine("HBSettings", Client.UI.Data.StaticData.Instance?.BoothID ?? "DefaultBooth", Client.UI.Data.StaticData.Instance?.OriginatingUserDesc ?? "DefaultUser");
            System.Collections.Generic.List<HBSettings> sessionSettings = new System.Collections.Generic.List<HBSettings>();
            // The per-booth, per-user file is tried first, then HBSettings.xml directly in the
            // base directory, and an empty list if neither exists; Serialize only ever writes the
            // per-user path, so the base file is read here but never written.
            if (System.IO.File.Exists(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName)))
            {
                sessionSettings = desearlizeFromPath(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, rootFilePath, fileName));
            }
            else if (System.IO.File.Exists(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, fileName)))
            {
                sessionSettings = desearlizeFromPath(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, fileName));
            }
            return sessionSettings;
        }
    }
}
