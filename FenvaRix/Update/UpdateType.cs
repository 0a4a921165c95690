namespace FenvaRix.Update;

/// <summary>
/// 更新步骤的类型
/// </summary>
public enum UpdateType
{
    /// <summary>
    /// 安装：把运行中的安装包复制到安装目录，并创建快捷方式（--install）
    /// </summary>
    Install,

    /// <summary>
    /// OTA 升级：把运行中的新版本安装包复制到安装目录（--ota）
    /// </summary>
    OTA,

    /// <summary>
    /// 卸载：删除安装目录和快捷方式（--uninstall）
    /// </summary>
    Uninstall,

    /// <summary>
    /// 已安装的正式版本，供更新 SDK 检测和安装新版本
    /// </summary>
    Production,
}
