/*
 * Lookup by name, returning either an endpoint object or an EndPointConfiguration.
 */
using Client.Communication.Configurations;

namespace Client.Communication.Interfaces;

public interface IReadOnlyEndPointManager
{
    ICommunicationEndPoint GetEndPoint(string endPointName);

    EndPointConfiguration GetHttpEndPoint(string endPointName);
}
