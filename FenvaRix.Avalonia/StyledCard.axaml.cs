/*
 * A card control whose title, message, image type, button texts, button enable flags, one-button
 * flag and extra content are all Avalonia styled properties, so styles, bindings and code can set
 * them alike. The paired markup is loaded by the constructor. The two private handlers turn routed
 * click events into the plain PrimaryButtonClick and SecondaryButtonClick events, so callers
 * subscribe to the card rather than to its inner buttons.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace FenvaRix.Avalonia;

/// <summary>
/// 提示卡片
/// </summary>
public partial class StyledCard : UserControl
{
    public StyledCard()
    {
        // Loads the paired markup; the card's visual content does not exist until this has run.
        InitializeComponent();
    }

    /// <summary>
    /// 标题
    /// </summary>
    public string? Title
    {
        // Reads the effective value from the property system, so a value set by a style or binding
        // is returned here; it is null when nothing has set it.
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// 标题
    /// </summary>
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<StyledCard, string?>(nameof(Title));

    /// <summary>
    /// 消息
    /// </summary>
    public string? Message
    {
        get => GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// 消息
    /// </summary>
    public static readonly StyledProperty<string?> MessageProperty =
        AvaloniaProperty.Register<StyledCard, string?>(nameof(Message));

    /// <summary>
    /// 是否只有一个按钮
    /// </summary>
    public bool IsOnlyOneButton
    {
        // Registered with no default, so this is false unless something sets it.
        get => GetValue(IsOnlyOneButtonProperty);
        set => SetValue(IsOnlyOneButtonProperty, value);
    }

    /// <summary>
    /// 是否只有一个按钮
    /// </summary>
    public static readonly StyledProperty<bool> IsOnlyOneButtonProperty =
        AvaloniaProperty.Register<StyledCard, bool>(nameof(IsOnlyOneButton));

    /// <summary>
    /// 图片类型
    /// </summary>
    public StyledCardImageType ImageType
    {
        // Registered with no default, so an unset card gets the enum's default (zero) value.
        get => GetValue(ImageTypeProperty);
        set => SetValue(ImageTypeProperty, value);
    }

    /// <summary>
    /// 图片类型
    /// </summary>
    public static readonly StyledProperty<StyledCardImageType> ImageTypeProperty =
        AvaloniaProperty.Register<StyledCard, StyledCardImageType>(nameof(ImageType));

    /// <summary>
    /// 按钮文本
    /// </summary>
    public string? PrimaryButtonText
    {
        get => GetValue(PrimaryButtonTextProperty);
        set => SetValue(PrimaryButtonTextProperty, value);
    }

    /// <summary>
    /// 按钮文本
    /// </summary>
    public static readonly StyledProperty<string?> PrimaryButtonTextProperty =
        AvaloniaProperty.Register<StyledCard, string?>(nameof(PrimaryButtonText));

    /// <summary>
    /// 按钮文本
    /// </summary>
    public string? SecondaryButtonText
    {
        get => GetValue(SecondaryButtonTextProperty);
        set => SetValue(SecondaryButtonTextProperty, value);
    }

    /// <summary>
    /// 按钮文本
    /// </summary>
    public static readonly StyledProperty<string?> SecondaryButtonTextProperty =
        AvaloniaProperty.Register<StyledCard, string?>(nameof(SecondaryButtonText));

    /// <summary>
    /// 是否启用主要按钮
    /// </summary>
    public bool IsPrimaryButtonEnable
    {
        // The registration below gives true as the default, so this reads true until something
        // sets it to false.
        get => GetValue(IsPrimaryButtonEnableProperty);
        set => SetValue(IsPrimaryButtonEnableProperty, value);
    }

    /// <summary>
    /// 是否启用主要按钮
    /// </summary>
    public static readonly StyledProperty<bool> IsPrimaryButtonEnableProperty =
        AvaloniaProperty.Register<StyledCard, bool>(nameof(IsPrimaryButtonEnable), true);

    /// <summary>
    /// 是否启用次要按钮
    /// </summary>
    public bool IsSecondaryButtonEnable
    {
        // Also defaults to true, independently of the primary flag.
        get => GetValue(IsSecondaryButtonEnableProperty);
        set => SetValue(IsSecondaryButtonEnableProperty, value);
    }

    /// <summary>
    /// 是否启用次要按钮
    /// </summary>
    public static readonly StyledProperty<bool> IsSecondaryButtonEnableProperty =
        AvaloniaProperty.Register<StyledCard, bool>(nameof(IsSecondaryButtonEnable), true);

    /// <summary>
    /// 扩展内容
    /// </summary>
    public object? ExtensionContent
    {
        // Accepts any object and is null by default.
        get => GetValue(ExtensionContentProperty);
        set => SetValue(ExtensionContentProperty, value);
    }

    /// <summary>
    /// 扩展内容
    /// </summary>
    public static readonly StyledProperty<object?> ExtensionContentProperty =
        AvaloniaProperty.Register<StyledCard, object?>(nameof(ExtensionContent));

    /// <summary>
    /// 主要按钮单击事件
    /// </summary>
    public event EventHandler? PrimaryButtonClick;

    /// <summary>
    /// 次要按钮单击事件
    /// </summary>
    public event EventHandler? SecondaryButtonClick;

    private void PrimaryButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Re-raises with the card as sender and EventArgs.Empty, so subscribers get no
        // routed-event details; if nobody has subscribed, nothing happens.
        PrimaryButtonClick?.Invoke(this, EventArgs.Empty);
    }

    private void SecondaryButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Same as the primary handler: the card is the sender and the routed arguments are
        // dropped.
        SecondaryButtonClick?.Invoke(this, EventArgs.Empty);
    }
}
