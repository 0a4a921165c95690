/*
 * Routes an incoming WebSocket call to the first module handler that claims its method. Initialize
 * resolves four services from the container and builds a fixed, ordered handler list. CallAsync
 * may only run after that: it walks the list in order and returns the first matching handler's
 * result, or a NoMatchedMethod response.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.IotAgent;
using CalleLio.Platforms.Media;
using CalleLio.WebSocket.Call.Handlers;
using CalleLio.WebSocket.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalleLio.WebSocket.Call;

/// <summary>
/// WebSocket Call 提供类
/// </summary>
internal class VelsatecAiWebSocketCallProvider
{
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Null until Initialize runs; CallAsync treats null as a missing Initialize call and throws.
    /// </summary>
    private IReadOnlyList<IVelsatecAiWebSocketCallHandler>? _callHandlers;

    public VelsatecAiWebSocketCallProvider(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// 初始化 WebSocket Call 提供类
    /// </summary>
    public void Initialize()
    {
        // GetRequiredService throws if a service is not registered, so Initialize fails before any
        // handler is built.
        var environmentService = _serviceProvider.GetRequiredService<IEnvironmentService>();
        var mediaCaptureService = _serviceProvider.GetRequiredService<IPlatformImplMediaCaptureService>();
        var ccsAgentService = _serviceProvider.GetRequiredService<IGarvifenCCSAgentService>();
        var iotAgentService = _serviceProvider.GetRequiredService<IIotOtaAgentService>();

        // Order matters: CallAsync stops at the first handler whose IsMatchedHandler accepts the
        // method, so an earlier handler wins when two claim the same method.
        List<IVelsatecAiWebSocketCallHandler> callHandlers =
        [
            new VelsatecAiWebSocketFeedbackModuleCallHandler(_serviceProvider),
            new VelsatecAiWebSocketActivationModuleCallHandler(environmentService, ccsAgentService),
            new VelsatecAiWebSocketDeviceModuleCallHandler(mediaCaptureService),
            new VelsatecAiWebSocketDfOtaModuleCallHandler(iotAgentService)
        ];
        _callHandlers = callHandlers;
    }

    /// <summary>
    /// 尝试处理一个 Call 请求，并返回返回执行结果
    /// </summary>
    /// <param name="callParam">WebSocket Call 参数</param>
    /// <returns>执行结果</returns>
    /// <exception cref="InvalidOperationException">未先调用 <see cref="Initialize"/> 方法时，执行该方法将会抛出异常</exception>
    public async Task<VelsatecAiWebSocketCallResponseData> CallAsync(VelsatecAiWebSocketCallParam callParam)
    {
        if (_callHandlers is null) throw new InvalidOperationException("未初始化 Call 处理程序");

        foreach (var webSocketCallHandler in _callHandlers)
        {
            if (!webSocketCallHandler.IsMatchedHandler(callParam.Method)) continue;
            return await webSocketCallHandler.HandleAsync(callParam);
        }
        // Reached when no handler matches; the caller gets an error result built from the request
        // instead of an exception.
        return VelsatecAiWebSocketCallHandler.CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.NoMatchedMethod);
    }
}
