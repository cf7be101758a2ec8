/*
 * Base for every provider: an identifier, plus an Initialize step that reports success against the
 * endpoint manager.
 */
using Client.Communication.Interfaces;

namespace Client.Providers.Interfaces
{
    public interface IProvider
    {
        string ProviderID { get; }
        
        bool Initialize(IReadOnlyEndPointManager endPointManager);
    }
}
