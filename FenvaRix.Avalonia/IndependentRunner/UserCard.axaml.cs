/*
 * A user control whose one styled AccountInfo property is stored in Avalonia's property system, so
 * markup can bind or style it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AsyncImageLoader.Loaders;
using AsyncImageLoader;
using CalleLio.Account;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class UserCard : UserControl
{
    public UserCard()
    {
        // Builds the child controls declared in the paired markup file.
        this.InitializeComponent();
    }
    
    /// <summary>
    /// 登录账号信息
    /// </summary>
    public AccountInfo AccountInfo
    {
        get => GetValue(AccountInfoProperty);
        set => SetValue(AccountInfoProperty, value);
    }
    /// <summary>
    /// Registered without a default value, so AccountInfo reads null until it is set or bound.
    /// </summary>
    public static readonly StyledProperty<AccountInfo> AccountInfoProperty =
    AvaloniaProperty.Register<UserCard, AccountInfo>(nameof(AccountInfo));
}
