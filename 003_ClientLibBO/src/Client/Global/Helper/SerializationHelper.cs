using System.Xml.Serialization;

namespace Client.Global.Helper;

/// <summary>
/// XML (de)serialization of whole objects to and from strings, as the settings server stores them.
/// </summary>
public static class SerializationHelper
{
    public static string SerializeToXmlString<T>(T obj)
    {
        using var writer = new StringWriter();
        new XmlSerializer(typeof(T)).Serialize(writer, obj);
        return writer.ToString();
    }

    public static T DeserializeFromXMLString<T>(string xml)
    {
        using var reader = new StringReader(xml);
        return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
    }
}
