/*
 * Contract for recording by port number and a secure flag.
 */
namespace CalleLio.Platforms.WebSocket;

public interface IPlatformImplWebSocketRecordService
{
    void Record(int port, bool isSecure);
}
