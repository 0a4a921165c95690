using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// SwitchLoginModeControl.axaml 的交互逻辑。
/// </summary>
public partial class SwitchLoginModeControl : UserControl
{
    /// <summary>
    /// 初始化 <see cref="SwitchLoginModeControl"/> 类的新实例。
    /// </summary>
    public SwitchLoginModeControl()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// 获取或设置登录方式。
    /// </summary>
    public LoginMode LoginMode
    {
        // The axaml binds both buttons' visibility to this value, so setting it swaps the corner
        // button; the default QrCode shows the conventional-login button.
        get => GetValue(LoginModeProperty);
        set => SetValue(LoginModeProperty, value);
    }

    /// <summary>
    /// 标识 <see cref="LoginMode"/> 属性。
    /// </summary>
    public static readonly StyledProperty<LoginMode> LoginModeProperty =
        AvaloniaProperty.Register<SwitchLoginModeControl, LoginMode>
        (nameof(LoginMode), LoginMode.QrCode);
}
