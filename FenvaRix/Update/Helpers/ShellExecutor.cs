/*
 * Starts a program with arguments and returns at once; the using only disposes the returned
 * Process object, which does not end the started program.
 */
using System.Diagnostics;

namespace FenvaRix.Update.Helpers;

/// <summary>
/// 进程启动工具
/// </summary>
public static class ShellExecutor
{
    /// <summary>
    /// 在后台启动程序，不等待它退出。新进程以本进程用户的普通权限运行，不请求提升。
    /// </summary>
    public static void StartProcessWithNormalAccessRightsBackground(string fileName, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false });
    }
}
