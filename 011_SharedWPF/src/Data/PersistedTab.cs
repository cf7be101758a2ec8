/*
 * XML-serializable record of one tab, holding its file paths, view identity, title, icon path as
 * text, and closable and detachable flags.
 */
using System.Xml.Serialization;

namespace Shared.WPF.Data
{
    [XmlRoot("PersistedTab")]
    public class PersistedTab
    {
        /// <summary>
        /// The XML element keeps the spelling "PersistanceFilePath". Changing it would stop
        /// existing files from filling this property.
        /// </summary>
        [XmlElement("PersistanceFilePath")]
        public string PersistenceFilePath { get; set; }
        [XmlElement("DataContextFilePath")]
        public string DataContextFilePath { get; set; }
        [XmlElement("ViewName")]
        public string ViewName { get; set; }
        [XmlElement("UniqueIdentifier")]
        public string UniqueIdentifier { get; set; }
        [XmlElement("Title")]
        public string Title { get; set; }
        [XmlElement("IconPath")]
        public string IconPath { get; set; }
        [XmlElement("IsClosable")]
        public bool IsClosable { get; set; }
        [XmlElement("IsDetachable")]
        public bool IsDetachable { get; set; }
    }
}
