namespace Client.Communication.ProtocolChannel
{
    /// <summary>
    /// Encoder half of the order-entry channel: little-endian primitives as the decoder reads
    /// them, strings and byte arrays with an int length prefix, and objects as
    /// [length][header][body] following their metadata.
    /// </summary>
    public partial class OEChannel
    {
        private void SerializeInternal(object data, List<byte> bytes)
        {
            switch (data)
            {
                case null:
                    break;
                case byte value:
                    bytes.Add(value);
                    break;
                case bool value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                case short value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                case int value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                case uint value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                case long value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                case ulong value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                case float value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                case double value:
                    bytes.AddRange(BitConverter.GetBytes(value));
                    break;
                // decimal shares the double type identifier, so it goes out as a double.
                case decimal value:
                    bytes.AddRange(BitConverter.GetBytes((double)value));
                    break;
                case char value:
                    bytes.AddRange(encoding.GetBytes(new[] { value }));
                    break;
                case char[] value:
                    SerializeInternalString(new string(value), encoding, bytes);
                    break;
                case string value:
                    SerializeInternalString(value, encoding, bytes);
                    break;
                case byte[] value:
                    SerializeInternalByteArr(value, bytes);
                    break;
                // Day, month, hour, minute, second and millisecond as single bytes (the
                // millisecond keeps its low byte), then the year as a short.
                case DateTime value:
                    bytes.AddRange(new[] { (byte)value.Day, (byte)value.Month, (byte)value.Hour, (byte)value.Minute, (byte)value.Second, (byte)value.Millisecond });
                    bytes.AddRange(BitConverter.GetBytes((short)value.Year));
                    break;
                default:
                    SerializeInternalObject(data, bytes);
                    break;
            }
        }

        /// <summary>
        /// The length is computed on the serialized sections, then prepended or stored in its
        /// field (that section is then serialized again with it), before header and body go out.
        /// </summary>
        private void SerializeInternalObject(object request, List<byte> bytes)
        {
            var metaInfo = objectMetaData ?? ExtractMetaData(request.GetType());
            var headerBytes = new List<byte>();
            var bodyBytes = new List<byte>();

            var length = CalculateLength(request, headerBytes, bodyBytes, metaInfo);
            SetLength(request, bytes, metaInfo, length);
            ClearIfReserializeRequired(headerBytes, bodyBytes, metaInfo);
            PrepareFinalBytes(request, bytes, headerBytes, bodyBytes, metaInfo);
        }
    }
}
