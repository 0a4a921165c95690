using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CalleLio.Environment;

/// <summary>
/// Works out whether the devices and services available allow a class to run.
/// </summary>
public interface IEnvironmentService
{
    /// <summary>
    /// 可用性项目变更的事件
    /// </summary>
    event EventHandler<EnvironmentAvailabilityItemsChangedEventArgs>? AvailabilityItemsChanged;
    
    /// <summary>
    /// 是否绑定IoT信息
    /// </summary>
    Task<bool> HasBoundIotInfoAsync();
    
    /// <summary>
    /// 服务点可用性数据
    /// </summary>
    Task<AvailabilityServiceInfo> GetAvailableServicesAsync();

    /// <summary>
    /// 环境可用性信息
    /// </summary>
    /// <param name="confirmValidityOfDeviceBindingInfo">确认设备绑定信息</param>
    Task<EnvironmentAvailabilityInfo> GetEnvironmentalAvailabilityAsync(bool confirmValidityOfDeviceBindingInfo = false);

    /// <summary>
    /// 获取标准环境可用信息
    /// </summary>
    /// <param name="serviceInfo"></param>
    /// <param name="devices"></param>
    /// <param name="isUsePowerService"></param>
    /// <returns></returns>
    EnvironmentAvailabilityInfo GetStandardEnvironmentalAvailability(AvailabilityServiceInfo serviceInfo, IReadOnlyList<Device.UniversalMediaDevice> devices, bool isUsePowerService);
    /// <summary>
    /// Light variant, computed from service info only, without a device list.
    /// </summary>
    EnvironmentAvailabilityInfo GetLightEnvironmentalAvailabilityInfo(AvailabilityServiceInfo serviceInfo);
}
