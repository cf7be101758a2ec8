using System.Reflection;
using System.Xml.Linq;

namespace Client.Communication.ProtocolChannel
{
    /// <summary>
    /// Layout of one order-entry message: header fields in order, body fields by tag and the
    /// length rule. Built from the attributes of a message class, or from a metadata file when
    /// the messages are dynamic (ExpandoObject), whose fields are then read and written by name.
    /// </summary>
    public class ObjectMetaData
    {
        public List<HeaderFieldMetaData> HeaderFieldsMetaData { get; }

        public Dictionary<int, BodyFieldMetaData> BodyFieldsMetaData { get; }

        public LengthMetaData LengthMetaData { get; }

        public ObjectMetaData(List<HeaderFieldMetaData> headerFieldsMetaData, Dictionary<int, BodyFieldMetaData> bodyFieldsMetaData, LengthMetaData lengthMetaData)
        {
            HeaderFieldsMetaData = headerFieldsMetaData;
            BodyFieldsMetaData = bodyFieldsMetaData;
            LengthMetaData = lengthMetaData;
        }

        /// <summary>
        /// Reads the metadata file, for example:
        /// <code>
        /// &lt;ObjectMetaData&gt;
        ///   &lt;Length LengthOf="Message" LengthLocation="PrependedToMessage" IncludeLengthBytes="No" /&gt;
        ///   &lt;Header Name="MessageTag" Type="System.Int32" /&gt;
        ///   &lt;Header Name="HdrBoothID" Type="System.Char[]" ArraySize="8" /&gt;
        ///   &lt;Body Tag="55" Name="Symbol" Type="System.String" /&gt;
        /// &lt;/ObjectMetaData&gt;
        /// </code>
        /// Header fields follow the file order. A body field without Type is written with the type
        /// its value has. FieldName on Length names the field that receives a header or body length.
        /// A relative file name is resolved against the program's folder, not the working directory.
        /// </summary>
        public static ObjectMetaData Create(string protocolMetaFileName)
        {
            var root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, protocolMetaFileName)).Root;
            var headerFields = root.Elements("Header")
                .Select(x => new HeaderFieldMetaData((string)x.Attribute("Name"), System.Type.GetType((string)x.Attribute("Type"), true), (int?)x.Attribute("ArraySize")))
                .ToList();
            var bodyFields = root.Elements("Body").ToDictionary(
                x => (int)x.Attribute("Tag"),
                x => new BodyFieldMetaData((string)x.Attribute("Name"), x.Attribute("Type") == null ? null : System.Type.GetType((string)x.Attribute("Type"), true)));

            var lengthInfo = new LengthMetaData();
            var length = root.Element("Length");
            if (length != null)
            {
                lengthInfo.LengthOf = Enum.Parse<LengthOf>((string)length.Attribute("LengthOf"));
                lengthInfo.LengthLocation = Enum.Parse<LengthLocation>((string)length.Attribute("LengthLocation"));
                lengthInfo.IncludeLengthBytes = Enum.Parse<IncludeLengthBytes>((string)length.Attribute("IncludeLengthBytes") ?? nameof(IncludeLengthBytes.No));
                var fieldName = (string)length.Attribute("FieldName");
                if (fieldName != null)
                {
                    lengthInfo.Setter = FieldMetaData.SetterByName(fieldName, typeof(int));
                }
            }
            return new ObjectMetaData(headerFields, bodyFields, lengthInfo);
        }
    }

    /// <summary>
    /// Typed accessors of one message field.
    /// </summary>
    public abstract class FieldMetaData
    {
        public System.Type DataType { get; protected set; }

        public Func<object, object> Getter { get; protected set; }

        public Action<object, object> Setter { get; protected set; }

        protected void SetAccessors(MemberInfo memberInfo)
        {
            switch (memberInfo)
            {
                case PropertyInfo property:
                    DataType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    Getter = property.GetValue;
                    Setter = (target, value) => property.SetValue(target, Convert(value, DataType));
                    break;
                case FieldInfo field:
                    DataType = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
                    Getter = field.GetValue;
                    Setter = (target, value) => field.SetValue(target, Convert(value, DataType));
                    break;
            }
        }

        protected void SetAccessors(string name, System.Type dataType)
        {
            DataType = dataType;
            Getter = target => target is IDictionary<string, object> fields
                ? (fields.TryGetValue(name, out var value) ? value : null)
                : target.GetType().GetProperty(name)?.GetValue(target) ?? target.GetType().GetField(name)?.GetValue(target);
            Setter = SetterByName(name, dataType);
        }

        /// <summary>
        /// Dictionaries (ExpandoObject) get an entry; other objects the property or field of that
        /// name.
        /// </summary>
        internal static Action<object, object> SetterByName(string name, System.Type dataType)
        {
            return (target, value) =>
            {
                if (target is IDictionary<string, object> fields)
                {
                    fields[name] = value;
                }
                else if (target.GetType().GetProperty(name) is { } property)
                {
                    property.SetValue(target, Convert(value, property.PropertyType));
                }
                else
                {
                    var field = target.GetType().GetField(name);
                    field.SetValue(target, Convert(value, field.FieldType));
                }
            };
        }

        /// <summary>
        /// Widens or narrows decoded numbers to the member's type, e.g. an int tag value into a
        /// long property. Strings and other values are passed on as they are, so a text value for
        /// a numeric member fails with ArgumentException.
        /// </summary>
        private static object Convert(object value, System.Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return value is IConvertible and not string && typeof(IConvertible).IsAssignableFrom(type) && !type.IsInstanceOfType(value)
                ? System.Convert.ChangeType(value, type)
                : value;
        }
    }

    public class HeaderFieldMetaData : FieldMetaData
    {
        /// <summary>
        /// Fixed size of a char[] or byte[] field, or null.
        /// </summary>
        public int? ArrLength { get; }

        private HeaderFieldMetaData(int? arraySize)
        {
            ArrLength = arraySize > 0 ? arraySize : null;
        }

        public HeaderFieldMetaData(string name, System.Type dataType, int? arraySize) : this(arraySize)
        {
            SetAccessors(name, dataType);
        }

        public static HeaderFieldMetaData Create(MemberInfo memberInfo, int? arraySize)
        {
            var metaData = new HeaderFieldMetaData(arraySize);
            metaData.SetAccessors(memberInfo);
            return metaData;
        }
    }

    public class BodyFieldMetaData : FieldMetaData
    {
        private BodyFieldMetaData()
        {
        }

        public BodyFieldMetaData(string name, System.Type dataType)
        {
            SetAccessors(name, dataType);
        }

        public static BodyFieldMetaData Create(MemberInfo memberInfo)
        {
            var metaData = new BodyFieldMetaData();
            metaData.SetAccessors(memberInfo);
            return metaData;
        }
    }

    /// <summary>
    /// The length rule. Unset values mean the message carries no length.
    /// </summary>
    public class LengthMetaData
    {
        public LengthOf? LengthOf { get; set; }

        public LengthLocation? LengthLocation { get; set; }

        public IncludeLengthBytes? IncludeLengthBytes { get; set; }

        public Action<object, object> Setter { get; set; }
    }
}
