using System.Management;
using System.Xml;

namespace Client.UI
{
    /// <summary>
    /// The WMI queries behind the system-parameter files and the computer identifier.
    /// </summary>
    public partial class WMISystemParams
    {
        /// <summary>
        /// Writes every instance of the WMI class, each as one Node element of its (filtered)
        /// properties.
        /// </summary>
        private void WriteSystemParameters(string queryObject, string[] filteredParams, XmlWriter writer)
        {
            using var searcher = new ManagementObjectSearcher($"SELECT * FROM {queryObject}");
            foreach (ManagementBaseObject item in searcher.Get())
                SerializeGetStuff(item.Properties, queryObject, filteredParams, writer);
        }

        /// <summary>
        /// The property of the first instance of the WMI class, e.g. the UUID of
        /// Win32_ComputerSystemProduct; empty when there is none or WMI fails.
        /// </summary>
        public string GetSystemParameterValue(string queryObject, string property)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher($"SELECT {property} FROM {queryObject}");
                foreach (ManagementBaseObject item in searcher.Get())
                    return item[property]?.ToString() ?? string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return string.Empty;
        }
    }
}
