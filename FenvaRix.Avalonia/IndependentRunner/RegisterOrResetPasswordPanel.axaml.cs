/*
 * Runs a two-step register or reset-password flow. In step one the user refreshes the verification
 * code and checks it. In step two the phone, code and password are submitted together. Each button
 * packs the current field values into an argument object and runs the matching shared command,
 * which does nothing when null. IsFirstStep defaults to true and is switched from outside.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenvaRix.Avalonia.Utils;
using Sytazo.Net.WebServices.Account;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 注册新账号 / 找回密码面板，DataContext 为 LoginViewModel。
/// 第一步校验手机（图片验证码、短信验证码），第二步设置密码。
/// </summary>
public partial class RegisterOrResetPasswordPanel : UserControl
{
    /// <summary>
    /// 标识 <see cref="IsFirstStep"/> 属性。
    /// </summary>
    public static readonly StyledProperty<bool> IsFirstStepProperty =
        AvaloniaProperty.Register<RegisterOrResetPasswordPanel, bool>(nameof(IsFirstStep), true);

    public RegisterOrResetPasswordPanel()
    {
        InitializeComponent();
        PhoneTextBox.SetScreenKeyboardSupport();
        ValidateCodeTextBox.SetScreenKeyboardSupport();
        PasswordTextBox.SetScreenKeyboardSupport();
    }

    /// <summary>
    /// 是否处于第一步（校验手机）。
    /// </summary>
    public bool IsFirstStep
    {
        get => GetValue(IsFirstStepProperty);
        set => SetValue(IsFirstStepProperty, value);
    }

    /// <summary>
    /// The phone and code are trimmed, and null text becomes empty, so none of the commands
    /// receives null for them.
    /// </summary>
    private string Phone => PhoneTextBox.Text?.Trim() ?? "";

    private string ValidateCode => ValidateCodeTextBox.Text?.Trim() ?? "";

    private void RefreshValidateCodeButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // The Capture text is passed untrimmed.
        UICommands.RefreshValidateCode?.Execute(new RefreshValidateCodeInfo { UserName = Phone, Capture = CaptureBox.Text ?? "" });
    }

    private void NextButton_OnClick(object? sender, RoutedEventArgs e)
    {
        UICommands.CheckVerificationCode?.Execute(new CheckVerificationCodeInfo { UserName = Phone, ValidateCode = ValidateCode });
    }

    private void FinishButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // The phone and code are read again here, so changes made after step one go into the final
        // request.
        UICommands.RegisterAccount?.Execute(new RegisterInfo { Phone = Phone, ValidateCode = ValidateCode, Password = PasswordTextBox.Text ?? "" });
    }

    /// <summary>
    /// SetCurrentValue changes the value without replacing the binding on IsVisible.
    /// </summary>
    private void CloseButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // 绑定为 TwoWay，隐藏会写回视图模型
        SetCurrentValue(IsVisibleProperty, false);
    }
}
