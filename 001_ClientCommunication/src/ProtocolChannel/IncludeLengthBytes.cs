/*
 * None, Yes and No are distinct values, so the default None differs from No.
 */
namespace Client.Communication.ProtocolChannel;

public enum IncludeLengthBytes
{
    None,
    Yes,
    No
}
