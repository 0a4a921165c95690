namespace FenvaRix.Avalonia.IndependentRunner.ViewModel;

/// <summary>
/// 独立运行界面的视图模型：启动器窗口与录制窗口。
/// </summary>
public class MainViewModel
{
    /// <summary>
    /// 启动器窗口。
    /// </summary>
    public LauncherViewModel LauncherViewModel { get; } = new();

    /// <summary>
    /// 录制窗口。
    /// </summary>
    public RecordingViewModel RecordingViewModel { get; } = new();

    /// <summary>
    /// 重置所有视图为初始状态。
    /// </summary>
    public void Reset()
    {
        LauncherViewModel.Reset();
        RecordingViewModel.Reset();
    }
}
