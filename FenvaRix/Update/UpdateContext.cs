namespace FenvaRix.Update;

/// <summary>
/// 一次更新步骤用到的产品信息和路径，由 <see cref="UpdateContextFactory"/> 创建；各路径都可另行指定。
/// </summary>
public class UpdateContext
{
    /// <summary>
    /// 产品名，也是可执行文件的文件名
    /// </summary>
    public string ProduceName { get; init; } = string.Empty;

    /// <summary>
    /// 产品显示名，写入快捷方式
    /// </summary>
    public string ProduceDisplayName { get; init; } = string.Empty;

    /// <summary>
    /// 更新 SDK 的升级渠道key
    /// </summary>
    public string OtaAppKey { get; init; } = string.Empty;

    /// <summary>
    /// 当前运行的安装包所在目录，安装和 OTA 从这里复制文件
    /// </summary>
    public string AppPackageDirectory { get; init; } = string.Empty;

    /// <summary>
    /// 当前版本的安装目录
    /// </summary>
    public string AppCurrentVersionDirectory { get; init; } = string.Empty;

    /// <summary>
    /// 安装目录中的启动文件
    /// </summary>
    public string AppStartupFile =>
        Path.Combine(AppCurrentVersionDirectory, OperatingSystem.IsWindows() ? ProduceName + ".exe" : ProduceName);

    /// <summary>
    /// 安装时创建、卸载时删除的快捷方式文件
    /// </summary>
    public string ShortcutFile { get; init; } = string.Empty;
}
