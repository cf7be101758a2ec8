/*
 * Describes one protocol channel by name, type, id and configuration code, with its channel data
 * in one string.
 */
namespace Client.LibBO.StaticData;

public class ProtocolChannels
{
    public string Name { get; set; }
    public string Type { get; set; }
    public string ProtocolChannelData { get; set; }
    public string ProtocolChannelID { get; set; }
    public string ConfigurationCode { get; set; }
}
