/*
 * Confirmation popup for stopping live class recording: it is shown aligned to an owner window and
 * realigned when its size changes; cancel only hides it, while confirm hides it and then runs the
 * shared stop command.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 实时课堂结束采集确认弹窗。
/// </summary>
public partial class RecordingStopConfirmationWindow : RecordingCalculateAlignedWindow
{
    public RecordingStopConfirmationWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 显示弹窗并根据 Owner 计算对齐位置。
    /// </summary>
    public void ShowAtAlignmentAndPosition(Window owner)
    {
        Show();
        // Alignment runs after Show, using the root container's padding as the offset.
        CalculateAlignedPosition(owner, RootContainer.Padding);
    }

    /// <inheritdoc />
    protected override void OnSizeChanged(SizeChangedEventArgs e)
    {
        base.OnSizeChanged(e);

        // Realignment is skipped while the base class holds no AdditionalWindow.
        if (AdditionalWindow is not null)
        {
            // 在尺寸变化时重新计算位置，确保弹窗仍然保持对齐
            CalculateAlignedPosition(AdditionalWindow, RootContainer.Padding);
        }
    }

    /// <summary>
    /// 取消事件
    /// </summary>
    private void CancelButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Hide();
    }

    /// <summary>
    /// 确认（停止）事件
    /// </summary>
    private void StopButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Hide();
        // The null-conditional call stops nothing if no command is registered.
        UICommands.StopClassRecord?.Execute(new StopClassRecordCommandArgs
        {
            IsLauncherWindowMinimized = false,
            Source = UICommandsSource.StopFromClickButton
        });
    }
}
