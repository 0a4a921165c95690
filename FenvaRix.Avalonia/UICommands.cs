using System.Windows.Input;

namespace FenvaRix.Avalonia;

/// <summary>
/// UI 命令：由服务赋值，由界面调用
/// </summary>
public static class UICommands
{
    /// <summary>
    /// 设置启动窗口是否可见（参数：bool）
    /// </summary>
    public static ICommand? SetLauncherWindowVisible { get; set; }

    /// <summary>
    /// 检测环境（参数：<see cref="UICommandsSource"/> 中的来源）
    /// </summary>
    public static ICommand? CheckingEnvironment { get; set; }

    /// <summary>
    /// 由其他进程激活界面（参数：命令行）
    /// </summary>
    public static ICommand? UIActiveFormOtherProcess { get; set; }

    /// <summary>
    /// 退出并清除账号
    /// </summary>
    public static ICommand? ExitAndClearAccount { get; set; }

    /// <summary>
    /// 显示登录界面
    /// </summary>
    public static ICommand? ShowLoginView { get; set; }

    /// <summary>
    /// 刷新二维码
    /// </summary>
    public static ICommand? FreshQrCode { get; set; }

    /// <summary>
    /// 使二维码失效
    /// </summary>
    public static ICommand? InvalidateQrCode { get; set; }

    /// <summary>
    /// 切换到二维码登录
    /// </summary>
    public static ICommand? SwitchToQrCodeLoginMode { get; set; }

    /// <summary>
    /// 切换到常规登录
    /// </summary>
    public static ICommand? SwitchToConventionalLoginMode { get; set; }

    /// <summary>
    /// 切换到密码登录
    /// </summary>
    public static ICommand? SwitchToPasswordLoginMode { get; set; }

    /// <summary>
    /// 使用 SSO 账号信息登录
    /// </summary>
    public static ICommand? LoginBySsoInfo { get; set; }

    /// <summary>
    /// 使用密码登录
    /// </summary>
    public static ICommand? LoginByPassword { get; set; }

    /// <summary>
    /// 显示退出登录提示
    /// </summary>
    public static ICommand? ShowLogoutHint { get; set; }

    /// <summary>
    /// 退出登录
    /// </summary>
    public static ICommand? Logout { get; set; }

    /// <summary>
    /// 刷新图形验证码
    /// </summary>
    public static ICommand? RefreshCapture { get; set; }

    /// <summary>
    /// 获取短信验证码
    /// </summary>
    public static ICommand? RefreshValidateCode { get; set; }

    /// <summary>
    /// 校验短信验证码
    /// </summary>
    public static ICommand? CheckVerificationCode { get; set; }

    /// <summary>
    /// 显示注册界面
    /// </summary>
    public static ICommand? ShowRegisterView { get; set; }

    /// <summary>
    /// 显示重置密码界面
    /// </summary>
    public static ICommand? ShowResetPasswordView { get; set; }

    /// <summary>
    /// 注册账号
    /// </summary>
    public static ICommand? RegisterAccount { get; set; }

    /// <summary>
    /// 开始课堂录制
    /// </summary>
    public static ICommand? StartClassRecord { get; set; }

    /// <summary>
    /// 显示结束确认
    /// </summary>
    public static ICommand? ShowStopConfirmation { get; set; }

    /// <summary>
    /// 结束课堂录制
    /// </summary>
    public static ICommand? StopClassRecord { get; set; }

    /// <summary>
    /// 点击延长录制
    /// </summary>
    public static ICommand? ExtendedRecordClick { get; set; }

    /// <summary>
    /// 点击显示二维码提示
    /// </summary>
    public static ICommand? ShowQrCodeHintClick { get; set; }

    /// <summary>
    /// 显示工具箱窗口
    /// </summary>
    public static ICommand? ShowToolkitWindow { get; set; }
}
