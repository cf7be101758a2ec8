/*
 * Extends read-only endpoint lookup with registration of an endpoint under a name.
 */
namespace Client.Communication.Interfaces;

public interface IEndPointManager : IReadOnlyEndPointManager
{
    void AddEndPoint(string endPointName, ICommunicationEndPoint endPoint);
}
