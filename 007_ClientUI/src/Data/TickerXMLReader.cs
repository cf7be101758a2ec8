/*
 * Loads the ticker-type list from an XML file in the application's base directory, using
 * XmlSerializer for a List<MktTickerType>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Client.UI.Data
{
    class TickerXMLReader
    {
        /// <summary>
        /// This relative name is resolved against the base directory, not the working directory.
        /// </summary>
        static string fileName = "MktTickerTypeConfiguration.xml";


        public static List<MktTickerType> Deserialize()
        {

            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)))
            {
                XmlSerializer reader = new XmlSerializer(typeof(List<MktTickerType>));
                StreamReader file = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName));
                var mTicker = reader.Deserialize(file) as List<MktTickerType>;
                file.Close();
                return mTicker;
            }

            // A missing file gives an empty list rather than an error.
            return new List<MktTickerType>();
        }
    }
}
