using CalleLio.ServiceDiscovery;
using CalleLio.HttpService;

namespace CalleLio.Device;

/// <summary>
/// 提供基于超级录播的Garvifen设备的按键、设备状态、绑定等服务
/// </summary>
public interface IGarvifenDeviceService
{
    /// <summary>
    /// 上报设备状态
    /// </summary>
    /// <param name="localDiscoveryServiceList">设备上的所有的服务</param>
    Task UploadDeviceStatusInfoAsync(List<DnsServiceInfo> localDiscoveryServiceList);

    /// <summary>
    /// 获取设备绑定的DF16和摄像头的状态
    /// </summary>
    /// <param name="deviceId">IoT设备ID</param>
    /// <returns>设备绑定信息列表</returns>
    Task<Response<List<GarvifenPcBoundInfo>>> GetDeviceBoundInfoAsync(string deviceId);

    /// <summary>
    /// 获取多个DF16设备的绑定信息
    /// </summary>
    /// <param name="msnList">DF16设备序列号列表</param>
    /// <returns>绑定信息列表</returns>
    Task<Response<List<GarvifenDf16BoundInfo>>> GetDf16BoundInfoAsync(List<string> msnList);

    /// <summary>
    /// 绑定DF16设备
    /// </summary>
    /// <param name="df16Info">DF16设备信息</param>
    /// <param name="deviceId">设备ID</param>
    Task<Response> BindDF16Async(DnsServiceInfo df16Info, string deviceId);
    
    /// <summary>
    /// 解绑DF16设备
    /// </summary>
    /// <param name="df16Msn">DF16设备序列号</param>
    /// <param name="deviceId">设备ID</param>
    Task<Response> UnbindDF16InfoAsync(string df16Msn, string deviceId);

    /// <summary>
    /// 获取DF16对应的新设备绑定信息
    /// </summary>
    /// <param name="df16Msn">DF16 SN</param>
    /// <returns>配套的服务列表</returns>
    Task<Response<IList<DnsServiceInfo>>> GetCloudServiceEndPointList(string df16Msn);

    /// <summary>
    /// 检查发现的Df16的绑定信息是否准确，不准确时发起重新绑定
    /// </summary>
    /// <param name="discoveryItems"></param>
    Task ConfirmValidityDF16BindingInfoAsync(IReadOnlyList<ServiceEndPoint> discoveryItems);
} 
