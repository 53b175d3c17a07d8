/*
 * Tracks whether a connection is down, up, or being re-established.
 */
namespace NetUse.Configuration
{
    public enum ConnectionStatus
    {
        Disconnected = 0,
        Connected = 1,
        Reconnecting = 2
    }
}
