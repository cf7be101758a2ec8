/*
 * Indexes the files in a set of directories by file name without extension and reads them back on
 * request, as an XML root element, a typed XML object, an object from a caller's formatter, or a
 * raw stream. Init must run first: it fills the name-to-path map, and until then every lookup
 * misses and returns null. Each reader turns an unknown key and any read or parse exception into
 * null.
 */
using Client.UI.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Client.UI.Managers
{
    public class FileProfileManager : IProfileManager
    {
        /// <summary>
        /// Guards the first creation in Instance; the outer null check skips the lock once the
        /// instance exists.
        /// </summary>
        private static readonly object _lock = new object();

        private static FileProfileManager profileManager;

        private List<string> baseDirectories;

        private List<string> fileFilters;

        public static FileProfileManager Instance
        {
            get
            {
                if (profileManager == null)
                {
                    lock (_lock)
                    {
                        if (profileManager == null)
                        {
                            profileManager = new FileProfileManager();
                        }
                    }
                }
                return profileManager;
            }
        }
        /// <summary>
        /// Maps a file name without extension to its full path, compared case-insensitively, so
        /// "Trade" and "trade" are the same key.
        /// </summary>
        private Dictionary<string, string> profileFilePath = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public FileProfileManager()
        {
        }

        /// <summary>
        /// Copies both sequences, then indexes at once; files added to the directories afterwards
        /// are not indexed.
        /// </summary>
        public void Init(IEnumerable<string> directories, IEnumerable<string> fileFilters)
        {
            this.baseDirectories = new List<string>(directories);
            this.fileFilters = new List<string>(fileFilters);

            UpdateInfo();
        }

        private void UpdateInfo()
        {
            foreach (var baseDir in this.baseDirectories)
            {
                foreach (var filter in this.fileFilters)
                {
                    // Only the top level of each directory is searched. If a file matches two
                    // filters, or two files share a name but not an extension (report.xml and
                    // Report.json both give "report"), Add throws ArgumentException and Init
                    // fails.
                    var filePaths = Directory.GetFiles(baseDir, filter, SearchOption.TopDirectoryOnly);
                    foreach (var file in filePaths)
                    {
                        profileFilePath.Add(Path.GetFileNameWithoutExtension(file), file);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the file's root element as an XmlElement. Returns null for an unknown key and for
        /// any read or parse failure; the two cases look the same.
        /// </summary>
        public object GetProfile(string key)
        {
            if (!profileFilePath.ContainsKey(key))
            {
                return null;
            }

            // XmlSerializer for XmlElement yields the document's root element; the using block
            // closes the file even when parsing throws.
            var serializer = new XmlSerializer(typeof(XmlElement));
            object profileObj = null;
            try
            {
                using (var stream = new FileStream(profileFilePath[key], FileMode.Open, FileAccess.Read))
                {
                    profileObj = serializer.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                //ignore
                return null;
            }
            return profileObj;
        }

        public T GetProfile<T>(string key) where T : class
        {
            if (!profileFilePath.ContainsKey(key))
            {
                return default(T);
            }

            var serializer = new XmlSerializer(typeof(T));
            T profileObj = default(T);
            try
            {
                using (var stream = new FileStream(profileFilePath[key], FileMode.Open, FileAccess.Read))
                {
                    // The as cast gives null when the result is not a T; invalid XML makes
                    // Deserialize throw, and the catch also returns null.
                    profileObj = serializer.Deserialize(stream) as T;
                }
            }
            catch (Exception)
            {
                //ignore
                return default(T);
            }
            return profileObj;
        }

        public object GetProfile(string key, IFormatter formatter)
        {
            if (!profileFilePath.ContainsKey(key))
            {
                return null;
            }

            object profileObj = null;
            try
            {
                using (var stream = new FileStream(profileFilePath[key], FileMode.Open, FileAccess.Read))
                {
                    // The formatter decides the format; any exception it throws, including one
                    // from a null formatter, ends in a null result.
                    profileObj = formatter.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                //ignore
                return null;
            }
            return profileObj;
        }

        public Stream GetProfileAsStream(string key)
        {
            if (!profileFilePath.ContainsKey(key))
            {
                return null;
            }

            try
            {
                // The stream is returned open and not disposed here, so the caller owns it and
                // must close it to release the file.
                return new FileStream(profileFilePath[key], FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                //ignore
                return null;
            }
        }
            
    }

    
}
