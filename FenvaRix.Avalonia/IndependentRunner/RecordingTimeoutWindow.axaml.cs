/*
 * Hosts a time-prompt view model whose countdown moves one step on each Tick call from outside.
 * When the view model reports a timeout, the window hides and sends the stop-recording command
 * with the launcher minimized. The extend and stop buttons also hide the window first, then extend
 * the recording or stop it at once with the launcher not minimized. Reset must supply the view
 * model before the first Tick.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;

namespace FenvaRix.Avalonia.IndependentRunner;

/// <summary>
/// 录制中的时间提示（超时）弹窗：倒计时结束前不延长则自动结束录制。
/// </summary>
public partial class RecordingTimeoutWindow : RecordingCalculateAlignedWindow
{
    public RecordingTimeoutWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 换上新的提示。
    /// </summary>
    public void Reset(TimePromptViewModel viewModel)
    {
        DataContext = viewModel;
    }

    /// <summary>
    /// 显示弹窗并根据 Owner 计算对齐位置。
    /// </summary>
    public void ShowAtAlignmentAndPosition(Window owner)
    {
        Show();
        CalculateAlignedPosition(owner, RootContainer.Padding);
    }

    /// <summary>
    /// 倒计时走过一秒；倒计时结束时隐藏弹窗并自动结束录制。
    /// </summary>
    public void Tick()
    {
        // This cast throws if DataContext is null or is not a TimePromptViewModel.
        var viewModel = (TimePromptViewModel)DataContext!;
        viewModel.Tick();
        if (!viewModel.IsTimeout)
        {
            return;
        }

        Hide();
        // The source value lets the stop handler tell a timeout stop from a button stop.
        UICommands.StopClassRecord?.Execute(new StopClassRecordCommandArgs
        {
            IsLauncherWindowMinimized = true,
            Source = UICommandsSource.StopFromTimeout
        });
    }

    /// <inheritdoc />
    protected override void OnSizeChanged(SizeChangedEventArgs e)
    {
        base.OnSizeChanged(e);

        // 尺寸变化时重新对齐
        if (AdditionalWindow is not null)
        {
            // Aligns again against AdditionalWindow whenever it is set, so a change in size keeps
            // the window aligned.
            CalculateAlignedPosition(AdditionalWindow, RootContainer.Padding);
        }
    }

    /// <summary>
    /// 延长录制。
    /// </summary>
    private void ExtendButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Hide();
        UICommands.ExtendedRecordClick?.Execute(null);
    }

    /// <summary>
    /// 立即结束录制。
    /// </summary>
    private void StopButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Hide();
        UICommands.StopClassRecord?.Execute(new StopClassRecordCommandArgs
        {
            IsLauncherWindowMinimized = false,
            Source = UICommandsSource.StopFromClickButton
        });
    }
}
