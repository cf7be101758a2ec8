using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using Client.Communication.ProtocolChannel;

namespace Client.Communication.Configurations;

/// <summary>
///     Configuration for a protocol channel
/// </summary>
[XmlInclude(typeof(OEChannelConfiguration))]
[XmlInclude(typeof(ProtocolChannelConfiguration))]
public class ProtocolChannelConfiguration
{
    /// <summary>
    /// Rebuilt from ProtocolTypeName when loading, because System.Type itself cannot be
    /// XML-serialized.
    /// </summary>
    [XmlIgnore]
    public Type ProtocolType { get; private set; }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ProtocolTypeName
    {
        // Throws if ProtocolType is null, which happens when the name was never set or did not
        // resolve.
        get => ProtocolType.FullName;
        // Type.GetType resolves an unqualified name only from the calling assembly or mscorlib;
        // otherwise it returns null without throwing.
        set => ProtocolType = Type.GetType(value);
    }

    public string Name { get; set; }
}

/// <summary>
///     Configuration for order execution channel based on Google protocol buffers and ZeroMQ
/// </summary>
public class OEChannelConfiguration : ProtocolChannelConfiguration
{
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    private string protocolMetaFileName;

    private string encodingName;

    [XmlIgnore]
    public Encoding Encoding { get; private set; }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string EncodingName
    {
        // Writes back the name that set Encoding, so a saved configuration loads with the same
        // encoding. It is null if no encoding was ever set.
        get => encodingName;
        set
        {
            // Only these six exact, case-sensitive names are accepted. Any other value leaves
            // Encoding and the name unchanged, and Encoding stays null if nothing was set before.
            switch (value)
            {
                case "ASCII":
                    Encoding = Encoding.ASCII;
                    break;
                case "UTF8":
                    Encoding = Encoding.UTF8;
                    break;
                case "UTF32":
                    Encoding = Encoding.UTF32;
                    break;
                case "Unicode":
                    Encoding = Encoding.Unicode;
                    break;
                case "BigEndianUnicode":
                    Encoding = Encoding.BigEndianUnicode;
                    break;
                case "UTF7":
                    Encoding = Encoding.UTF7;
                    break;
                default:
                    return;
            }
            encodingName = value;
        }
    }

    [XmlIgnore]
    public ObjectMetaData ProtocolMetaData { get; private set; }

    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public string ProtocolMetaFileName
    {
        get => protocolMetaFileName;
        set
        {
            // The config server's OEChannel settings name the shipped layout (OEProtocolMetaData.xml)
            // by its file name, which is resolved beside the program.
            // The metadata is built first, so if Create throws, the stored file name keeps its
            // previous value.
            ProtocolMetaData = ObjectMetaData.Create(value);
            protocolMetaFileName = value;
        }
    }
}
