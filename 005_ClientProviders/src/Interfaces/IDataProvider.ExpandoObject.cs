using System.Dynamic;

namespace Client.Providers.Interfaces
{
    /// <summary>
    /// The form of IDataProvider that takes its request as an ExpandoObject.
    /// </summary>
    public interface IDataProvider : IDataProvider<ExpandoObject>
    {
    }
}
