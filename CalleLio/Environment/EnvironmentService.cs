/*
 * Gathers the service endpoints found by discovery into an AvailabilityServiceInfo with three
 * groups, NorvavanInsight, DF15 and DF16, each holding a garvifen endpoint and its cameras, and
 * the DF groups also a media proxy and an agent. That info is then turned into an
 * EnvironmentAvailabilityInfo through AiStrategyAnalyser: a standard check on adapted devices and
 * a light, DF16-only check on the others. Each check uploads the info through the garvifen device
 * service and records it as the latest upload. When discovery reports new endpoints, the handler
 * rebuilds the info and compares it with that latest upload, and only if it differs does it raise
 * AvailabilityItemsChanged and upload again. The constructor subscribes to discovery changes and
 * Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleLio.Device;
using CalleLio.Strategy;
using CalleLio.ServiceDiscovery;
using CalleLio.Logging;
using CalleLio.Platforms;
using CalleLio.Platforms.ServiceManager;

namespace CalleLio.Environment;

/// <summary>
///     环境服务
/// </summary>
internal class EnvironmentService : IEnvironmentService, IDisposable
{
    private readonly IDeviceService _deviceService;
    private readonly IGarvifenDeviceService _garvifenDeviceService;
    private readonly IServiceDiscoveryManager _serviceDiscoveryManager;
    /// <summary>
    /// Guards _latestUpdateEnvironmentServiceInfo, which UploadEnvironmentInfo writes and
    /// IsServiceInfoChanged reads; the change handler resumes with ConfigureAwait(false), so the
    /// two can run on different threads.
    /// </summary>
    private readonly object _updateEnvironmentServiceInfoLocker = new ();
    /// <summary>
    /// Stays null until the first upload, and IsServiceInfoChanged treats null as a change, so the
    /// first discovery event always fires.
    /// </summary>
    private AvailabilityServiceInfo? _latestUpdateEnvironmentServiceInfo;

    /// <summary>
    ///     构造环境服务
    /// </summary>
    /// <param name="deviceService">设备管理组件</param>
    /// <param name="garvifenDeviceService">管家设备接口组件</param>
    /// <param name="serviceDiscoveryManager">服务发现管理类</param>
    public EnvironmentService(
        IDeviceService deviceService,
        IGarvifenDeviceService garvifenDeviceService,
        IServiceDiscoveryManager serviceDiscoveryManager)
    {
        _deviceService = deviceService;
        _garvifenDeviceService = garvifenDeviceService;
        _serviceDiscoveryManager = serviceDiscoveryManager;
        // The discovery manager holds a reference to this instance through this handler until
        // Dispose removes it.
        _serviceDiscoveryManager.ServiceEndPointsChanged += OnEndPointChanged;
        Log.Message("[服务初始化] [EnvironmentService] 环境服务已加载");
    }

    /// <summary>
    ///     在可用环境/服务发生变化时触发。
    /// </summary>
    public event EventHandler<EnvironmentAvailabilityItemsChangedEventArgs>? AvailabilityItemsChanged;

    /// <summary>
    ///     检查是否绑定到能够连接云端服务的学校信息
    /// </summary>
    /// <returns>是否能正常云端上传</returns>
    public async Task<bool> HasBoundIotInfoAsync()
    {
        var iotInfo = await _deviceService.GetIotServiceInfoAsync();
        // A null iotInfo, or a blank DeviceId or SchoolCode, all count as not bound. The report
        // call is not awaited.
        if (!string.IsNullOrWhiteSpace(iotInfo?.DeviceId) && !string.IsNullOrWhiteSpace(iotInfo?.SchoolInfo?.SchoolCode))
        {
            EsReporter.ReportFlowInfoAsync("DEVICE", "获取到管家的设备信息",iotInfo);
        }
        else
        {
            Log.Error("[Environment] 此设备未关联到学校",iotInfo);
        }

        // Repeats the condition above as the result, so true only when both DeviceId and
        // SchoolCode are non-blank.
        return !string.IsNullOrWhiteSpace(iotInfo?.DeviceId)
               && !string.IsNullOrWhiteSpace(iotInfo?.SchoolInfo?.SchoolCode);
    }

    /// <summary>
    ///     获取可用服务
    /// </summary>
    /// <returns>可用服务信息</returns>
    public async Task<AvailabilityServiceInfo> GetAvailableServicesAsync()
    {
        // Takes a snapshot of every endpoint discovered so far. The change handler calls the
        // private overload with the event's own list instead.
        var services = _serviceDiscoveryManager.GetAllDiscoveredServiceEndPoints();
        return await GetAvailableServicesAsync(services);
    }

    /// <summary>
    ///     从服务列表中筛选可用服务
    /// </summary>
    /// <param name="services">服务列表</param>
    /// <returns>可用服务信息</returns>
    private async Task<AvailabilityServiceInfo> GetAvailableServicesAsync(IReadOnlyList<ServiceEndPoint> services)
    {
        // df16Msn is set from the binding info whenever a DF16 is bound, even when no matching
        // endpoint is found, so the DF16 media proxy can still be looked up by that msn.
        var df16Garvifen = GetBoundDF16Service(services, out var df16Msn);
        // DF15 is not filtered by any binding: the first DF15 endpoint in the list is used.
        var df15Garvifen = services.FirstOrDefault(x => x.IsDF15Service());
        // The nested initializers have no new, so they set members on the group objects that
        // AvailabilityServiceInfo already creates. The awaits run one after the other: the insight
        // lookup first, then the DF16 camera query.
        var serviceInfo = new AvailabilityServiceInfo
        {
            NorvavanInsight =
            {
                Garvifen = await GetBoundNorvavanInsightServiceAsync(services, _deviceService.MachineSn),
                Cameras = services.Where(x => x.IsCameraService()).ToList()
            },
            DF15 =
            {
                Garvifen = df15Garvifen,
                Cameras = services.Where(x => x.IsCameraService()).ToList(),
                MediaProxy = GetMediaProxyService(services, df15Garvifen?.GetMsn()),
                Agent = GetAgentService(services, df15Garvifen)
            },
            DF16 =
            {
                Garvifen = df16Garvifen,
                Cameras = df16Garvifen == null
                    ? null
                    : (await _serviceDiscoveryManager.GetDF16CameraInfosAsync(df16Garvifen))?.ToList(),
                MediaProxy = GetMediaProxyService(services, df16Msn),
                Agent = GetAgentService(services, df16Garvifen)
            }
        };

        Log.Message("[Environment] [Services] 获取到可用的服务信息", serviceInfo);
        return serviceInfo;
    }

    /// <summary>
    ///     获取环境可用性状态-标准模式
    ///     此版更新屏蔽非适配机型，不进行边缘盒子的发现！
    /// </summary>
    /// <returns>环境可用性</returns>
    public async Task<EnvironmentAvailabilityInfo> GetEnvironmentalAvailabilityAsync(
        bool confirmValidityOfDeviceBindingInfo)
    {
        // Binding validation runs before the services are gathered, so the DF16 lookup below reads
        // the binding info after that validation has run.
        if (confirmValidityOfDeviceBindingInfo)
        {
            var endPoints = _serviceDiscoveryManager.GetAllDiscoveredServiceEndPoints();
            await _garvifenDeviceService.ConfirmValidityDF16BindingInfoAsync(endPoints);
        }

        var serviceInfo = await GetAvailableServicesAsync();

        // Adapted devices get the full check against local media devices; every other device gets
        // only the DF16 light check.
        if (_deviceService.IsAdaptedDevice)
        {
            var deviceList = await _deviceService.GetLocalMediaDeviceListAsync();
            // True only for non-flagship devices that have a DF16 bound. It only decides the error
            // code when no garvifen is found.
            var isUsePowerService = !_deviceService.IsFlagshipDevice
                && _deviceService.GetDFDeviceBindingInfo().HasDf16Bound;
            var environment = GetStandardEnvironmentalAvailability(serviceInfo, deviceList, isUsePowerService);
            // The report is not awaited, so the result is returned without waiting for it.
            EsReporter.ReportCriticalFlowInfoAsync("Environment", $"环境信息检测结果为（适配机型{_deviceService.MachineModel}）:", environment);
            return environment;
        }

        var lightEnvironment = GetLightEnvironmentalAvailabilityInfo(serviceInfo);
        EsReporter.ReportCriticalFlowInfoAsync("Environment", $"环境信息检测结果为（非适配机型）:",lightEnvironment);
        return lightEnvironment;
    }

    #region 通用服务环境可用性

    /// <summary>
    ///     获取环境可用性状态-标准模式
    /// </summary>
    /// <param name="serviceInfo">当前服务信息</param>
    /// <param name="deviceList">可用的本机设备</param>
    /// <param name="isUsePowerService">使用算力服务</param>
    /// <returns>环境可用性</returns>
    public EnvironmentAvailabilityInfo GetStandardEnvironmentalAvailability(
        AvailabilityServiceInfo serviceInfo,
        IReadOnlyList<UniversalMediaDevice> deviceList,
        bool isUsePowerService)
    {
        // 上传到管家
        _ = UploadEnvironmentInfo(serviceInfo);

        // Groups are tried in priority order, DF16, then DF15, then NorvavanInsight. The first
        // group whose IsGarvifenExist is true decides the result, whatever its camera list holds.
        var df16 = serviceInfo.DF16;
        if (df16.IsGarvifenExist)
        {
            return AiStrategyAnalyser.CheckDf16StrategyAvailability(df16.Cameras, deviceList);
        }

        var df15 = serviceInfo.DF15;
        if (df15.IsGarvifenExist)
        {
            return AiStrategyAnalyser.CheckDf15StrategyAvailability(df15.Cameras, deviceList);
        }

        var insight = serviceInfo.NorvavanInsight;
        if (insight.IsGarvifenExist)
        {
            return AiStrategyAnalyser.CheckFluxStrategyAvailability(insight.Cameras, deviceList);
        }

        // Example: a non-flagship device with a DF16 bound but none discovered gets
        // PowerServiceNotExist; any other device gets PowerBoxNotExist.
        return new EnvironmentAvailabilityInfo
        {
            EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
            ErrorCode = isUsePowerService ? ErrorCodes.PowerServiceNotExist : ErrorCodes.PowerBoxNotExist,
            Message = "未找到边缘盒子或者算法服务"
        };
    }

    /// <summary>
    ///     获取环境可用性状态-精简模式
    ///     此版更新屏蔽非适配机型，不进行边缘盒子的发现！
    /// </summary>
    /// <returns>环境可用性</returns>
    public EnvironmentAvailabilityInfo GetLightEnvironmentalAvailabilityInfo(AvailabilityServiceInfo serviceInfo)
    {
        // 上传到管家
        _ = UploadEnvironmentInfo(serviceInfo);

        // Only DF16 counts here. A found DF15 or NorvavanInsight still leads to Unavailable, and
        // no local device list is passed to the check.
        var df16 = serviceInfo.DF16;
        if (df16.IsGarvifenExist)
        {
            return AiStrategyAnalyser.CheckDf16LightStrategyAvailability(df16.Cameras);
        }

        return new EnvironmentAvailabilityInfo
        {
            EnvironmentalState = EnvironmentAvailabilityType.Unavailable,
            ErrorCode = ErrorCodes.PowerBoxNotExist,
            Message = "未找到匹配的DF16算力模块"
        };
    }

    /// <summary>
    ///     获取gateway-agent service
    /// </summary>
    /// <param name="services">服务列表</param>
    /// <param name="dfService">绑定的算力模块</param>
    /// <returns>GateWay</returns>
    private ServiceEndPoint? GetAgentService(IReadOnlyList<ServiceEndPoint> services, ServiceEndPoint? dfService)
    {
        // With no module endpoint there is nothing to match an agent against.
        if (dfService == null)
        {
            return null;
        }

        // The agent must match both the module's sn and its msn. The first match wins.
        var sn = dfService.GetSn();
        var msn = dfService.GetMsn();
        var serviceInfo = services.FirstOrDefault(x => x.IsMatchedAgentService(sn, msn));
        if (serviceInfo != null)
        {
            Log.Message($"[Environment] 获取到服务网关代理（{serviceInfo.Type}），当前查询条件（sn码）为 {sn},（msn码）为 {msn}", serviceInfo);
        }

        return serviceInfo;
    }

    /// <summary>
    ///     获取媒体代理服务
    /// </summary>
    /// <param name="services">服务列表</param>
    /// <returns>NorvavanInsight</returns>
    private ServiceEndPoint? GetMediaProxyService(IReadOnlyList<ServiceEndPoint> services, string? machineSn)
    {
        // A null msn means no lookup; for DF15 this happens whenever no DF15 endpoint was found,
        // because the caller uses ?. on it.
        if (machineSn == null)
        {
            return null;
        }

        var serviceInfo = services.FirstOrDefault(x => x.IsMatchedMediaProxyService(machineSn));
        if (serviceInfo != null)
        {
            Log.Message("[Environment] 获取到媒体代理服务（" + serviceInfo.Type + "），当前查询条件（Msn码）为 " + machineSn, serviceInfo);
        }

        return serviceInfo;
    }

    /// <summary>
    ///     筛选与当前设备绑定的DF16
    /// </summary>
    /// <returns>df16服务</returns>
    private ServiceEndPoint? GetBoundDF16Service(IReadOnlyList<ServiceEndPoint> services, out string? df16Msn)
    {
        // Reset first so callers see null whenever no DF16 is bound.
        df16Msn = null;
        var info = _deviceService.GetDFDeviceBindingInfo();
        if (!info.HasDf16Bound)
        {
            return null;
        }

        // Copied to a local because C# lambdas cannot capture an out parameter.
        var boundDf16Msn = info.Df16Msn;
        df16Msn = boundDf16Msn;
        var serviceInfo = services.FirstOrDefault(x => x.IsMatchedDF16Service(boundDf16Msn));
        if (serviceInfo != null)
        {
            Log.Message("[Environment] 获取到DF16算力模块服务，当前查询条件（Df16Msn码）为 " + boundDf16Msn, serviceInfo);
        }

        return serviceInfo;
    }

    /// <summary>
    ///     筛选与当前设备绑定的算法服务
    /// </summary>
    /// <returns>算法服务</returns>
    private async Task<ServiceEndPoint?> GetBoundNorvavanInsightServiceAsync(
        IReadOnlyList<ServiceEndPoint> services, string? machineSn)
    {
        // 尝试获取本地算法服务
        var serviceItem = services.FirstOrDefault(x => x.IsMatchedNorvavanInsightService(machineSn));
        // A match on the device SN is preferred. Its address and port are then replaced by the
        // host that LocalServiceManager reports, if one is returned.
        if (serviceItem != null)
        {
            Log.Message("[Environment] 获取到本地算法服务，当前查询条件（设备SN码）为 " + machineSn, services);
            var uri = await LocalServiceManager.GetInsightServiceHostAsync();
            if (uri != null)
            {
                serviceItem.HostInfo.Port = uri.Port;
                serviceItem.HostInfo.Address = uri.Host;
            }

            return serviceItem;
        }

        // Fallback: match on the operating system's machine name. The host info is not rewritten
        // in this case.
        return services.FirstOrDefault(x => x.IsMatchedNorvavanInsightService(System.Environment.MachineName));
    }

    /// <summary>
    /// This is async void because it is an event handler; the event source observes no exception, so
    /// any exception thrown here is caught and reported.
    /// </summary>
    private async void OnEndPointChanged(object? sender, ServiceEndPointsChangedEventArgs e)
    {
        try
        {
            // Works from the endpoint list carried by the event rather than asking the manager
            // again.
            var serviceInfo = await GetAvailableServicesAsync(e.ServiceEndPoints)
                .ConfigureAwait(continueOnCapturedContext: false);
            // Compares against the last uploaded info, so the event fires on the first discovery and
            // otherwise only when DF15, DF16 or NorvavanInsight services differ.
            if (!IsServiceInfoChanged(serviceInfo))
            {
                // 当发现的服务没有发生变化，且可用性没有发生变化时，则不触发 environment.available 事件
                return;
            }

            EsReporter.ReportFlowInfoAsync("Environment", $"[ServiceDiscovery] 环境信息发生变化，可用服务发生变更",serviceInfo );
            // Subscribers are notified before the upload, so they receive the change even if the
            // upload then throws into the catch below.
            AvailabilityItemsChanged?.Invoke(this, new EnvironmentAvailabilityItemsChangedEventArgs(serviceInfo));

            await UploadEnvironmentInfo(serviceInfo)
                .ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception exception)
        {
            // The exception report is not awaited, so the handler ends without waiting for it.
            _ = EsReporter.ReportExceptionAsync(["Environment", "ServiceDiscovery"], $"处理服务发现变化时发生异常 {exception}");
        }
    }

    private async Task UploadEnvironmentInfo(AvailabilityServiceInfo serviceInfo)
    {
        // The info is recorded before the upload, so it becomes the comparison baseline even when
        // the upload fails, and an identical later discovery will not fire again.
        lock (_updateEnvironmentServiceInfoLocker)
        {
            _latestUpdateEnvironmentServiceInfo = serviceInfo;
        }

        await _garvifenDeviceService.UploadDeviceStatusInfoAsync(serviceInfo.ToDnssdServiceItems());
    }

    /// <summary>
    /// Returns true when there is no earlier upload, or when the DF15, DF16 or NorvavanInsight
    /// group reports IsServiceChanged against the last uploaded one.
    /// </summary>
    private bool IsServiceInfoChanged(AvailabilityServiceInfo serviceInfo)
    {
        lock (_updateEnvironmentServiceInfoLocker)
        {
            if (_latestUpdateEnvironmentServiceInfo == null)
            {
                return true;
            }

            return _latestUpdateEnvironmentServiceInfo.DF15.IsServiceChanged(serviceInfo.DF15) ||
                   _latestUpdateEnvironmentServiceInfo.DF16.IsServiceChanged(serviceInfo.DF16) ||
                   _latestUpdateEnvironmentServiceInfo.NorvavanInsight.IsServiceChanged(serviceInfo.NorvavanInsight);
        }
    }

    #endregion 通用服务环境可用性

    /// <summary>
    /// Only detaches the discovery handler. Uploads already running are not cancelled.
    /// </summary>
    public void Dispose()
    {
        _serviceDiscoveryManager.ServiceEndPointsChanged -= OnEndPointChanged;
    }
}
