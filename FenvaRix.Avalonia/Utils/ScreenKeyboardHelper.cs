/*
 * Starts the Windows on-screen keyboard (osk) when a text box is pressed with touch or pen rather
 * than a mouse. IsKeyboardVisible only checks for a running process named osk, so it reports
 * whether the program is running, not whether it is on screen. The press handler starts a new
 * process only when none is found.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace FenvaRix.Avalonia.Utils;

/// <summary>
/// 屏幕键盘（Windows 的 osk）
/// </summary>
public static class ScreenKeyboardHelper
{
    /// <summary>
    /// 屏幕键盘是否已显示
    /// </summary>
    public static bool IsKeyboardVisible => Process.GetProcessesByName("osk").Length > 0;

    /// <summary>
    /// 启动屏幕键盘
    /// </summary>
    public static void StartScreenKeyboard()
    {
        // UseShellExecute lets the shell find osk.exe by name, without a full path.
        Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
    }

    /// <summary>
    /// 在 Windows 上用触摸或笔点击输入框时，若屏幕键盘未显示则启动它
    /// </summary>
    /// <param name="textBox">输入框</param>
    public static void SetScreenKeyboardSupport(this TextBox textBox)
    {
        // 以隧道路由注册，先于输入框自身处理按下
        textBox.AddHandler(InputElement.PointerPressedEvent, (_, e) =>
        {
            // Mouse presses are skipped, and the check for a running osk process prevents a second
            // keyboard from being launched on every tap.
            if (e.Pointer.Type != PointerType.Mouse
                && OperatingSystem.IsWindows()
                && !IsKeyboardVisible)
            {
                StartScreenKeyboard();
            }
        }, RoutingStrategies.Tunnel);
    }
}
