/*
 * Collects service endpoints from three discovery sources (local, mDNS and cloud) and republishes
 * their changes as one event. Initialize starts a one-minute timer that refreshes every source. It
 * then subscribes to each source's change event before initializing any source, so changes raised
 * during initialization are forwarded. A change from any source triggers a full re-collection
 * across all sources instead of passing that source's own list along. Split-camera lookups go to a
 * provider built from the configuration.
 */
using System.Timers;
using CalleLio.Device;
using CalleLio.Device.Providers;
using CalleLio.Logging;
using Timer = System.Timers.Timer;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 服务发现的管理
/// </summary>
internal class ServiceDiscoveryManager : IServiceDiscoveryManager
{
    /// <summary>
    /// In milliseconds, so 60000 means the timer fires every minute, and AutoReset repeats it.
    /// </summary>
    private const int CheckInterval = 60000;
    private readonly Timer _timer;
    private readonly SplitCameraProvider _splitCameraProvider;
    /// <summary>
    /// The order of insertion sets the order in which sources are initialized, refreshed, queried
    /// and disposed.
    /// </summary>
    private readonly IList<IServiceDiscoveryAgency> _serviceDiscoveryAgencies = new List<IServiceDiscoveryAgency>();

    /// <summary>
    /// 初始化服务发现
    /// </summary>
    /// <param name="deviceService">设备服务</param>
    /// <param name="garvifenDeviceService">garviFen设备服务</param>
    /// <param name="configurationService">配置服务</param>
    public ServiceDiscoveryManager(IDeviceService deviceService, IGarvifenDeviceService garvifenDeviceService,
        Configuration.IConfigurationService configurationService)
    {
        _timer = new Timer(CheckInterval) { AutoReset = true, };
        _timer.Elapsed += TimerOnElapsed;
        _splitCameraProvider = new SplitCameraProvider(configurationService);
        _serviceDiscoveryAgencies.Add(new LocalServiceDiscovery());
        _serviceDiscoveryAgencies.Add(new MulticastDNSServiceDiscovery(configurationService));
        _serviceDiscoveryAgencies.Add(new CloudServiceDiscovery(deviceService, garvifenDeviceService));
        Log.Message("[服务初始化] [ServiceDiscoveryManager] 服务发现服务已加载");
    }

    /// <summary>
    /// 服务发现的数据发生变化
    /// </summary>
    public event EventHandler<ServiceEndPointsChangedEventArgs>? ServiceEndPointsChanged;

    /// <summary>
    /// 初始化
    /// </summary>
    public void Initialize()
    {
        _timer.Start();
        foreach (var serviceDiscoveryAgency in _serviceDiscoveryAgencies)
        {
            serviceDiscoveryAgency.EndPointsChanged += ServiceDiscoveryOnEndPointsChanged;
        }

        foreach (var serviceDiscoveryAgency in _serviceDiscoveryAgencies)
        {
            serviceDiscoveryAgency.Initialize();
        }
    }

    /// <summary>
    ///  获取所有发现的服务实例点
    /// </summary>
    /// <param name="caller">调用者</param>
    /// <returns>服务实例点数据</returns>
    public IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints(string caller)
    {
        var data = new List<ServiceEndPoint>();
        foreach (var serviceDiscoveryAgency in _serviceDiscoveryAgencies)
        {
            var discoveredServiceEndPoints = serviceDiscoveryAgency.GetAllDiscoveredServiceEndPoints();
            data.AddRange(discoveredServiceEndPoints);
        }

        // Ascending priority. List.Sort is not stable, so endpoints of equal priority may not keep
        // their source order.
        data.Sort((x, y) => x.Priority.CompareTo(y.Priority));
        Log.Message("[ServiceDiscovery] 获取当前所有发现的服务项信息(来自：" + caller + ")", data);
        return data;
    }

    /// <summary>
    /// 在指定服务类型查找大屏插拔摄像头
    /// </summary>
    /// <param name="df16ServiceItem">定制无C屏设备服务</param>
    public Task<IReadOnlyList<ServiceEndPoint>> GetDF16CameraInfosAsync(ServiceEndPoint df16ServiceItem)
    {
        return _splitCameraProvider.GetDF16CameraInfosAsync(df16ServiceItem);
    }

    /// <summary>
    /// 计时器执行
    /// </summary>
    private void TimerOnElapsed(object? sender, ElapsedEventArgs elapsedEventArgs)
    {
        // Locked with Dispose, so a tick neither sees the list change nor refreshes a disposed agency.
        lock (_serviceDiscoveryAgencies)
        {
            foreach (var serviceDiscoveryAgency in _serviceDiscoveryAgencies)
            {
                // Each Refresh runs synchronously on the timer thread with the lock held. A slow
                // source delays the sources after it and blocks Dispose.
                serviceDiscoveryAgency.Refresh();
            }
        }
    }

    /// <summary>
    /// 服务类型发生改变
    /// </summary>
    private void ServiceDiscoveryOnEndPointsChanged(object? sender, ServiceEndPointsChangedEventArgs e)
    {
        // The list carried by e is ignored. Every source is queried again, and the call is logged
        // with caller "OnEndPointsChanged".
        var allDiscoveredServiceEndPoints = GetAllDiscoveredServiceEndPoints("OnEndPointsChanged");
        ServiceEndPointsChanged?.Invoke(this, new ServiceEndPointsChangedEventArgs(allDiscoveredServiceEndPoints));
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        lock (_serviceDiscoveryAgencies)
        {
            foreach (var discoveryTool in _serviceDiscoveryAgencies)
            {
                discoveryTool.EndPointsChanged -= ServiceDiscoveryOnEndPointsChanged;
                // Unsubscribed before disposal, so events a source raises while shutting down are
                // not forwarded.
                discoveryTool.Dispose();
            }

            _serviceDiscoveryAgencies.Clear();
        }
        // Disposed after the list is cleared. A tick that still runs afterwards iterates an empty
        // list.
        _timer.Dispose();
    }
}
