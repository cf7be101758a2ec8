/*
 * Which part a length counts: header, body or whole message.
 */
namespace Client.Communication.ProtocolChannel;

public enum LengthOf
{
    Header,
    Body,
    Message
}
