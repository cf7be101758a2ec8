/*
 * A named set of saved tabs, laid out for XmlSerializer as a TabsWorkspace element with Name and
 * TabsList children.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.WPF.Data
{
    [XmlRoot("TabsWorkspace")]
    public class TabsWorkspace
    {
        [XmlElement("Name")]
        public string Name { get; set; } = "";
        [XmlElement("TabsList")]
        public List<PersistedTab> TabsList { get; set; } = new List<PersistedTab>();
    }
}
