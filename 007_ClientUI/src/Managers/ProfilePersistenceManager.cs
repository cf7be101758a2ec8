/*
 * Keeps the last booth and user that logged in on this machine, in an XML file at User/UserLog.xml
 * relative to the current working directory. A single lazily created instance tries to load that
 * file when it is constructed. If nothing is loaded, the static loginData is filled from
 * StaticData's booth ID and originating user instead. SerializeLastLogin takes those two values
 * from StaticData before each write, so the file holds the session current at that call. loginData
 * is static and shared, and each construction replaces it.
 */
namespace Client.UI.Managers
{
    using Client.UI.WorkSpaces;
    using NLog;
    using System;
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Profile persistence manager.
    /// </summary>
    public class ProfilePersistenceManager
    {
        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static ProfilePersistenceManager profileManager;

        private readonly ILogger _logger = LogManager.GetLogger("ClientUILogger");

        private static readonly object _lock = new object();

        static public string lastLoginFilePath = Path.Combine("User", "UserLog.xml");

        public static LoginData loginData;

        /// <summary>
        /// Property to hold the singleton object of the class.
        /// </summary>
        public static ProfilePersistenceManager Instance
        {
            get
            {
                // Double-checked locking: the unlocked test skips the lock once the instance
                // exists, and the second test inside the lock stops two threads that both saw null
                // from building two instances.
                if (ProfilePersistenceManager.profileManager == null)
                {
                    lock (_lock)
                    {
                        if (ProfilePersistenceManager.profileManager == null)
                        {
                            ProfilePersistenceManager.profileManager = new ProfilePersistenceManager();
                        }
                    }
                }

                return ProfilePersistenceManager.profileManager;
            }
        }

        public ProfilePersistenceManager()
        {
            loginData = new LoginData();
            // DeserializeLastLogin returns false when the file is absent, loginData.User is
            // already non-empty, or reading throws; in each of those cases the current session's
            // booth and user are used.
            if (!DeserializeLastLogin())
            {
                loginData.Booth = Data.StaticData.Instance.BoothID;
                loginData.User = Data.StaticData.Instance.OriginatingUserDesc;
            }

        }

        public bool DeserializeLastLogin()
        {
            try
            {
                if (System.IO.File.Exists(lastLoginFilePath) && string.IsNullOrEmpty(loginData.User))
                {
                    // FileShare.ReadWrite lets this read open the file even while other handles
                    // have it open for reading or writing.
                    using (FileStream stream = new FileStream(lastLoginFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(LoginData));
                        loginData = xmlSerializer.Deserialize(stream) as LoginData;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as false, so the constructor falls back to
                // session values instead of failing.
                _logger.Error(ex, ex.Message);
                return false;
            }
        }

        public void SerializeLastLogin()
        {
            // Creates the User folder if it is absent; nothing happens when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(lastLoginFilePath));
            loginData.Booth = Data.StaticData.Instance.BoothID;
            loginData.User = Data.StaticData.Instance.OriginatingUserDesc;

            XmlSerializer xmlSerializer2 = new XmlSerializer(typeof(LoginData));
            // FileMode.Create truncates an existing file, so each save replaces the previous
            // record rather than appending to it.
            FileStream stream = new FileStream(lastLoginFilePath, FileMode.Create, FileAccess.ReadWrite);
            StreamWriter streamWriter = new StreamWriter(stream);
            xmlSerializer2.Serialize(streamWriter, loginData);
            streamWriter.Close();
            stream.Close();
        }
    }
}
