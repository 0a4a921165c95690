namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// 安装结果：与下载结果同样的字段
/// </summary>
public class InstallResult : DownloadResult;
