/*
 * Turns delimited key=value text into typed objects. The string Deserialize creates an instance of
 * the target type and splits the message into pairs with ParseMessage. It then applies each value
 * through the setter registered for its numeric tag in the metadata given to Initialize, so
 * Initialize must run before that overload is used. The byte-array overload returns a new instance
 * of the type without reading the bytes. Serialize and the TextReader overload throw
 * NotSupportedException. Instance gives one shared object; the public constructor builds further
 * ones named from configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NLog;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;


namespace Client.Communication.ProtocolChannel
{
    public class RiskChannel : IProtocolChannel
    {
        // Singleton instance
        private static RiskChannel oeChannel;
        private ObjectMetaData objectMetaData;

        /// <summary>
        /// Double-checked locking. The outer null test avoids taking the lock once the instance
        /// exists. The inner test stops two threads that both saw null from each creating an
        /// instance.
        /// </summary>
        public static RiskChannel Instance
        {
            get
            {
                if (oeChannel == null)
                {
                    lock (_lock)
                    {
                        if (oeChannel == null)
                        {
                            oeChannel = new RiskChannel();
                        }
                    }
                }
                return oeChannel;
            }
        }

        private static readonly NLog.ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        private static readonly object _lock = new object();
        private Encoding encoding = Encoding.ASCII;

        // The channel name for configuration purpose.
        public string ChannelName { get; set; }

        private RiskChannel() {}

        /// <summary>
        /// An instance built here has no metadata until Initialize is called.
        /// </summary>
        public RiskChannel(ProtocolChannelConfiguration riskChannelConfiguration)
        {
            ChannelName = riskChannelConfiguration.Name;
        }

        [Obsolete]
        public void Initialize(Encoding encoding, ObjectMetaData objectMetaData)
        {
            this.encoding = encoding;
            this.objectMetaData = objectMetaData;
        }

        public T Deserialize<T>(byte[] responseBytes)
        {
            return (T) DeserializeInternal(responseBytes, typeof(T));
    
        }


        private object DeserializeInternal(byte[] responseBytes, Type type)
        {
            var response = Activator.CreateInstance(type);

            return response;
        }

        public T Deserialize<T>(string response)
        {
            return (T) DeserializeInternal(response, typeof(T));

        }

        /// <summary>
        /// Each key must parse as an int. A non-numeric key throws FormatException, which is not
        /// caught here. An unknown tag throws InvalidOperationException, which is logged and stops
        /// the loop, leaving fields already set in place.
        /// </summary>
        private void DeserializeInternalBody(object response, Dictionary<string, string> bodyFields,
                                                    Dictionary<int, BodyFieldMetaData> metaData)
        {
            try
            {
                foreach (KeyValuePair<string, string> keyValuePair in bodyFields)
                {
                    var tag = Convert.ToInt32(keyValuePair.Key);
                    if (!metaData.ContainsKey(tag))
                    {
                        throw new InvalidOperationException($"Unkknown Tag {tag} found.");
                    }

                    var fieldMetaData = metaData[tag];
                    // An ArgumentException from a setter skips only that field, and the loop goes
                    // on to the next one.
                    try
                    {
                        fieldMetaData.Setter.Invoke(response, keyValuePair.Value);
                    }
                    catch (ArgumentException)
                    {
                        // This arises when message conatins NULL for a value field
                        continue;
                    }                    
                }
            }
            catch (InvalidDataException e)
            {
                _logger.Error(e, e.Message);
            }
            catch (InvalidOperationException e)
            {
                _logger.Error(e, e.Message);
            }
        }
       

        private object DeserializeInternal(string responseMsg, Type type)
        {
            var response = Activator.CreateInstance(type);

            // Fields are split on Global.FieldSeparator, not on ParseMessage's default '|'.
            var bodyFieldKeyValues = ParseMessage(responseMsg, "=", Global.FieldSeparator.ToString() );

            // objectMetaData is set only by Initialize; if it is unset, this line throws
            // NullReferenceException.
            DeserializeInternalBody(response, bodyFieldKeyValues, objectMetaData.BodyFieldsMetaData);

            return response;
        }

        public T Deserialize<T>(TextReader reader)
        {
            throw new NotSupportedException();
        }

        public byte[] Serialize<TRequest>(TRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads all pairs from one regex match. Keys and values may be wrapped in ' or " quotes,
        /// and a backslash escapes the quote inside them. Unquoted values stop at the item
        /// separator. Example: "1=A|2=B" gives {1: A, 2: B}. Input with no '=' gives an empty
        /// dictionary.
        /// </summary>
        public static Dictionary<string, string> ParseMessage(String stResponse, String KeyValueSeparator = "=", String ItemSeparator = "|")
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            var pattern = string.Format(
                 @"(?:(?:(?:(?:([""'])(?<Key>(?:(?=(\\?))\2.)*?)\1)|(?<Key>[^\""{0}{1}]*))(\=)(?:(?:([""'])(?<Value>(?:(?=(\\?))\2.)*?)\1)|(?<Value>[^\""{1}]*)))({1}|$))+", Regex.Escape(KeyValueSeparator),
            Regex.Escape(ItemSeparator));


            var regex = new Regex(pattern, RegexOptions.Compiled);

            var match = regex.Match(stResponse);

            // If the numbers of key and value captures differ, an empty dictionary is returned
            // instead of a partial one.
            if (!(match.Groups["Key"].Captures.Count == match.Groups["Value"].Captures.Count))
                return d;
            // Keys and values are paired in capture order, and a repeated key keeps its last
            // value, so "1=A|1=B" maps 1 to B.
            foreach (var item in (match.Groups["Key"].Captures.OfType<object>().Zip(match.Groups["Value"].Captures.OfType<object>(), (key, value) => new { Key = ((dynamic)key).Value as string, Value = ((dynamic)value).Value as string })).ToList())
                if (!d.ContainsKey(item.Key))
                    d.Add(item.Key, item.Value);
                else
                    d[item.Key] = item.Value;
            return d;
        }
    }
}
