/*
 * Registers the static logger, the supplied context and the application's services in a
 * dependency-injection container, after first setting up the static log from the context's log
 * file path and app code. It runs once on the service collection before the provider is built. The
 * provider extensions elsewhere resolve the context and device service, so both must come from
 * these registrations.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Behaviour;
using CalleLio.Classroom;
using CalleLio.Communication;
using CalleLio.Configuration;
using CalleLio.Context;
using CalleLio.Device;
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.IotAgent;
using CalleLio.Logging;
using CalleLio.Media;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy;
using CalleLio.WebSocket;

namespace CalleLio;

/// <summary>
/// Velsatec Ai 服务构建器
/// </summary>
public static class CalleLioBuilder
{
    /// <summary>
    /// 添加 Velsatec Ai 服务
    /// </summary>
    /// <param name="serviceCollection"></param>
    /// <param name="serviceContext"></param>
    /// <returns></returns>
    public static IServiceCollection AddCalleLio(this IServiceCollection serviceCollection, ICalleLioContext serviceContext)
    {
        // Runs before the chain below because the first registration reads Log.Logger, which must
        // be taken after initialisation rather than before.
        Log.Initialize(serviceContext.PathContext.LogFilePath, serviceContext.AppCode);
        
        // Every entry is a singleton, so each interface resolves to one shared instance for the
        // container's lifetime. The two instance registrations keep the exact objects passed in,
        // and the typed ones are built on first resolution. The collection is returned so further
        // registrations can be chained.
        return serviceCollection
            .AddSingleton(Log.Logger) // 日志反射
            .AddSingleton(serviceContext) // 服务上下文
            .AddSingleton<IUdiService, UdiService>() // Udi 服务
            .AddSingleton<IDeviceService, DeviceService>() // 设备服务
            .AddSingleton<IAiStrategySelector, AiStrategySelector>() // Ai 策略选择器
            .AddSingleton<IAiClassroomService, AiClassroomService>() // AI 课堂服务
            .AddSingleton<IEnvironmentService, EnvironmentService>() // 环境服务
            .AddSingleton<IBehaviourIpcService, BehaviourIpcService>() // 行为采集进程间通信服务
            .AddSingleton<IConfigurationService, ConfigurationService>() // 配置服务
            .AddSingleton<IGarvifenCloudService, GarvifenCloudService>() // 教研云业务服务
            .AddSingleton<IGarvifenDeviceService, GarvifenDeviceService>() // 教研云设备服务
            .AddSingleton<IEdgeMediaProxyService, EdgeMediaProxyService>() // 边缘媒体服务
            .AddSingleton<IGarvifenCCSAgentService, GarvifenCCSAgentService>() // 云控边缘代理服务
            .AddSingleton<IVelsatecAiWebSocketServer, VelsatecAiWebSocketServer>() // WebSocket 服务
            .AddSingleton<IServiceDiscoveryManager, ServiceDiscoveryManager>() // 服务发现管理器
            .AddSingleton<IAiClassroomRestoreManager, AiClassroomRestoreManager>() // AI 课堂还原管理器
            .AddSingleton<IIotOtaAgentService, IotOtaAgentService>(); // 边缘程序升级服务
    }
}
