/*
 * A topmost dialog that checks at construction whether a launcher executable exists at fixed paths
 * for the current OS, and exposes the result as a styled bool property. The close button only
 * closes the window. The open button closes it and then starts that executable on a thread-pool
 * task. Start failures are logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenvaRix.Avalonia.IndependentRunner;
using CalleLio.Logging;

namespace FenvaRix.Avalonia.SchoolBindingHint;

/// <summary>
/// SchoolBindingHintWindow.axaml 的交互逻辑
/// </summary>
public partial class SchoolBindingHintWindow : TopmostWindow
{
    private const string WindowVelsatecServiceEntry = @"C:\Program Files (x86)\Velsatec\VelsatecService\VelsatecHugoLauncher\VelsatecHugoLauncher.exe";
    private const string LinuxVelsatecServiceEntry = "/opt/apps/com.velsatec.terminalmanager/presentation/VelsatecServiceAssistant";
    private const string LinuxVelsatecServiceEntry2 = "/opt/apps/com.velsatec.terminalmanager/files/presentation/VelsatecServiceAssistant";

    public SchoolBindingHintWindow()
    {
        InitializeComponent();

        // Runs once, after the markup is loaded; the property is not re-checked later while the
        // window stays open.
        CheckIsVelsatecServiceExist();
    }

    /// <summary>
    /// Reads false until the constructor's check assigns it.
    /// </summary>
    public static readonly StyledProperty<bool> IsVelsatecServiceInstalledProperty =
        AvaloniaProperty.Register<SchoolBindingHintWindow, bool>(nameof(IsVelsatecServiceInstalled), defaultValue: false);

    /// <summary>
    /// 是否已安装希沃管家
    /// </summary>
    public bool IsVelsatecServiceInstalled
    {
        get => GetValue(IsVelsatecServiceInstalledProperty);
        
        set => SetValue(IsVelsatecServiceInstalledProperty, value);
    }

    private void CloseButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OpenVelsatecServiceButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
        // The launch is fire-and-forget, so the window closes without waiting for the process.
        StartVelsatecService();
    }

    private void CheckIsVelsatecServiceExist()
    {
        if (OperatingSystem.IsLinux())
        {
            // Linux has two possible install locations; either one counts as installed.
            IsVelsatecServiceInstalled = File.Exists(LinuxVelsatecServiceEntry) || File.Exists(LinuxVelsatecServiceEntry2);
        }
        else
        {
            // Every non-Linux OS, macOS included, checks the Windows path.
            IsVelsatecServiceInstalled = File.Exists(WindowVelsatecServiceEntry);
        }

        Log.Message($"[Device] 检查管家服务是否存在：{IsVelsatecServiceInstalled}");
    }

    private void StartVelsatecService()
    {
        // The result is discarded, so exceptions surface only through the catch below.
        _ = Task.Run(() =>
        {
            try
            {
                if (OperatingSystem.IsLinux())
                {
                    // The first path wins when both exist; if neither exists, nothing starts and
                    // nothing is logged.
                    if (File.Exists(LinuxVelsatecServiceEntry))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = LinuxVelsatecServiceEntry,
                            Arguments = "--no-sandbox --desktop",
                        });
                    }
                    else if (File.Exists(LinuxVelsatecServiceEntry2))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = LinuxVelsatecServiceEntry2,
                            Arguments = "--no-sandbox --desktop",
                        });
                    }
                }
                else
                {
                    // No existence check here; a missing file throws and is caught below.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = WindowVelsatecServiceEntry,
                        Arguments = "/runmode=launcher",
                    });
                }
            }
            catch (Exception e)
            {
                // Logging is the only feedback; the user sees nothing.
                Log.Error("[Device] 打开管家服务失败", e);
            }
        });
    }
}
