/*
 * Hosts a button that opens a settings window for the toolkit provider's configuration service;
 * SetToolkitProvider must be called first.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenvaRix.Avalonia.Toolkit;


namespace FenvaRix.Avalonia.Toolkit;

public partial class OtherContentControl : UserControl
{
    private ToolkitProvider? _toolkitProvider = null;
    private ConfigSettingWindow? _configSettingWindow = null;

    public OtherContentControl()
    {
        InitializeComponent();
    }

    public void SetToolkitProvider(ToolkitProvider toolkitProvider)
    {
        _toolkitProvider = toolkitProvider;
    }

    private void ConfigButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Clicks before SetToolkitProvider do nothing.
        if (_toolkitProvider is null) return;

        // One window is reused across clicks; a new one is built only before the first show or
        // once IsClosed reports the old one closed.
        if (_configSettingWindow is null || _configSettingWindow.IsClosed)
        {
            _configSettingWindow = new ConfigSettingWindow(_toolkitProvider.ConfigurationService);
        }
        _configSettingWindow.Show();
    }
}
