/*
 * Two heartbeat message kinds; Ping is the zero value.
 */
namespace Client.Communication;

public enum HeartbeatType
{
    Ping,
    Pong
}
