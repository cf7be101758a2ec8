/*
 * XML-serializable record of one window, holding its name and two file paths, plus two streams.
 */
using System.IO;
using System.Xml.Serialization;

namespace Shared.WPF.Data
{
    [XmlRoot("PersistedWindow")]
    public class PersistedWindow
    {
        [XmlElement("Name")]
        public string Name { get; set; }
        [XmlElement("PersistanceFilePath")]
        public string PersistenceFilePath { get; set; }
        [XmlElement("DataContextFilePath")]
        public string DataContextFilePath { get; set; }

        /// <summary>
        /// Both streams are skipped by XmlSerializer, so only Name and the two paths reach the
        /// file.
        /// </summary>
        [XmlIgnore]
        public Stream DataContextStream { get; set; }
        [XmlIgnore]
        public Stream PersistenceFileStream { get; set; }
    }
}
