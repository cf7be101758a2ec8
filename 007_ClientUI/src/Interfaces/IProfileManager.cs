using System.IO;
using System.Runtime.Serialization;

namespace Client.UI.Interfaces
{
    /// <summary>
    /// Reads a stored profile by key, either as a stream or as an object, optionally with a
    /// formatter that the caller supplies.
    /// </summary>
    public interface IProfileManager
    {
        Stream GetProfileAsStream(string key);
        object GetProfile(string key);
        object GetProfile(string key, IFormatter formatter);
    }
}
