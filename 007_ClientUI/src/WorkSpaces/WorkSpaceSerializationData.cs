/*
 * Defines the XmlSerializer shapes for a saved workspace: its name, theme and list of windows,
 * plus a separate login record of booth and user. Each window is stored by key with the
 * directories of its persistence and data-context files.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Client.UI.WorkSpaces
{
    [XmlRoot("WorkSpaceData")]
    public class WorkSpaceData
    {
        [XmlElement("WorkSpaceName")]
        public string WorkSpaceName { get; set; }

        [XmlElement("ThemeName")]
        public string ThemeName { get; set; }

        [XmlElement("WindowList")]
        public List<WindowData> WindowList { get; set; }
    }

    [XmlRoot("WindowData")]
    public class WindowData
    {
        [XmlElement("WindowKey")]
        public string WindowKey { get; set; }

        [XmlElement("PersistanceFileDirectory")]
        public string PersistanceFileDirectory { get; set; }

        [XmlElement("DataContextFileDirectory")]
        public string DataContextFileDirectory { get; set; }

        /// <summary>
        /// Excluded from serialization, so this stream lives only in memory and must be reopened
        /// from DataContextFileDirectory after loading.
        /// </summary>
        [XmlIgnore]
        public Stream DataContextStream { get; set; }

        /// <summary>
        /// Likewise not serialized; only PersistanceFileDirectory survives a save and load.
        /// </summary>
        [XmlIgnore]
        public Stream PersistenceFileStream { get; set; }
    }

    [XmlRoot("LoginData")]
    public class LoginData
    {
        [XmlElement("Booth")]
        public string Booth { get; set; }

        [XmlElement("User")]
        public string User { get; set; }
    }
}
