using System.Collections.Generic;

namespace CalleLio.Version;

/// <summary>
/// 收集了操作系统与超级录播盒子中各软件的版本信息
/// </summary>
public interface IPlatformImplVersionService
{
    /// <summary>
    /// 录播应用自己的版本号
    /// </summary>
    string AppVersion { get; }

    /// <summary>
    /// 安卓一体机、电脑上的各个软件软件的版本
    /// </summary>
    List<VersionInfo> SoftwareInfo { get; }

    /// <summary>
    /// PC设备上需要上报到Garvifen的固件的版本信息
    /// </summary>
    List<VersionInfo> PcFirmwareInfoList { get; }

    /// <summary>
    /// Df15设备上需要上报到Garvifen的固件的版本信息
    /// </summary>
    List<VersionInfo> Df15FirmwareInfoList { get; }

    /// <summary>
    /// 异步初始化版本信息
    /// </summary>
    Task InitializeVersionAsync();

    /// <summary>
    /// 当接触到设备时候，需要通过设备命令来获取视频输入设备的版本信息（此时已经到达启动录课的第二步）
    /// </summary>
    Task UpdateFirmwareVersion();
}

/// <summary>
/// 软件名称常量
/// </summary>
public static class SoftwareNames
{
    /// <summary>
    /// These strings are keys for reported version entries, so renaming one changes the name the
    /// server receives.
    /// </summary>
    public const string FenvaRix = "FenvaRix";
    public const string NorvavanNote5 = "NorvavanNote5";
    public const string ResidentSideBar = "ResidentSideBar";
    public const string VelsatecService = "VelsatecService";
    public const string NetworkService = "NetworkService";
    public const string Bonjour = "Bonjour";
}
