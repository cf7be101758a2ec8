using System.Collections;
using FlexBuffers;

namespace Client.Communication.ProtocolChannel
{
    /// <summary>
    /// Writer half: a request goes out as the replies come in, a root vector of [tag, value]
    /// pairs. Dictionaries keep their keys (e.g. {1: "AAPL"}); other objects are first turned into
    /// protocol tags by ConvertObjectToDictionary.
    /// </summary>
    public partial class FlexBufferChannel
    {
        private byte[] SerializeInternal(object request)
        {
            var dictionary = request as IDictionary ?? ConvertObjectToDictionary(request);
            return FlexBufferBuilder.Vector(root => SerializeIDicitonary(dictionary, root));
        }

        /// <summary>
        /// Signed integers, enums and chars go out as Int, unsigned ones as Uint, every floating
        /// type as Float. Nested dictionaries become vectors of pairs, other collections vectors of
        /// their items.
        /// </summary>
        private void SerializeInternal(object value, IFlexBufferVectorBuilder builder)
        {
            switch (value)
            {
                case null:
                    builder.AddNull();
                    break;
                case string text:
                    builder.Add(text);
                    break;
                case bool flag:
                    builder.Add(flag);
                    break;
                case byte[] blob:
                    builder.Add(blob);
                    break;
                case float or double or decimal:
                    builder.Add(Convert.ToDouble(value));
                    break;
                case byte or ushort or uint or ulong:
                    builder.Add(Convert.ToUInt64(value));
                    break;
                case IDictionary map:
                    builder.Vector(inner => SerializeIDicitonary(map, inner));
                    break;
                case IEnumerable items:
                    builder.Vector(inner =>
                    {
                        foreach (var item in items)
                        {
                            SerializeInternal(item, inner);
                        }
                    });
                    break;
                default:
                    builder.Add(Convert.ToInt64(value));
                    break;
            }
        }
    }
}
