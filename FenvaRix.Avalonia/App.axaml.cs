using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace FenvaRix.Avalonia;

/// <summary>
/// 应用程序：主题、控件样式与界面公用的资源
/// </summary>
public partial class App : Application
{
    /// <inheritdoc />
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// 在 UI 线程上执行
    /// </summary>
    /// <param name="action">要执行的操作</param>
    /// <returns>操作执行完成的任务</returns>
    public static Task UIThreadInvokeAsync(Action action)
    {
        return Dispatcher.UIThread.InvokeAsync(action).GetTask();
    }
}
