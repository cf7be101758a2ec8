/*
 * Root XML record of a saved workspace, holding its name, theme and the windows it contains.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Shared.WPF.Data
{
    [XmlRoot("Workspace")]
    public class Workspace
    {
        [XmlElement("Name")]
        public string Name { get; set; } = "";
        [XmlElement("ThemeName")]
        public string ThemeName { get; set; } = "";
        /// <summary>
        /// XmlElement on a list writes each window as a repeated WindowList element directly under
        /// Workspace, with no wrapper element.
        /// </summary>
        [XmlElement("WindowList")]
        public List<PersistedWindow> WindowList { get; set; } = new List<PersistedWindow>();
    }
}
