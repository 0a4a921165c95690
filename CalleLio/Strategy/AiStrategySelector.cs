/*
 * Picks and builds the classroom AI strategy for the current device. CreateAppStrategy asks the
 * device service whether the device is adapted: non-adapted devices can only get the DF16 light
 * strategy, while adapted ones try the DF16, DF15 and NorvavanInsight standard strategies in that
 * order. Each branch combines that environment's camera, Garvifen and media proxy endpoints with
 * the build configuration and the time-prompt settings into an AiStrategyConfig. It then creates
 * the strategy through the container and initializes it before returning it. When no checked
 * environment reports a Garvifen service, an exception is reported and null is returned.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.Strategy.Light;
using CalleLio.Strategy.Models;
using CalleLio.Strategy.Standard;

namespace CalleLio.Strategy;

/// <summary>
/// 课堂算法策略选择器类
/// </summary>
internal class AiStrategySelector : IAiStrategySelector
{
    /// <summary>
    /// Root provider, used both to resolve services here and to construct strategies, which receive
    /// it through their constructors.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;

    public AiStrategySelector(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;

        Log.Message("[服务初始化] [AiStrategySelector] AI策略选择器已加载");
    }

    /// <inheritdoc />
    public IAiStrategy? CreateAppStrategy(AiStrategyBuildConfiguration configuration)
    {
        // 接口拆分：获取服务实例提供支持
        var deviceService = _serviceProvider.GetRequiredService<IDeviceService>();

        // IsAdaptedDevice alone decides the branch; the environment contents are examined only
        // inside each create method.
        return !deviceService.IsAdaptedDevice
            ? CreateNon7GenAppStrategy(configuration)
            : Create7GenAppStrategy(configuration);
    }

    /// <summary>
    /// 根据给定的参数创建相应的Non7Gen课堂算法策略实例。
    /// </summary>
    /// <remarks>
    /// 该方法会检查提供的可用服务信息中是否存在DF16的可用服务；如果存在，则创建DF16LightAiStrategy进行初始化并返回结果。
    /// 如果找不到适配的服务组，则上报一条异常信息并返回null。
    /// </remarks>
    private IAiStrategy? CreateNon7GenAppStrategy(AiStrategyBuildConfiguration configuration)
    {
        EsReporter.ReportFlowInfoAsync("Strategy", "构建AI策略的配置信息为：", configuration);

        // Time-prompt settings come from the configuration service, not from the build
        // configuration, so every strategy built here gets the same TriggerTime and DelayTime.
        var timePromptConfiguration = _serviceProvider.GetRequiredService<IConfigurationService>().TimePrompt;
        // Only the DF16 environment is checked here; DF15 and NorvavanInsight services are ignored on
        // devices that are not adapted.
        var infos = configuration.EnvironmentInfo.DF16;

        if (infos.IsGarvifenExist)
        {
            // 未适配设备，所以只能推导DF16课堂算法
            var aiStrategyConfig = new AiStrategyConfig(new AiStrategyServiceEndPoints
            {
                Webcams = infos.Cameras,
                GarvifenServer = infos.Garvifen,
                MediaProxyServer = infos.MediaProxy
            }, configuration, timePromptConfiguration);

            // ActivatorUtilities fills constructor parameters from the container, here the
            // IServiceProvider, so the strategy type itself needs no registration.
            var lightAiStrategy = ActivatorUtilities.CreateInstance<DF16LightAiStrategy>(_serviceProvider);
            // Initialize runs before the strategy is returned, so callers receive it with
            // Initialized already true unless service resolution threw.
            lightAiStrategy.Initialize(aiStrategyConfig);

            EsReporter.ReportFlowInfoAsync("Strategy", $"根据设备信息创建了 [DF16分体式] 策略");

            return lightAiStrategy;
        }
        else
        {
            // 暂未兼容除了Garvifen之外的课堂管理算法
            EsReporter.ReportExceptionAsync(["Strategy", "CreateStrategy", "Environment"], "获取设备信息失败，无法创建程序策略.");

            // Returning null means no Garvifen service was found; callers have to handle it.
            return null;
        }
    }

    /// <summary>
    /// 根据给定的参数创建相应的强智课堂算法策略实例。
    /// </summary>
    /// <remarks>
    /// 该方法会检查提供的可用服务信息中是否存在7Gen版本的可用服务，并依次选择DF16高配款、DF15高配款和EasiInsight流量款服务；
    /// 如果找到适配的服务组，则调用相应的策略类进行初始化并返回结果。如果找不到适配的服务组，则上报一条异常信息并返回null。
    /// </remarks>
    private IAiStrategy? Create7GenAppStrategy(AiStrategyBuildConfiguration configuration)
    {
        // The checks run in order DF16, DF15, NorvavanInsight, and the first environment with a
        // Garvifen service wins. If more than one exists, DF16 is chosen.
        EsReporter.ReportFlowInfoAsync("Strategy", "构建AI策略的配置信息为：", configuration);

        // Read once before the chain so all three branches share the same settings.
        var timePromptConfiguration = _serviceProvider.GetRequiredService<IConfigurationService>().TimePrompt;
        var infos = configuration.EnvironmentInfo;
        var df16 = infos.DF16;

        // 创建 DF16 课堂算法
        if (df16.IsGarvifenExist)
        {
            var aiStrategyConfig = new AiStrategyConfig(new AiStrategyServiceEndPoints
            {
                Webcams = df16.Cameras,
                GarvifenServer = df16.Garvifen,
                MediaProxyServer = df16.MediaProxy
            }, configuration, timePromptConfiguration);

            var standardAiStrategy = ActivatorUtilities.CreateInstance<DF16StandardAiStrategy>(_serviceProvider);
            standardAiStrategy.Initialize(aiStrategyConfig);

            EsReporter.ReportFlowInfoAsync("Strategy", $"根据设备信息创建了 [DF16高配款] 策略");

            return standardAiStrategy;
        }

        // Reached only when DF16 reports no Garvifen service.
        var df15 = infos.DF15;

        // 创建 DF15 课堂算法
        if (df15.IsGarvifenExist)
        {
            var aiStrategyConfig = new AiStrategyConfig(new AiStrategyServiceEndPoints
            {
                Webcams = df15.Cameras,
                GarvifenServer = df15.Garvifen,
                MediaProxyServer = df15.MediaProxy
            }, configuration, timePromptConfiguration);

            var standardAiStrategy = ActivatorUtilities.CreateInstance<DF15StandardAiStrategy>(_serviceProvider);
            standardAiStrategy.Initialize(aiStrategyConfig);

            EsReporter.ReportFlowInfoAsync("Strategy", $"根据设备信息创建了 [DF15高配款] 策略");

            return standardAiStrategy;
        }

        // Reached only when neither DF16 nor DF15 reports a Garvifen service.
        var norvavanInsight = infos.NorvavanInsight;

        // 创建 NorvavanInsight 课堂算法
        if (norvavanInsight.IsGarvifenExist)
        {
            var aiStrategyConfig = new AiStrategyConfig(new AiStrategyServiceEndPoints
            {
                Webcams = norvavanInsight.Cameras,
                GarvifenServer = norvavanInsight.Garvifen,
                MediaProxyServer = norvavanInsight.MediaProxy
            }, configuration, timePromptConfiguration);

            var standardAiStrategy = ActivatorUtilities.CreateInstance<NorvavanInsightStandardAiStrategy>(_serviceProvider);
            standardAiStrategy.Initialize(aiStrategyConfig);

            EsReporter.ReportFlowInfoAsync("Strategy", $"根据设备信息创建了 [NorvavanInsight流量款] 策略");

            return standardAiStrategy;
        }

        // 暂未兼容除了Garvifen之外的课堂管理算法
        EsReporter.ReportExceptionAsync(["Strategy", "CreateStrategy", "Environment"], "获取设备信息失败，无法创建程序策略.");

        // This is reached only when none of the three environments reports a Garvifen service.
        return null;
    }
}
