/*
 * Hosts the local WebSocket endpoint twice, plain and TLS, both on the loopback address with ports
 * chosen at start. Initialize builds one call provider and one query provider shared by both
 * servers, hooks the event provider so raised events go to subscribed sessions, then starts each
 * server and records its port. Either server may stay null after a failed start, and sending and
 * disposal skip it.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using CalleLio.Configuration;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.Platforms.WebSocket;
using CalleLio.WebSocket.Call;
using CalleLio.WebSocket.Event;
using CalleLio.WebSocket.Query;
using WebSocketSharp.Server;

namespace CalleLio.WebSocket;

/// <summary>
/// AI 管理服务 WebSocket 服务：本机回环地址上的 ws 与 wss 两个服务端，端口由系统分配并记录，供本机其他程序查找
/// </summary>
internal class VelsatecAiWebSocketServer : IVelsatecAiWebSocketServer
{
    /// <summary>
    /// 行为服务所在的路径
    /// </summary>
    private const string ServicePath = "/";

    private readonly IServiceProvider _serviceProvider;
    private readonly IConfigurationService _configurationService;
    private readonly IPlatformImplWebSocketRecordService _recordService;

    private VelsatecAiWebSocketEventProvider? _eventProvider;
    private WebSocketServer? _server;
    private WebSocketServer? _secureServer;

    public VelsatecAiWebSocketServer(
        IServiceProvider serviceProvider,
        IConfigurationService configurationService,
        IPlatformImplWebSocketRecordService recordService)
    {
        _serviceProvider = serviceProvider;
        _configurationService = configurationService;
        _recordService = recordService;
    }

    /// <inheritdoc />
    public void Initialize()
    {
        // Created once and handed to every session of both servers, so all sessions share the same
        // providers.
        var callProvider = new VelsatecAiWebSocketCallProvider(_serviceProvider);
        callProvider.Initialize();
        var queryProvider = new VelsatecAiWebSocketQueryProvider(_serviceProvider);
        queryProvider.Initialize();

        _eventProvider = new VelsatecAiWebSocketEventProvider(_serviceProvider);
        // Attached before the event provider initializes; an event raised before the servers start
        // finds both null and reaches no session.
        _eventProvider.EventTriggered += (_, e) =>
            SendEventMessage(e.EventFullName, e.EventData, e.IsSecureCommunicationRequired);
        _eventProvider.Initialize();

        _server = Start(callProvider, queryProvider, false);
        _secureServer = Start(callProvider, queryProvider, true);
    }

    /// <summary>
    /// 在 127.0.0.1 的空闲端口上启动一个服务端并记录端口；wss 的服务端证书不可用时只记录错误，返回 null
    /// </summary>
    private WebSocketServer? Start(VelsatecAiWebSocketCallProvider callProvider,
        VelsatecAiWebSocketQueryProvider queryProvider, bool isSecure)
    {
        try
        {
            // websocket-sharp 不接受端口 0，因此先向系统取一个空闲端口
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Starting the listener binds a free loopback port picked by the system; stopping it
            // frees that number for the WebSocket server to bind.
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var server = new WebSocketServer(IPAddress.Loopback, port, isSecure);
            if (isSecure)
            {
                // A failure loading the certificate lands in the catch below, so only the wss
                // server is missing while the ws one keeps running.
                server.SslConfiguration.ServerCertificate = X509CertificateLoader.LoadPkcs12FromFile(
                    CertificateManager.ServerCertificatePath, CertificateManager.ServerCertificatePassword);
                // websocket-sharp defaults to SSL 3 and TLS 1.0, which current systems refuse; let the system choose
                server.SslConfiguration.EnabledSslProtocols = SslProtocols.None;
            }

            // Read once per start and captured for every session of this server.
            var isWsDebugLogEnabled = _configurationService.Debug.WsDebugLogEnabled;
            // The initializer runs for each new session, giving it the shared providers and
            // whether it sits on the secure server.
            server.AddWebSocketService<VelsatecAiWebSocketBehavior>(ServicePath,
                behavior => behavior.Initialize(callProvider, queryProvider, isSecure, isWsDebugLogEnabled));
            server.Start();
            _recordService.Record(port, isSecure);
            Log.Message($"[WebSocket] {(isSecure ? "wss" : "ws")} 服务已启动，端口 {port}");
            return server;
        }
        catch (Exception ex)
        {
            Log.Error($"[WebSocket] {(isSecure ? "wss" : "ws")} 服务启动失败", ex);
            return null;
        }
    }

    /// <inheritdoc />
    public void SendEventMessage(string eventFullName, string eventData, bool isSecureCommunicationRequired)
    {
        // Secure events go only to wss sessions, others to both servers; for example, if the wss
        // server failed to start, a secure event reaches nobody.
        WebSocketServer?[] servers = isSecureCommunicationRequired ? [_secureServer] : [_server, _secureServer];
        foreach (var server in servers)
        {
            if (server is null) continue;
            var sessions = server.WebSocketServices[ServicePath].Sessions;
            foreach (var session in sessions.Sessions.Where(x => x.IsSubscribed(eventFullName)))
            {
                try
                {
                    sessions.SendTo(eventData, session.ID);
                }
                catch (InvalidOperationException ex)
                {
                    // The session closed after it was listed.
                    Log.Error($"[WebSocket] 发送事件 {eventFullName} 失败", ex);
                }
            }
        }
    }

    public void Dispose()
    {
        // The event provider is disposed before the servers stop, so event delivery ends before
        // sessions close.
        _eventProvider?.Dispose();
        _server?.Stop();
        _secureServer?.Stop();
    }
}
