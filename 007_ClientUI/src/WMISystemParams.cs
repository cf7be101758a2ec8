/*
 * Reads Windows Management Instrumentation classes and writes their properties out as XML, either
 * to one file per class in the application base directory or, from a line-per-class parameter
 * file, as a single XML string. Each request is a class name, optionally followed by
 * comma-separated property names that limit which properties are written. PopulateFilteredParams
 * splits those requests apart, the GetSystemParameters overloads create a file-backed writer per
 * class, and the WriteSystemParameters overloads wrap many classes in one SystemParams root.
 * Writers are disposed inside the methods they are passed to, so callers must not reuse them
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.IO;
using System.Xml;
using NLog;

namespace Client.UI
{  
    public partial class WMISystemParams
    {
        /// <summary>
        /// Separates a class name from its optional property filter in a request string.
        /// </summary>
        public static char WMI_FILTERED_VALUE_SEPARATOR = ',';
        public static string INFO_FILE_NAME = "LoginInfo.xml";
        public static string COMPUTER_IDENTIFIER_QUERY_OBJECT = "Win32_ComputerSystemProduct";
        public static  String COMPUTER_IDENTIFIER_QUERY_OBJECT_PROPERTY = "UUID";
        private readonly NLog.ILogger _logger = NLog.LogManager.GetLogger("ClientUILogger");

        /// <summary>
        /// Writes one Info*.xml file for each class in the fixed list below, with no property
        /// filter, and discards the returned paths.
        /// </summary>
        public void GetSystemParameters()
        {
            foreach (string queryObject in new string[]
            {
              "Win32_LogicalDisk",
             "Win32_OperatingSystem",
             "Win32_Processor",
             "Win32_PerfFormattedData_PerfOS_Memory",
             "Win32_PhysicalMemory",
              "Win32_Process",
              "Win32_PerfFormattedData_TCPIP_TCP"
            })
            {
                this.GetSystemParameters(queryObject);
            }

            _logger.Info("{Class} :{Method}, WMI System Info Generated Successfully", nameof(WMISystemParams), nameof(GetSystemParameters));
        }

        /// <summary>
        /// Returns the file path for each processed request in input order. If a request throws,
        /// the error is logged and only the paths produced before it are returned.
        /// </summary>
        public string[] GetSystemParameters(string[] stSysInfo)
        {
            var lstInvalidResult = new List<string>();
            try
            {
                foreach (var item in stSysInfo)
                {
                    var result = GetSystemParameters(item);
                    lstInvalidResult.Add(result);
                }
                _logger.Info("{Class} :{Method}, WMI System Info Generated Successfully", nameof(WMISystemParams), nameof(GetSystemParameters));
                return (lstInvalidResult.ToArray());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
            return lstInvalidResult.ToArray();
        }

        /// <summary>
        /// Splits at the first separator, so "Win32_Processor,Name,NumberOfCores" returns
        /// "Win32_Processor" and sets filteredParams to ["Name", "NumberOfCores"]. Without a
        /// separator the input is returned unchanged and filteredParams is left as the caller
        /// passed it.
        /// </summary>
        private static string PopulateFilteredParams(string queryObject, ref string[] filteredParams)
        {
            var lastIndex = queryObject.IndexOf(WMI_FILTERED_VALUE_SEPARATOR);
            if (lastIndex >= 0)
            {
                filteredParams = queryObject.Remove(0, (lastIndex + 1)).Split(',');
                queryObject = queryObject.Remove(lastIndex);
            }

            return queryObject;
        }

        /// <summary>
        /// A missing file is logged and yields an empty string rather than an exception.
        /// </summary>
        public string GetSystemParametersFromFile(string stFilePath)
        {
            try
            {
                using (var fileReader = new StreamReader(stFilePath))
                    return GetSystemParametersFromFile(fileReader);
            }
            catch (FileNotFoundException)
            {
                _logger.Error("{Class} :{Method}, WMI System Info Parameter File not Found", nameof(WMISystemParams), nameof(GetSystemParametersFromFile));
                return "";
            }
        }

        /// <summary>
        /// Returns an empty string on any failure, so callers cannot tell an error from empty
        /// output.
        /// </summary>
        public string GetSystemParametersFromFile(StreamReader fileReader)
        {
            StringBuilder filteredInfo = new StringBuilder("");

            try
            {
                var stSysInfo = Array.Empty<string>();
                // Splitting on the individual CR and LF characters with empty entries removed
                // handles both Windows and Unix line endings and skips blank lines. A null reader
                // leaves the array empty and produces a document with an empty SystemParams root.
                if (fileReader != null)
                    stSysInfo = fileReader.ReadToEnd().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                XmlWriter wrtr = XmlWriter.Create(filteredInfo, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Document });
                // WriteSystemParameters disposes the writer, which flushes its output into
                // filteredInfo before it is read below.
                WriteSystemParameters(stSysInfo, wrtr);
            }
            catch (FileNotFoundException)
            {
                _logger.Error("{Class} :{Method}, WMI System Info Parameter File not Found", nameof(WMISystemParams), nameof(GetSystemParametersFromFile));
                return "";
            }
            catch (Exception ex)
            {
                _logger.Error("{Class} :{Method}, WMI Problem: {ex.Message}", nameof(WMISystemParams), nameof(GetSystemParametersFromFile), ex.Message);
                return "";
            }

            _logger.Info("{Class} :{Method}, WMI System Info Generated Successfully", nameof(WMISystemParams), nameof(GetSystemParametersFromFile));
            return filteredInfo.ToString();
        }

        private void WriteSystemParameters(string[] stSysInfo)
        {
            XmlWriter writer = XmlWriter.Create(AppDomain.CurrentDomain.BaseDirectory + WMISystemParams.INFO_FILE_NAME);
            WriteSystemParameters(stSysInfo, writer);
        }

        /// <summary>
        /// Lines that are empty are skipped; each remaining line is split into its class name and
        /// property filter and written under the shared root.
        /// </summary>
        private void WriteSystemParameters(string[] stSysInfo, XmlWriter writer)
        {
            using (writer)
            {

                writer.WriteStartDocument();
                writer.WriteStartElement("SystemParams");
                var queryObject = "";
                foreach (var item in stSysInfo)
                {
                    if (item.Length > 0)
                    {
                        var filteredParams = Array.Empty<string>();
                        queryObject = PopulateFilteredParams(item, ref filteredParams);
                        WriteSystemParameters(queryObject, filteredParams, writer);
                    }
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
        public string GetSystemParameters(string queryObject)
        {
            var filteredParams = Array.Empty<string>();
            queryObject = PopulateFilteredParams(queryObject, ref filteredParams);

            // Keeps the text from the first underscore on, so "Win32_Processor" becomes
            // "_Processor" and the file is saved as Info_Processor.xml in the base directory,
            // overwriting any earlier run.
            string docType = queryObject.Remove(0, queryObject.IndexOf('_'));

            string filePath = AppDomain.CurrentDomain.BaseDirectory + "Info" + docType + ".xml";
            XmlWriter writer = XmlWriter.Create(filePath);
            GetSystemParameters(queryObject, writer, filteredParams);
            return filePath;
        }

        /// <summary>
        /// Management errors are logged and swallowed, leaving the file possibly incomplete while
        /// the caller still receives its path.
        /// </summary>
        private void GetSystemParameters(string queryObject, XmlWriter writer, string[] filteredParams)
        {
            try
            {
                using (writer)
                {
                    writer.WriteStartDocument();
                    WriteSystemParameters(queryObject, filteredParams, writer);
                    writer.WriteEndDocument();
                }
            }
            catch (ManagementException ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        /// <summary>
        /// An empty filter writes every property; otherwise names not in the filter are skipped.
        /// </summary>
        private void SerializeGetStuff(PropertyDataCollection searcherProperties, string queryObject, string[] filteredParams, XmlWriter writer)
        {
            bool isRootGenerated = false;
            foreach (PropertyData itemProperty in searcherProperties)
            {

                try
                {
                    if (filteredParams.Length > 0 && Array.IndexOf(filteredParams, itemProperty.Name) < 0)
                        continue;
                    if (!isRootGenerated)
                    {
                        // This overload takes a namespace as its second argument, so the first
                        // written property's value becomes the Node element's namespace URI; a
                        // null value is written as a single space.
                        writer.WriteStartElement("Node", itemProperty.Value == null ? " " : itemProperty.Value.ToString());
                        isRootGenerated = true;
                    }
                    writer.WriteElementString(itemProperty.Name.ToString(), itemProperty.Value == null ? " " : itemProperty.Value.ToString());
                }
                catch (Exception ex)
                {
                    // A failing property is logged and skipped, so the rest of the object is still
                    // written.
                    _logger.Error(ex, ex.Message);
                }
            }
            // The Node element is closed only if at least one property opened it, keeping the XML
            // balanced.
            if (isRootGenerated)
                writer.WriteEndElement();
        }
    }
}
