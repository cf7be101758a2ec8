/*
 * Converts objects to and from a binary wire format and exposes it through the IProtocolChannel
 * interface. Layouts are described by ObjectMetaData: either the one given at construction, or one
 * built by reflection from header, tag and length attributes. Header fields are written in
 * sequence order with no markers. Body fields follow as tag, type-code and value triples, and null
 * values are skipped. On serialization a length value can be computed and either stored in the
 * object or placed before the message. The header and body byte lists are shared by
 * CalculateLength, SetLength, ClearIfReserializeRequired and PrepareFinalBytes so that parts
 * already serialized can be reused. Deserialization reads primitives in place, then header fields,
 * then tagged body fields until the input ends.
 */
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using NLog;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Client.Communication.ProtocolChannel
{
    public partial class OEChannel : IProtocolChannel
    {
        private static OEChannel oeChannel;
        private static readonly object _lock = new object();
        private ObjectMetaData objectMetaData;

        /// <summary>
        /// Lazily creates one shared instance with double-checked locking. That instance comes from
        /// the private constructor, so it uses ASCII and has no configured metadata until the
        /// obsolete Initialize is called. Instances built from a configuration are separate
        /// objects.
        /// </summary>
        public static OEChannel Instance
        {
            get
            {
                if (oeChannel == null)
                {
                    lock (_lock)
                    {
                        if (oeChannel == null)
                        {
                            oeChannel = new OEChannel();
                        }
                    }
                }
                return oeChannel;
            }
        }

        public string ChannelName { get; set; }  
        private readonly Logger _logger = LogManager.GetLogger("ClientCommLogger");
        /// <summary>
        /// One-byte type codes written before each body value. string and char[] share 72, and
        /// double and decimal share 74.
        /// </summary>
        private Dictionary<Type, int> TypeIdentifierMap = new Dictionary<Type, int>() {
            {typeof(int),65},
            {typeof(uint),66},
            {typeof(bool),67},
            {typeof(long),70},
            {typeof(char),71},
            {typeof(char[]),72},
            {typeof(string),72},
            {typeof(float),73},
            {typeof(double),74},
            {typeof(decimal),74},
            {typeof(DateTime),75},
            {typeof(byte[]), 76},
        };

        /// <summary>
        /// Decodes type codes back to types. Code 72 always yields string and 74 yields double.
        /// Codes 68 and 69 are accepted on input and read as int and uint, but the serializer never
        /// writes them.
        /// </summary>
        private Dictionary<int, Type> InverseTypeIdentifierMap = new Dictionary<int, Type>()
        {
            {65, typeof(int)},
            {66, typeof(uint)},
            {67, typeof(bool)},
            {68, typeof(int) },
            {69, typeof(uint) },
            {70, typeof(long)},
            {71, typeof( char)},
            {72, typeof(string)},
            {73, typeof(float)},
            {74, typeof(double)},
            {75, typeof(DateTime)},
            {76,typeof(byte[])},
        };
        private Encoding encoding = Encoding.ASCII;
        private OEChannel()
        {
        }

        public OEChannel(OEChannelConfiguration oEChannelConfiguration)
        {
            encoding = oEChannelConfiguration.Encoding;
            objectMetaData = oEChannelConfiguration.ProtocolMetaData;
            ChannelName = oEChannelConfiguration.Name;
        }

        /// <summary>
        /// Kept for backwards compatibility. Use the constructor instead
        /// </summary>
        /// <param name="encoding"></param>
        /// <param name="objectMetaData"></param>
        [Obsolete]
        public void Initialize(Encoding encoding, ObjectMetaData objectMetaData)
        {
            this.encoding = encoding;
            this.objectMetaData = objectMetaData;
        }

        /// <summary>
        /// Builds metadata from public instance fields and properties. A type-level length
        /// attribute names the member that receives the computed length; a property of that name is
        /// preferred over a field. If neither exists, Setter stays unset.
        /// </summary>
        private ObjectMetaData ExtractMetaData(Type type)
        {
            var memberInfos = type.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>().Concat(
                    type.GetProperties(BindingFlags.Instance | BindingFlags.Public)).ToArray();
            var headerFields = new List<HeaderFieldMetaData>(memberInfos.Length);
            var bodyFields = new Dictionary<int, BodyFieldMetaData>();
            LengthMetaData lengthInfo;
            lengthInfo = new LengthMetaData();            
            var lengthAttribute = type.GetCustomAttribute<OEChannelLengthTagAttribute>();
            if (lengthAttribute != null)
            {
                lengthInfo.LengthOf = lengthAttribute.LengthOf;
                lengthInfo.LengthLocation = lengthAttribute.LengthLocation;
                lengthInfo.IncludeLengthBytes = lengthAttribute.IncludeLengthBytes;
                var propInfo = type.GetProperty(lengthAttribute.FieldName);
                var fieldInfo = type.GetField(lengthAttribute.FieldName);
                if (propInfo != null)
                {
                    lengthInfo.Setter = propInfo.SetValue;
                }
                else if (fieldInfo != null)
                {
                    lengthInfo.Setter = fieldInfo.SetValue;
                }
            }
            
            foreach (var memberInfo in memberInfos)
            {
                var headerAttribute = GetFirstAttribute<OEChannelHeaderAttribute>(memberInfo);
                if (headerAttribute != null)
                {
                    // Insert needs Sequence - 1 to be no greater than the number of header fields
                    // already added. For example, meeting Sequence 3 while only one field is in
                    // the list throws ArgumentOutOfRangeException.
                    headerFields.Insert(headerAttribute.Sequence - 1, HeaderFieldMetaData.Create(memberInfo, headerAttribute.ArraySize));
                }
                var propertyAttribute = GetFirstAttribute<OEChannelPropertyTagAttribute>(memberInfo);
                if (propertyAttribute != null)
                {
                    // Tags must be unique within the type. A duplicate tag makes Dictionary.Add
                    // throw ArgumentException.
                    bodyFields.Add(propertyAttribute.Tag, BodyFieldMetaData.Create(memberInfo));
                }
            }
            return new ObjectMetaData(headerFields, bodyFields, lengthInfo);
        }

        /// <summary>
        /// Inherited attributes are included. If several match, only the first one returned is
        /// used.
        /// </summary>
        private T GetFirstAttribute<T>(MemberInfo memberInfo) where T : Attribute
        {
            var attributes = memberInfo.GetCustomAttributes(typeof(T), true);
            if (attributes != null && attributes.Any())
            {
                return attributes.First() as T;
            }
            return null;
        }

        public byte[] Serialize<TRequest>(TRequest request)
        {
            var body = new List<byte>();
            SerializeInternal(request, body);
            return body.ToArray();
        }

        /// <summary>
        /// Serializes a part only when its list is still empty. Parts that CalculateLength already
        /// filled are reused, and only the part cleared by ClearIfReserializeRequired is produced
        /// again, now holding the length value set on the request.
        /// </summary>
        private void PrepareFinalBytes<TRequest>(TRequest request, List<byte> finalBytes, List<byte> headerBytes, List<byte> bodyBytes, ObjectMetaData metaInfo)
        {
            if (headerBytes.Count == 0) { SerializeInternalHeader(request, headerBytes, metaInfo); }
            if (bodyBytes.Count == 0) { SerializeInternalBody(request, bodyBytes, metaInfo); }
            finalBytes.AddRange(headerBytes);
            finalBytes.AddRange(bodyBytes);
        }

        /// <summary>
        /// Only the part that stores the length value is cleared, because its bytes were produced
        /// before the length was known.
        /// </summary>
        private static void ClearIfReserializeRequired(List<byte> headerBytes, List<byte> bodyBytes, ObjectMetaData metaInfo)
        {
            if (metaInfo.LengthMetaData?.LengthLocation == LengthLocation.Header)
            {
                headerBytes.Clear();
            }
            else if (metaInfo.LengthMetaData?.LengthLocation == LengthLocation.Body)
            {
                bodyBytes.Clear();
            }
        }

        /// <summary>
        /// For PrependedToMessage the length is appended to finalBytes, so it comes before header
        /// and body only if this runs before PrepareFinalBytes. For Header or Body it is written
        /// into the request through the metadata setter. With no length metadata, nothing happens.
        /// </summary>
        private void SetLength<TRequest>(TRequest request, List<byte> finalBytes, ObjectMetaData metaInfo, int length)
        {
            var lengthLocation = metaInfo.LengthMetaData?.LengthLocation;

            if (lengthLocation.HasValue)
            {
                switch (lengthLocation.Value)
                {
                    case LengthLocation.PrependedToMessage:
                        SerializeInternal(length, finalBytes);
                        break;

                    case LengthLocation.Header:
                    case LengthLocation.Body:
                        if (request != null)
                        {
                            metaInfo.LengthMetaData?.Setter(request, length);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills whichever lists are needed to measure the length. For example, a 10-byte header
        /// and 20-byte body with LengthOf.Message and IncludeLengthBytes.Yes give 30 + 4 = 34 when
        /// the length is prepended. With no length metadata the result is 0.
        /// </summary>
        private int CalculateLength<TRequest>(TRequest request, List<byte> headerBytes, List<byte> bodyBytes, ObjectMetaData metaInfo)
        {
            int length = 0;
            switch(metaInfo.LengthMetaData?.LengthOf)
            {
                case LengthOf.Header:
                    SerializeInternalHeader(request, headerBytes, metaInfo);
                    length = headerBytes.Count;
                    break;

                case LengthOf.Body:
                    SerializeInternalBody(request, bodyBytes, metaInfo);
                    length = bodyBytes.Count;
                    break;

                case LengthOf.Message:
                    SerializeInternalHeader(request, headerBytes, metaInfo);
                    SerializeInternalBody(request, bodyBytes, metaInfo);
                    length = headerBytes.Count + bodyBytes.Count;
                    break;
            }
            switch(metaInfo.LengthMetaData?.IncludeLengthBytes)
            {
                case IncludeLengthBytes.Yes:
                    // A length stored in the header or body is already counted in those bytes, so
                    // the 4 extra bytes are added only for a prepended length.
                    if (metaInfo.LengthMetaData?.LengthLocation != LengthLocation.Header && metaInfo.LengthMetaData?.LengthLocation != LengthLocation.Body)
                    {
                        length += 4;
                    }
                    break;
            }
            return length;
        }

        private void SerializeInternalBody<TRequest>(TRequest request, List<byte> bytes, ObjectMetaData metaInfo)
        {
            foreach (var bodyField in metaInfo.BodyFieldsMetaData)
            {
                SerializeInternalBodyField(request, bodyField, bytes);
            }
        }

        private void SerializeInternalHeader<TRequest>(TRequest request, List<byte> bytes, ObjectMetaData metaInfo)
        {
            foreach (var headerField in metaInfo.HeaderFieldsMetaData)
            {
                SerializeInternalHeaderField(request, headerField, bytes);
            }
        }

        private void SerializeInternalByteArr(byte[] data, List<byte> bytes)
        {
            // The 4-byte length prefix uses BitConverter, so its byte order follows the machine.
            bytes.AddRange(BitConverter.GetBytes(data.Length));
            bytes.AddRange(data);
        }

        private void SerializeInternalString(string data, Encoding encoding, List<byte> bytes)
        {
            if (encoding == null)
            {
                encoding = Encoding.Default;
            }

            // The prefix is the character count, not the encoded byte count.
            // DeserializeInternalString reads it back as a count of characters to decode.
            bytes.AddRange(BitConverter.GetBytes(data.Length));
            SerializeInternalStringWithoutLength(data, encoding, bytes);
        }

        private void SerializeInternalStringWithoutLength(string data, Encoding encoding, List<byte> bytes)
        {
            bytes.AddRange(encoding.GetBytes(data));
        }

        private void SerializeInternalHeaderField<TRequest>(TRequest request, HeaderFieldMetaData headerField, List<byte> bytes)
        {
            // A null value becomes the type's default from GetDefault, so header fields keep their
            // fixed positions.
            var dataObj = headerField.Getter.Invoke(request);

            if (dataObj == null)
            {
                dataObj = GetDefault(headerField);
            }

            if (headerField.DataType == typeof(char[]) && (dataObj as string) != null)
            {
                dataObj = (dataObj as string).ToCharArray();
            }
            else if (headerField.DataType == typeof(string) && (dataObj as char[]) != null)
            {
                dataObj = new string(dataObj as char[]);
            }
            else
            {
                // Any other value is converted to the declared type. Convert.ChangeType throws
                // when the value cannot be converted.
                dataObj = Convert.ChangeType(dataObj, headerField.DataType);
            }
            switch (dataObj)
            {
                case byte[] arr:
                    if (headerField.ArrLength != null)
                    {
                        // A fixed ArrLength truncates or zero-pads. With ArrLength 4, a 6-byte
                        // array writes its first 4 bytes, and a 2-byte array writes 2 bytes plus 2
                        // zeros.
                        var byteArr = new byte[headerField.ArrLength.Value];

                        Buffer.BlockCopy(arr, 0, byteArr, 0, Math.Min(arr.Length, headerField.ArrLength.Value));
                        bytes.AddRange(byteArr);
                    }
                    else
                    {
                        bytes.AddRange(arr);
                    }
                    break;
                case char[] charArr:
                    if (headerField.ArrLength != null)
                    {
                        var newArr = new char[headerField.ArrLength.Value];
                        // BlockCopy counts bytes, so the character count is doubled for 2-byte
                        // chars. Unfilled slots stay '\0', and each char is then serialized on its
                        // own.
                        Buffer.BlockCopy(charArr, 0, newArr, 0, Math.Min(charArr.Length, headerField.ArrLength.Value) * 2);
                        bytes.AddRange(newArr.Select(x => Serialize(x)).SelectMany(x => x));
                    }
                    else
                    {
                        bytes.AddRange(charArr.Select(x => Serialize(x)).SelectMany(x => x));
                    }
                    break;
                default:
                    SerializeInternal(dataObj, bytes);
                    break;
            }
        }

        /// <summary>
        /// Value types get their zero value, and arrays with a nonzero ArrLength get a zero-filled
        /// array of that length. Strings and arrays without a length get null.
        /// </summary>
        private object GetDefault(HeaderFieldMetaData headerFieldMetaData)
        {
            if (headerFieldMetaData.DataType.IsValueType)
            {
                return Activator.CreateInstance(headerFieldMetaData.DataType);
            }
            else if (headerFieldMetaData.DataType.IsArray)
            {
                if (headerFieldMetaData.ArrLength != null && headerFieldMetaData.ArrLength.Value != 0)
                {

                    return Array.CreateInstance(headerFieldMetaData.DataType.GetElementType(), headerFieldMetaData.ArrLength.Value);
                }
            }
            return null;

        }

        private void SerializeInternalBodyField<TRequest>(TRequest request, KeyValuePair<int, BodyFieldMetaData> bodyField, List<byte> bytes)
        {
            // A null value writes nothing, not even the tag, so that field is absent on the wire.
            var dataObj = bodyField.Value.Getter.Invoke(request);

            if (dataObj != null)
            {
                var type = dataObj.GetType();

                // A declared DataType overrides the runtime type, so the value is converted to it
                // before it is written.
                if (bodyField.Value.DataType != null)
                {
                    type = bodyField.Value.DataType;
                }

                if (!TypeIdentifierMap.ContainsKey(type))
                {
                    throw new InvalidDataException($"Type {type} is not compatible with serializer");
                }

                // The tag is written as 2 bytes; Convert.ToInt16 throws OverflowException outside
                // the short range. The 1-byte type code follows, then the value, giving 3 bytes of
                // overhead per field.
                bytes.AddRange(Serialize(Convert.ToInt16(bodyField.Key)));


                bytes.AddRange(Serialize(Convert.ToByte(TypeIdentifierMap[type])));

                bytes.AddRange(Serialize(Convert.ChangeType(dataObj, type)));
            }
        }

        /// <summary>
        /// Every byte must be consumed. Body errors that are only logged leave bytes unread, and
        /// this check then turns them into an InvalidDataException.
        /// </summary>
        public T Deserialize<T>(byte[] responseBytes)
        {
            int bytesConsumedIndex = 0;
            var response = (T)DeserializeInternal(responseBytes, typeof(T), ref bytesConsumedIndex);
            if (bytesConsumedIndex != responseBytes.Length)
            {
                throw new InvalidDataException($"Unable to deserialize data completely");
            }
            return response;
        }

        private object DeserializeInternal(byte[] responseBytes, Type type, ref int bytesConsumed)
        {
            if (type == typeof(char[]))
            {
                return (DeserializeInternalString(responseBytes, encoding, ref bytesConsumed) as string)?.ToCharArray();
            }

            if (type == typeof(string))
            {
                return DeserializeInternalString(responseBytes, encoding, ref bytesConsumed);
            }
            if (type == typeof(byte[]))
            {
                return DeserializeInternalByteArr(responseBytes, ref bytesConsumed);
            }
            if (type == typeof(bool))
            {
                // Each primitive is read at the current offset, and the offset is advanced by its
                // fixed size.
                var result = BitConverter.ToBoolean(responseBytes, bytesConsumed);
                bytesConsumed += 1;
                return result;
            }
            if (type == typeof(char))
            {
                // One char is decoded with the channel encoding and has no length prefix.
                return (DeserializeInternalStringWithoutLength(responseBytes, encoding, 1, ref bytesConsumed) as string).FirstOrDefault();
            }
            if (type == typeof(byte))
            {
                return responseBytes[bytesConsumed++];
            }
            if (type == typeof(short))
            {
                var result = BitConverter.ToInt16(responseBytes, bytesConsumed);
                bytesConsumed += 2;
                return result;
            }
            if (type == typeof(double))
            {
                var result = BitConverter.ToDouble(responseBytes, bytesConsumed);
                bytesConsumed += 8;
                return result;
            }
            if (type == typeof(long))
            {
                var result = BitConverter.ToInt64(responseBytes, bytesConsumed);
                bytesConsumed += 8;
                return result;
            }
            if (type == typeof(ulong))
            {
                var result = BitConverter.ToUInt64(responseBytes, bytesConsumed);
                bytesConsumed += 8;
                return result;
            }
            if (type == typeof(int))
            {
                var result = BitConverter.ToInt32(responseBytes, bytesConsumed);
                bytesConsumed += 4;
                return result;
            }
            if (type == typeof(uint))
            {
                var result = BitConverter.ToUInt32(responseBytes, bytesConsumed);
                bytesConsumed += 4;
                return result;
            }
            if (type == typeof(float))
            {
                var result = BitConverter.ToSingle(responseBytes, bytesConsumed);
                bytesConsumed += 4;
                return result;
            }

            if (type == typeof(DateTime))
            {
                // Eight bytes in total: day, month, hour, minute, second and millisecond take one
                // byte each, then the year takes 2 bytes. Milliseconds therefore cannot exceed
                // 255.
                var day = Convert.ToInt32(responseBytes[bytesConsumed++]);
                var month = Convert.ToInt32(responseBytes[bytesConsumed++]);
                var hour = Convert.ToInt32(responseBytes[bytesConsumed++]);
                var min = Convert.ToInt32(responseBytes[bytesConsumed++]);
                var sec = Convert.ToInt32(responseBytes[bytesConsumed++]);
                var msec = Convert.ToInt32(responseBytes[bytesConsumed++]);
                var year = BitConverter.ToInt16(responseBytes, bytesConsumed); bytesConsumed += 2;

                return new DateTime(year, month, day, hour, min, sec, msec);
            }

            // Configured metadata, when present, is used for every composite type. Otherwise the
            // type is reflected on each call. The type needs a parameterless constructor for
            // Activator.CreateInstance.
            var objectMetaInfo = this.objectMetaData != null ? this.objectMetaData : ExtractMetaData(type);
            var response = Activator.CreateInstance(type);

            foreach (var headerField in objectMetaInfo.HeaderFieldsMetaData)
            {
                DeserializeInternalHeader(response, responseBytes, headerField, ref bytesConsumed);
            }
            DeserializeInternalBody(response, responseBytes, objectMetaInfo.BodyFieldsMetaData, ref bytesConsumed);
            return response;
        }

        private object DeserializeInternalByteArr(byte[] responseBytes, ref int bytesConsumed)
        {
            var len = BitConverter.ToInt32(responseBytes, bytesConsumed);
            bytesConsumed += 4;
            // A negative length, or one longer than the bytes left, throws before any copy is
            // made.
            if (len < 0 || len > responseBytes.Length - bytesConsumed)
            {
                throw new InvalidDataException("Incomplete data.");
            }
            return DeserializeInternalByteArrWithoutLength(responseBytes, len, ref bytesConsumed);
        }

        private object DeserializeInternalByteArrWithoutLength(byte[] responseBytes, int len, ref int bytesConsumed)
        {
            var retBytes = new byte[len];
            Buffer.BlockCopy(responseBytes, bytesConsumed, retBytes, 0, len);
            bytesConsumed += len;
            return retBytes;
        }

        private object DeserializeInternalString(byte[] responseBytes, Encoding encoding, ref int bytesConsumed)
        {
            var len = BitConverter.ToInt32(responseBytes, bytesConsumed);
            bytesConsumed += 4;
            if (len < 0 || len > responseBytes.Length - bytesConsumed)
            {
                throw new InvalidDataException("Incomplete data.");
            }
            return DeserializeInternalStringWithoutLength(responseBytes, encoding, len, ref bytesConsumed);
        }

        /// <summary>
        /// Decodes up to len characters from the current offset. For multi-byte encodings the bytes
        /// used can exceed len. With len 0 the result is an empty string and no bytes are consumed.
        /// Fewer decoded chars than len throws.
        /// </summary>
        private object DeserializeInternalStringWithoutLength(byte[] responseBytes, Encoding encoding, int len, ref int bytesConsumed)
        {
            var charArr = new char[len];
            var charsUsed = len;

            if (len > 0)
            {
                // flush is false, so decoder state is not flushed at the end of this read.
                encoding.GetDecoder().Convert(responseBytes, bytesConsumed, responseBytes.Length - bytesConsumed, charArr, 0, len, false, out var bytesUsed, out charsUsed, out _);
                bytesConsumed += bytesUsed;
            }
            if (charsUsed == len)
            {
                return new string(charArr);
            }
            throw new InvalidDataException("Incomplete data.");
        }

        private void DeserializeInternalHeader<T>(T response, byte[] responseBytes, HeaderFieldMetaData headerField, ref int bytesConsumed)
        {
            try
            {
                // Fixed-length arrays in the header are read without a length prefix, matching how
                // header arrays are written. ArrLength is therefore required.
                if (headerField.DataType == typeof(char[]))
                {
                    if (!headerField.ArrLength.HasValue)
                    {
                        throw new InvalidOperationException($"Meta Data doesnot contains array length. ");
                    }

                    headerField.Setter(response, (DeserializeInternalStringWithoutLength(responseBytes, encoding, headerField.ArrLength.Value, ref bytesConsumed) as string).ToCharArray());
                }
                else if (headerField.DataType == typeof(byte[]))
                {
                    if (!headerField.ArrLength.HasValue)
                    {
                        throw new InvalidOperationException($"Meta Data doesnot contains array length. ");
                    }

                    headerField.Setter(response, DeserializeInternalByteArrWithoutLength(responseBytes, headerField.ArrLength.Value, ref bytesConsumed));
                }
                else
                {
                    headerField.Setter(response, DeserializeInternal(responseBytes, headerField.DataType, ref bytesConsumed));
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

        private void DeserializeInternalBody(object response, byte[] responseBytes, Dictionary<int, BodyFieldMetaData> bodyField, ref int bytesConsumed)
        {
            try
            {
                // Reads tag, type code and value triples until the input ends. The body must
                // therefore be the last thing in the buffer.
                while (bytesConsumed != responseBytes.Length)
                {
                    var tag = (short)DeserializeInternal(responseBytes, typeof(short), ref bytesConsumed);
                    var typeIdentifier = (byte)DeserializeInternal(responseBytes, typeof(byte), ref bytesConsumed);

                    // An unknown code throws here; the outer catch logs it and stops the loop. The
                    // unread bytes then make Deserialize fail its length check.
                    if (!InverseTypeIdentifierMap.ContainsKey(typeIdentifier))
                    {
                        throw new InvalidOperationException($"Unkknown Type {typeIdentifier} found.");
                    }

                    var type = InverseTypeIdentifierMap[typeIdentifier];
                    object retVal = null;
                    try
                    {
                        retVal = DeserializeInternal(responseBytes, type, ref bytesConsumed);
                        // Values whose tag has no matching field are still read, so the offset
                        // stays aligned, and are then dropped.
                        if (bodyField.TryGetValue(tag, out var bodyFieldMetaData))
                        {
                            bodyFieldMetaData.Setter(response, retVal);
                        }
                    }
                    catch (ArgumentException)
                    {
                        //check if string needs to set to char[]
                        if (type == typeof(string))
                        {
                            if (bodyField.TryGetValue(tag, out var bodyFieldMetaData))
                            {
                                bodyFieldMetaData.Setter(response, (retVal as string).ToCharArray());
                            }
                        }
                        else
                        {
                            throw;
                        }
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
        /// <summary>
        /// Only byte-array input is supported; the text overloads always throw
        /// NotSupportedException.
        /// </summary>
        public T Deserialize<T>(TextReader reader)
        {
            throw new NotSupportedException();
        }

        public T Deserialize<T>(string response)
        {
            throw new NotSupportedException();
        }
    }
}
