/*
 * Displays device status: a host passes in a ToolkitProvider, and when the control loads it awaits
 * a view model from that provider and binds it as DataContext.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace FenvaRix.Avalonia.Toolkit;

/// <summary>
/// 管家状态
/// </summary>
public partial class DeviceStatusControl : UserControl
{
    private ToolkitProvider? _toolkitProvider;

    public DeviceStatusControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 设置工具包提供者
    /// </summary>
    public void SetToolkitProvider(ToolkitProvider toolkitProvider)
    {
        // Read only in OnLoaded, so a provider set after loading takes effect on the next load.
        _toolkitProvider = toolkitProvider;
    }

    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // 在加载时设置数据上下文
        if (_toolkitProvider != null)
        {
            // Without a provider the DataContext is left untouched.
            var viewModel = await _toolkitProvider.CreateDeviceStatusControlViewModelAsync();
            DataContext = viewModel;
        }
    }
}
