/*
 * Runs the toolkit launcher window. The constructor hands the shared toolkit provider to two child
 * controls, loading shows the provider's version, and the F1 key toggles whether the other button
 * is enabled. The remaining handlers create a shortcut, asking first on adapted devices, or open
 * the binding management window.
 */
using Avalonia.Interactivity;
using FenvaRix.Avalonia.DF16BindingTools;
using Sytazo.GurnetUi.Controls;
using Avalonia.Input;

namespace FenvaRix.Avalonia.Toolkit;
/// <summary>
/// 工具箱启动窗口
/// </summary>
public partial class ToolkitLauncher: StyledWindow
{
    private readonly ToolkitProvider _toolkitProvider;
    
    public ToolkitLauncher(ToolkitProvider toolkitProvider)
    {
        InitializeComponent();
        _toolkitProvider = toolkitProvider;
        // Both child controls get the same provider instance that this window keeps.
        TheDeviceStatusControl.SetToolkitProvider(toolkitProvider);
        TheOtherContentControl.SetToolkitProvider(toolkitProvider);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.F1)
        {
            // Each F1 press flips the current state, so pressing it twice restores it.
            OtherButton.IsEnabled = !OtherButton.IsEnabled;
        }
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        VersionTextBlock.Text = $"v{_toolkitProvider.Version}";
    }
    
    private async void CreateShortcutButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (_toolkitProvider.IsAdaptedDevice)
        {
            var result = await new PromptBox()
            {
                Width = 360,
                FontSize = 16,
                TitleFontSize = 18,
                Title = "检测到一体机设备为七代机",
                Content = "七代机无需创建快捷方式\r\n如无特殊需要请点击“取消”",
                PrimaryButtonText = "取消",
                SecondaryButtonText = "创建",
                Layout = PromptBoxLayout.SecondaryAndPrimary,
            }.ShowDialog(this);

            // Only a false result goes on to create the shortcut; true or null returns without
            // creating one.
            if (result != false)
            {
                return;
            }
        }
        // Devices that are not adapted reach this line with no prompt.
        _toolkitProvider.CreateShortcut();
    }
    
    private void Df16BindingManageButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Show with this window as owner opens the binding window without blocking this one.
        new DF16LocalBindingWindow(_toolkitProvider.BindingProvider).Show(this);
    }
}
