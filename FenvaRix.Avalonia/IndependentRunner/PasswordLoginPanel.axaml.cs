/*
 * Adds on-screen keyboard support to both text boxes, and on click sends the typed login details
 * through the shared password-login command.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenvaRix.Avalonia.Utils;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 账号密码登录面板，DataContext 为 LoginViewModel；图片验证码在服务要求后显示。
/// </summary>
public partial class PasswordLoginPanel : UserControl
{
    public PasswordLoginPanel()
    {
        InitializeComponent();
        UserNameTextBox.SetScreenKeyboardSupport();
        PasswordTextBox.SetScreenKeyboardSupport();
    }

    private void LoginButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // The user name is trimmed, but the password is sent as typed. A null command makes the
        // click do nothing.
        UICommands.LoginByPassword?.Execute(new PasswordLoginInfo
        {
            UserName = UserNameTextBox.Text?.Trim() ?? "",
            Password = PasswordTextBox.Text ?? "",
            // 未输入验证码时不带验证码登录，直到服务要求验证码
            Capture = string.IsNullOrEmpty(CaptureBox.Text) ? null : CaptureBox.Text
        });
    }
}
