using System.Net;
using System.Net.NetworkInformation;

namespace CalleLio.Device;

/// <summary>
/// 设备服务接口，负责设备状态检测和上报
/// </summary>
public interface IDeviceService
{
    /// <summary>
    /// 机器SrialNumber
    /// </summary>
    string MachineSn { get; set; }

    /// <summary>
    /// 是否是旗舰机
    /// </summary>
    bool IsFlagshipDevice { get; set; }

    /// <summary>
    /// 机器型号
    /// </summary>
    string MachineModel { get; }

    /// <summary>
    /// 超级录播是否运行于本品牌设备
    /// </summary>
    bool IsVelsatecMachine { get; }
    
    /// <summary>
    /// 超级录播是否为运行于DF70系列
    /// </summary>
    bool Is7GenMachine { get; }

    /// <summary>
    /// 是否为已适配设备
    /// </summary>
    bool IsAdaptedDevice { get; }

    /// <summary>
    /// 更新设备型号
    /// </summary>
    /// <param name="machineModel">设备型号</param>
    void UpdateMachineModel(string machineModel);

    /// <summary>
    /// 获取DF16的绑定信息，这个信息将会在其他服务完成绑定/变更后更新
    /// </summary>
    DFDeviceBindingInformation GetDFDeviceBindingInfo();

    /// <summary>
    /// 设置DF16的绑定信息
    /// </summary>
    /// <param name="df16Msn">DF16设备的序列号（空字符串则表示没有绑定）</param>
    /// <param name="associatedIotDeviceId">绑定到Garvifen的IoTDeviceId（空字符串则表示没有绑定）</param>
    /// <param name="isCloudDf16">是否是绑定的云DF16（空字符串则表示没有绑定）</param>
    /// <param name="updateSource">更新源（用于追踪是谁在更新数据，调用者应当填写自身名称）</param>
    void SetDFDeviceBindingInfo(string df16Msn, string associatedIotDeviceId, bool isCloudDf16, string updateSource);

    /// <summary>
    /// 从系统直接获取MAC地址，不使用缓存，使用System.Net.NetworkInformation来获取
    /// </summary>
    string GetMacFromSystem();

    /// <summary>
    /// 获取可用的、有效的网络适配器
    /// </summary>
    List<NetworkInterface> GetCompatibleAdapters();

    /// <summary>
    /// 获取设备的局域网IPv4
    /// </summary>
    string GetIntranetIPv4Address();

    /// <summary>
    /// 获取 IPv4 地址及对应的子网掩码
    /// </summary>
    Dictionary<IPAddress, IPAddress> GetIPv4Address(NetworkInterface adapter);

    /// <summary>
    /// 获取IoT设备ID，如果没有则返回null
    /// </summary>
    Task<string?> GetIotDeviceIdAsync();

    /// <summary>
    /// 获取当前设备的内网IPv4地址、设备ID和MAC地址就绪
    /// </summary>
    /// <param name="canUseCache">是否能使用缓存内的数据</param>
    Task<IotServiceInfo?> GetIotServiceInfoAsync(bool canUseCache = false);

    /// <summary>
    /// 获取当前设备挂载的本机摄像头设备列表
    /// </summary>
    /// <returns>摄像头设备列表</returns>
    Task<IReadOnlyList<UniversalMediaDevice>> GetLocalMediaDeviceListAsync();
}

/// <summary>
/// 通用媒体设备类型
/// </summary>
public enum UniversalMediaDeviceType
{
    /// <summary>
    /// 摄像头设备
    /// </summary>
    Camera = 0,

    /// <summary>
    /// 麦克风设备
    /// </summary>
    Microphone = 1
}
