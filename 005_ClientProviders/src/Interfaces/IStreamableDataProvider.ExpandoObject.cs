using System.Dynamic;

namespace Client.Providers.Interfaces
{
    /// <summary>
    /// The form of IStreamableDataProvider that takes its request as an ExpandoObject.
    /// </summary>
    public interface IStreamableDataProvider : IStreamableDataProvider<ExpandoObject>, IDataProvider
    {
    }
}
