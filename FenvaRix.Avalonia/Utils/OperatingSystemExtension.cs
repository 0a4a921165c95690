namespace FenvaRix.Avalonia.Utils;

/// <summary>
/// 操作系统相关的判断
/// </summary>
public static class OperatingSystemExtension
{
    /// <summary>
    /// 是否需要兼容 Win7（Windows 7 及更早的系统，版本号低于 6.2）
    /// </summary>
    public static bool IsNeedCompatibleWin7()
    {
        return OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(6, 2);
    }
}
