namespace CalleLio.Device;

/// <summary>
/// 本机保存的 DF16 绑定信息
/// </summary>
public class DFDeviceBindingInformation
{
    /// <summary>
    /// 绑定的 DF16 序列号，空表示没有绑定
    /// </summary>
    public string? Df16Msn { get; set; }

    /// <summary>
    /// 是否是云绑定的 DF16
    /// </summary>
    public bool IsCloudDf16 { get; set; }

    /// <summary>
    /// 绑定时关联的 IoT 设备 ID
    /// </summary>
    public string? AssociatedIotDeviceId { get; set; }

    /// <summary>
    /// 空白的序列号视为未绑定
    /// </summary>
    public bool HasDf16Bound => !string.IsNullOrWhiteSpace(Df16Msn);
}
