using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace Sytazo.GurnetUi.Controls;

/// <summary>
///     提示框：标题、内容与一到两个按钮的对话框窗口。点主要按钮时 <see cref="ShowDialog(Window)" /> 答 true，点次要按钮答
///     false，直接关闭窗口答 null。
/// </summary>
public class PromptBox : Window
{
    /// <summary>
    ///     标题字号。
    /// </summary>
    public static readonly StyledProperty<double> TitleFontSizeProperty =
        AvaloniaProperty.Register<PromptBox, double>(nameof(TitleFontSize), 18);

    /// <summary>
    ///     主要按钮的文字。
    /// </summary>
    public static readonly StyledProperty<string?> PrimaryButtonTextProperty =
        AvaloniaProperty.Register<PromptBox, string?>(nameof(PrimaryButtonText));

    /// <summary>
    ///     次要按钮的文字。
    /// </summary>
    public static readonly StyledProperty<string?> SecondaryButtonTextProperty =
        AvaloniaProperty.Register<PromptBox, string?>(nameof(SecondaryButtonText));

    /// <summary>
    ///     按钮的布局。
    /// </summary>
    public static readonly StyledProperty<PromptBoxLayout> LayoutProperty =
        AvaloniaProperty.Register<PromptBox, PromptBoxLayout>(nameof(Layout));

    /// <summary>
    ///     标题字号。
    /// </summary>
    public double TitleFontSize
    {
        // Registered with a default of 18, which applies when no style or local value sets it.
        get => GetValue(TitleFontSizeProperty);
        set => SetValue(TitleFontSizeProperty, value);
    }

    /// <summary>
    ///     主要按钮的文字。
    /// </summary>
    public string? PrimaryButtonText
    {
        get => GetValue(PrimaryButtonTextProperty);
        set => SetValue(PrimaryButtonTextProperty, value);
    }

    /// <summary>
    ///     次要按钮的文字。
    /// </summary>
    public string? SecondaryButtonText
    {
        get => GetValue(SecondaryButtonTextProperty);
        set => SetValue(SecondaryButtonTextProperty, value);
    }

    /// <summary>
    ///     按钮的布局。
    /// </summary>
    public PromptBoxLayout Layout
    {
        // Unset, this is PrimaryAndSecondary, the first member of PromptBoxLayout.
        get => GetValue(LayoutProperty);
        set => SetValue(LayoutProperty, value);
    }

    /// <summary>
    ///     以 <paramref name="owner" /> 为所有者显示提示框，等它关闭。
    /// </summary>
    /// <returns>点主要按钮为 true，点次要按钮为 false，直接关闭为 null。</returns>
    public new Task<bool?> ShowDialog(Window owner) => ShowDialog<bool?>(owner);

    /// <inheritdoc />
    protected override Type StyleKeyOverride => typeof(PromptBox);

    /// <inheritdoc />
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        // A template without a part of this name leaves that button unwired; the parts are looked
        // up again each time a template is applied.
        if (e.NameScope.Find<Avalonia.Controls.Button>("PART_PrimaryButton") is { } primaryButton)
        {
            // The value passed to Close becomes the result of ShowDialog; closing the window any
            // other way gives null, the default of bool?.
            primaryButton.Click += (_, _) => Close(true);
        }

        if (e.NameScope.Find<Avalonia.Controls.Button>("PART_SecondaryButton") is { } secondaryButton)
        {
            secondaryButton.Click += (_, _) => Close(false);
        }
    }
}
