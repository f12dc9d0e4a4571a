/*
 * Socket connection lifecycle states; INIT is 0, the enum's default value.
 */
namespace Studio.Socket
{
    public enum ConnectionState
    {
        INIT,
        CONNECTED,
        CONNECTING,
        DISCONNECTED,
        DISCONNECTING,
        RECOVERING,
        RECOVERED
    }
}
