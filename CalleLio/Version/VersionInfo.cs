namespace CalleLio.Version;

/// <summary>
/// 软件或固件的名称与版本号
/// </summary>
public class VersionInfo
{
    /// <summary>
    /// 名称，如 <see cref="SoftwareNames"/> 中的常量
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// 版本号，未能读到时为 null
    /// </summary>
    public string? Version { get; set; }
}
