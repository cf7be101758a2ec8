/*
 * Root object for the XML-serialized communication settings: one list of protocol channel
 * configurations and one list of endpoint configurations. XmlSerializer creates each list item
 * from the element types declared in the attributes on that list, so the concrete subclass and its
 * extra fields survive a save and load.
 */
using System.Xml.Serialization;
using Client.Communication.DTOs;

namespace Client.Communication.Configurations;

/// <summary>
///     Top class for communication configuration.
///     Contains the configuration for <see cref="Client.Communication.Interfaces.IProtocolChannel" /> and
///     <see cref="Client.Communication.Interfaces.IEndPoint" />
/// </summary>
public class CommunicationConfiguration
{
    /// <summary>
    /// Both the base type and OEChannelConfiguration are declared, so an entry is read either as a
    /// plain channel or with its encoding and metadata-file settings.
    /// </summary>
    [XmlArrayItem(typeof(ProtocolChannelConfiguration))]
    [XmlArrayItem(typeof(OEChannelConfiguration))]
    public List<ProtocolChannelConfiguration> ProtocolChannels { get; set; }

    /// <summary>
    /// An endpoint type is read into or written from EndPoints only if its closed generic type is
    /// listed here. A new combination of type arguments needs its own entry.
    /// </summary>
    [XmlArrayItem(typeof(QueryEndPointConfiguration))]
    [XmlArrayItem(typeof(RequestPullEndPointConfiguration<string, LogonRequestDTO, ResponseDTO>))]
    [XmlArrayItem(typeof(RequestPullEndPointConfiguration<string, LogonRequestDTO, LogonResponseDTO>))]
    [XmlArrayItem(typeof(RequestPullEndPointConfiguration<string, System.Dynamic.ExpandoObject, System.Dynamic.ExpandoObject>))]
    [XmlArrayItem(typeof(StaticDataEndPointConfiguration<string, System.Dynamic.ExpandoObject>))]
    [XmlArrayItem(
        typeof(StreamableQueryEndPointConfiguration<string, QueryRequestDTO, Client.Communication.DTOs.Data, ResponseDTO,
            long>))]
    [XmlArrayItem(
        typeof(StreamableQueryEndPointConfiguration<string, System.Dynamic.ExpandoObject, System.Dynamic.ExpandoObject,
            System.Dynamic.ExpandoObject, long>))]
    [XmlArrayItem(
        typeof(StreamableQueryEndPointConfiguration<string, Dictionary<uint, string>, System.Dynamic.ExpandoObject,
            System.Dynamic.ExpandoObject, long>))]
    [XmlArrayItem(
        typeof(
            StreamableQueryEndPointConfiguration<string, Dictionary<uint, string>, IEnumerable<KeyValuePair<uint, object>>
                , IEnumerable<KeyValuePair<uint, object>>, long>))]
    [XmlArrayItem(
        typeof(StreamableQueryEndPointConfiguration<string, Dictionary<uint, string>, System.Dynamic.ExpandoObject,
            IEnumerable<KeyValuePair<object, object>>, long>))]
    [XmlArrayItem(typeof(RequestBatchResponseEndPointConfiguration<string, Dictionary<uint, string>, System.Dynamic.ExpandoObject>))]
    public List<EndPointConfiguration> EndPoints { get; set; }
}
