/*
 * Routes WebSocket query requests to module handlers by the first segment of the request path.
 * Initialize must run first: it resolves the services and builds a fixed handler list. QueryAsync
 * then picks the first matching handler and wraps its result, or a no-matched-path error, in a
 * response that echoes the request's id and method.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Classroom;
using CalleLio.Device;
using CalleLio.Environment;
using CalleLio.Media;
using CalleLio.Platforms.Media;
using CalleLio.WebSocket.Models;
using CalleLio.WebSocket.Query.Handlers;

namespace CalleLio.WebSocket.Query;

/// <summary>
/// WebSocket Query 提供类
/// </summary>
internal class VelsatecAiWebSocketQueryProvider
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Null until Initialize runs; QueryAsync refuses to work while it is null.
    /// </summary>
    private IReadOnlyList<IVelsatecAiWebSocketQueryHandler>? _queryHandlers;

    public VelsatecAiWebSocketQueryProvider(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// 初始化 WebSocket Query 提供类
    /// </summary>
    public void Initialize()
    {
        // GetRequiredService throws when a service is not registered, so Initialize fails before
        // any handler list exists.
        var deviceService = _serviceProvider.GetRequiredService<IDeviceService>();
        var environmentService = _serviceProvider.GetRequiredService<IEnvironmentService>();
        var mediaProxyService = _serviceProvider.GetRequiredService<IEdgeMediaProxyService>();
        var mediaCaptureService = _serviceProvider.GetRequiredService<IPlatformImplMediaCaptureService>();
        var classroomService = _serviceProvider.GetRequiredService<IAiClassroomService>();

        _queryHandlers =
        [
            new VelsatecAiWebSocketDnssdModuleQueryHandler(environmentService),
            new VelsatecAiWebSocketModulesModuleQueryHandler(deviceService, environmentService),
            new VelsatecAiWebSocketDeviceModuleQueryHandler(deviceService, environmentService, mediaProxyService, mediaCaptureService),
            new VelsatecAiWebSocketFeedbackModuleQueryHandler(classroomService, mediaProxyService)
        ];
    }

    /// <summary>
    /// 处理一个 Query 请求，path 的各段依次为模块名和节点名
    /// </summary>
    /// <exception cref="InvalidOperationException">未先调用 <see cref="Initialize"/> 方法时抛出</exception>
    public async Task<VelsatecAiWebSocketQueryResponseData> QueryAsync(VelsatecAiWebSocketQueryRequestData requestData, bool isSecure)
    {
        if (_queryHandlers is null) throw new InvalidOperationException("未初始化 Query 处理程序");

        // A missing Params or Path becomes an empty array, so a request without a path ends in the
        // no-matched-path result.
        var nodes = requestData.Params?.Path ?? [];
        // List order decides: with duplicate module names only the earlier handler is reached, and
        // under the base IsMatchedHandler an empty path matches none.
        var handler = _queryHandlers.FirstOrDefault(x => x.IsMatchedHandler(nodes));
        return new VelsatecAiWebSocketQueryResponseData
        {
            Id = requestData.Id,
            Method = requestData.Method,
            Result = handler is null
                ? VelsatecAiWebSocketQueryHandler.CreateResultData(VelsatecAiWebSocketErrorCodes.NoMatchedQueryPath)
                : await handler.HandleAsync(nodes, isSecure)
        };
    }
}
