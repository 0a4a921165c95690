/*
 * Shows a closable hint panel that hides itself from its close button and briefly pulses
 * ShadowContainer larger and back when the root handler gets a press; a flag keeps presses from
 * starting overlapping runs.
 */
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class AppQrCodeHintControl : UserControl
{
    private Animation _animation;

    /// <summary>
    /// Stays true for the whole awaited run, so presses during a shake are ignored.
    /// </summary>
    private bool _isAnimationPlaying;

    public AppQrCodeHintControl()
    {
        InitializeComponent();
    }

    private void CloseButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // SetCurrentValue hides the control without replacing any binding on IsVisible.
        SetCurrentValue(IsVisibleProperty, false);
    }

    private void InputElement_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Marking the press handled stops it from bubbling to handlers higher in the tree.
        e.Handled = true;
    }

    private async Task ShakeAnimation(Animatable ctrl)
    {
        if (_isAnimationPlaying)
            return;
        if (_animation is null)
        {
            _animation = new Animation();
            _animation.Duration = TimeSpan.FromMilliseconds(200);
            // At 10% of 200 ms, that is 20 ms, both scales reach 1.05, then return to 1 by the
            // end.
            _animation.Children.Add(new KeyFrame
            {
                Setters =
                {
                    new Setter(ScaleTransform.ScaleXProperty, 1.05),
                    new Setter(ScaleTransform.ScaleYProperty, 1.05)
                },
                Cue = new Cue(1d / 10)
            });
            _animation.Children.Add(new KeyFrame
            {
                Setters =
                {
                    new Setter(ScaleTransform.ScaleXProperty, 1),
                    new Setter(ScaleTransform.ScaleYProperty, 1)
                },
                Cue = new Cue(1)
            });
        }

        _isAnimationPlaying = true;
        await _animation.RunAsync(ctrl);
        _isAnimationPlaying = false;
    }

    private void RootInputElement_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The task is discarded, so the handler returns at once while the animation runs.
        _ = ShakeAnimation(ShadowContainer);
    }
}
