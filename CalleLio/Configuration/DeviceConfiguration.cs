/*
 * Persisted device identity, LAN address and DF16 binding values. String settings without a
 * fallback return whatever GetString yields when unset.
 */
using Sytazo.Configurations;

namespace CalleLio.Configuration;

public class DeviceConfiguration : ComplexConfiguration
{
    /// <summary>
    /// 主板MAC值
    /// </summary>
    public string MacId
    {
        get => GetString();
        set => SetValue(value);
    }

    /// <summary>
    /// 局域网IPv4地址
    /// <br/>
    /// 未安装网络服务时，局域网IPv4地址默认为：192.168.153.254。网络服务配置后，会进行配置更改
    /// </summary>
    public string IntranetIPv4Address
    {
        get => GetString() ?? "192.168.153.254";
        set => SetValue(value);
    }

    /// <summary>
    /// DF16设备序列号
    /// </summary>
    public string Df16Msn
    {
        // Df16Msn, Df16AssociatedDeviceId and IsCloudBindingDf16 hold the same three values that
        // SetDFDeviceBindingInfo receives, and that interface treats an empty string as no
        // binding.
        get => GetString();
        set => SetValue(value);
    }

    /// <summary>
    /// DF16关联的IoT设备ID
    /// </summary>
    public string Df16AssociatedDeviceId
    {
        get => GetString();
        set => SetValue(value);
    }

    /// <summary>
    /// 是否为云绑定的DF16
    /// </summary>
    public bool IsCloudBindingDf16
    {
        // Unset reads as false, meaning not a cloud binding.
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    /// <summary>
    /// 当前用户指定的录课/直播麦克风设备的ID
    /// </summary>
    public string AsrMicrophoneId
    {
        get => GetString();
        set => SetValue(value);
    }
}
