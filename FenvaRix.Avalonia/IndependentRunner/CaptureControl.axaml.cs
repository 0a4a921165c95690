/*
 * A user control for entering text against a displayed capture image. Styled properties carry a
 * warning flag, the image, and loading and retry visibility. The text, focus and change members
 * forward straight to the inner CaptureTextBox, so host code works with the box without reaching
 * into the control. On load, if no image is set yet, it asks the shared refresh command for one.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using FenvaRix.Avalonia.Utils;
using System;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class CaptureControl : UserControl
{
    /// <summary>
    /// Defaults to false and uses the default binding mode, unlike the loading and retry flags
    /// below.
    /// </summary>
    public readonly static StyledProperty<bool> IsInputBoxWarningVisibleProperty =
        AvaloniaProperty.Register<CaptureControl, bool>(nameof(IsInputBoxWarningVisible), defaultValue: false);

    public bool IsInputBoxWarningVisible
    {
        get { return GetValue(IsInputBoxWarningVisibleProperty); }
        set { SetValue(IsInputBoxWarningVisibleProperty, value); }
    }

    public readonly static StyledProperty<IImage?> CaptureImageProperty =
        AvaloniaProperty.Register<CaptureControl, IImage?>(nameof(CaptureImage));

    public IImage? CaptureImage
    {
        get { return GetValue(CaptureImageProperty); }
        set { SetValue(CaptureImageProperty, value); }
    }

    /// <summary>
    /// Registered as two-way by default, so a binding with no explicit mode writes changes made
    /// here back to its source.
    /// </summary>
    public readonly static StyledProperty<bool> IsLoadingVisibleProperty =
        AvaloniaProperty.Register<CaptureControl, bool>(nameof(IsLoadingVisible), defaultValue: default, defaultBindingMode: global::Avalonia.Data.BindingMode.TwoWay);

    public bool IsLoadingVisible
    {
        get { return GetValue(IsLoadingVisibleProperty); }
        set { SetValue(IsLoadingVisibleProperty, value); }
    }

    public readonly static StyledProperty<bool> IsRetryButtonVisibleProperty =
        AvaloniaProperty.Register<CaptureControl, bool>(nameof(IsRetryButtonVisible), defaultValue: default, defaultBindingMode: global::Avalonia.Data.BindingMode.TwoWay);

    public bool IsRetryButtonVisible
    {
        get { return GetValue(IsRetryButtonVisibleProperty); }
        set { SetValue(IsRetryButtonVisibleProperty, value); }
    }

    /// <summary>
    /// The custom accessors attach handlers to the inner text box, so each handler receives that
    /// box as sender, not this control.
    /// </summary>
    public event EventHandler<GotFocusEventArgs>? InputGotFocus
    {
        add => CaptureTextBox.GotFocus += value;

        remove => CaptureTextBox.GotFocus -= value;
    }

    public event EventHandler<TextChangedEventArgs>? TextChanged
    {
        add => CaptureTextBox.TextChanged += value;

        remove => CaptureTextBox.TextChanged -= value;
    }

    /// <summary>
    /// Reads and writes go straight to the text box; no copy is held here.
    /// </summary>
    public string? Text
    {
        get => CaptureTextBox.Text;

        set => CaptureTextBox.Text = value;
    }

    public CaptureControl()
    {
        InitializeComponent();
        // Must follow InitializeComponent, which creates the named text box this call configures.
        CaptureTextBox.SetScreenKeyboardSupport();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // A load with an image already present triggers no refresh, and the null-conditional call
        // does nothing while RefreshCapture is unset.
        if (CaptureImage is null)
        {
            UICommands.RefreshCapture?.Execute(null);
        }
    }
}
