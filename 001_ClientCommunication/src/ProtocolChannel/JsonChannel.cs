/*
 * Turns objects into UTF-8 JSON bytes and back with Json.NET, and the byte and reader overloads
 * both reduce to the string overload.
 */
using System.IO;
using System.Text;
using Client.Communication.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Client.Communication.ProtocolChannel
{
    /// <summary>
    /// UTF-8 JSON. ExpandoObject targets are read with nested objects as ExpandoObject and JSON
    /// integers as Int64.
    /// </summary>
    public class JsonChannel : IProtocolChannel
    {
        private static readonly Lazy<JsonChannel> instance = new(() => new JsonChannel());
        /// <summary>
        /// Only deserialization passes this converter, so serialization uses Json.NET's defaults.
        /// </summary>
        private static readonly JsonConverter[] converters = { new ExpandoObjectConverter() };

        public static JsonChannel Instance => instance.Value;

        public string ChannelName { get; set; }

        private JsonChannel()
        {
        }

        public byte[] Serialize<TRequest>(TRequest request)
        {
            // The output uses Json.NET's default settings, with no indentation.
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
        }

        public T Deserialize<T>(byte[] responseBytes)
        {
            return Deserialize<T>(Encoding.UTF8.GetString(responseBytes));
        }

        public T Deserialize<T>(TextReader reader)
        {
            // This reads everything left in the reader into one string first, so the whole payload
            // sits in memory at once.
            return Deserialize<T>(reader.ReadToEnd());
        }

        public T Deserialize<T>(string response)
        {
            return JsonConvert.DeserializeObject<T>(response, converters);
        }
    }
}
