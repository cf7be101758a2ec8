/*
 * Where a message's length field sits; Header is the default.
 */
namespace Client.Communication.ProtocolChannel;

public enum LengthLocation
{
    Header,
    Body,
    PrependedToMessage
}
