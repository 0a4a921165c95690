/*
 * A reusable card control that holds a title, a message, texts for two buttons and flags for each
 * button, all as styled properties that markup, styles or bindings can set. Clicks on its two
 * buttons are passed on to the owner as two plain .NET events.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace FenvaRix.Avalonia;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public partial class MaskHintCard : UserControl
{
    public MaskHintCard()
    {
        // Loads the control's paired markup, which has to run before any named part from it can be
        // used.
        InitializeComponent();
    }

    /// <summary>
    /// Each styled property is registered with this class as owner, and the CLR wrapper below only
    /// reads or writes its value; string properties that are never set read as null.
    /// </summary>
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<MaskHintCard, string?>(nameof(Title));
    
    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly StyledProperty<string?> MessageProperty =
        AvaloniaProperty.Register<MaskHintCard, string?>(nameof(Message));
    
    public string? Message
    {
        get => GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// Reads as false until a caller sets it.
    /// </summary>
    public static readonly StyledProperty<bool> IsOnlyOneButtonProperty =
        AvaloniaProperty.Register<MaskHintCard, bool>(nameof(IsOnlyOneButton), false);

    public bool IsOnlyOneButton
    {
        get => GetValue(IsOnlyOneButtonProperty);
        set => SetValue(IsOnlyOneButtonProperty, value);
    }

    public static readonly StyledProperty<string?> PrimaryButtonTextProperty =
        AvaloniaProperty.Register<MaskHintCard, string?>(nameof(PrimaryButtonText));

    public string? PrimaryButtonText
    {
        get => GetValue(PrimaryButtonTextProperty);
        set => SetValue(PrimaryButtonTextProperty, value);
    }

    public static readonly StyledProperty<string?> SecondaryButtonTextProperty =
        AvaloniaProperty.Register<MaskHintCard, string?>(nameof(SecondaryButtonText));

    public string? SecondaryButtonText
    {
        get => GetValue(SecondaryButtonTextProperty);
        set => SetValue(SecondaryButtonTextProperty, value);
    }

    /// <summary>
    /// Both enable flags read as true unless a caller sets them to false.
    /// </summary>
    public static readonly StyledProperty<bool> IsPrimaryButtonEnableProperty =
        AvaloniaProperty.Register<MaskHintCard, bool>(nameof(IsPrimaryButtonEnable), true);

    public bool IsPrimaryButtonEnable
    {
        get => GetValue(IsPrimaryButtonEnableProperty);
        set => SetValue(IsPrimaryButtonEnableProperty, value);
    }

    public static readonly StyledProperty<bool> IsSecondaryButtonEnableProperty =
        AvaloniaProperty.Register<MaskHintCard, bool>(nameof(IsSecondaryButtonEnable), true);

    public bool IsSecondaryButtonEnable
    {
        get => GetValue(IsSecondaryButtonEnableProperty);
        set => SetValue(IsSecondaryButtonEnableProperty, value);
    }

    public event EventHandler? PrimaryButtonClick;

    public event EventHandler? SecondaryButtonClick;

    void PrimaryButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Raised again with the card as sender and empty arguments, so listeners do not get the
        // routed event data; the null-conditional call does nothing when no handler is attached.
        PrimaryButtonClick?.Invoke(this, EventArgs.Empty);
    }

    void SecondaryButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Same pattern as the primary button, feeding the separate secondary event.
        SecondaryButtonClick?.Invoke(this, EventArgs.Empty);
    }
}
