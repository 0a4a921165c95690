/*
 * Shows the debug and time-prompt settings of an injected configuration service for editing, then
 * writes them back on save. When the window loads, the current values are copied into a view model
 * that serves as the data context. The save handler copies the view model's values into the
 * service, shows a confirmation dialog and closes the window once that dialog is dismissed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Sytazo.GurnetUi.Controls;
using CalleLio.Configuration;

namespace FenvaRix.Avalonia.Toolkit;

/// <summary>
/// 配置设置窗口
/// </summary>
public partial class ConfigSettingWindow : StyledWindow
{
    private readonly IConfigurationService _configurationService;
    /// <summary>
    /// Created when the field is initialized, so it already exists when the constructor assigns it
    /// as the data context.
    /// </summary>
    private readonly ConfigSettingWindowViewModel _viewModel = new ConfigSettingWindowViewModel();

    /// <summary>
    /// 构造方法
    /// </summary>
    /// <param name="configurationService"></param>
    public ConfigSettingWindow(IConfigurationService configurationService)
    {
        InitializeComponent();

        // Bindings read from this view model, so edits in the window change only the view model
        // until Save is clicked.
        DataContext = _viewModel;
        _configurationService = configurationService;
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Runs on each load and overwrites the view model with the service's current Debug values,
        // discarding any earlier unsaved edits.
        _viewModel.UseTestEnvironment = _configurationService.Debug.UseTestEnvironment;
        _viewModel.IsUseCustomGarvifenDeviceTestHost = _configurationService.Debug.IsUseCustomGarvifenDeviceTestHost;
        _viewModel.CustomGarvifenDeviceTestHost = _configurationService.Debug.CustomGarvifenDeviceTestHost;
        _viewModel.OpenAdaptedDeviceMock = _configurationService.Debug.OpenAdaptedDeviceMock;
        _viewModel.IsRtspsDisabled = _configurationService.Debug.IsRtspsDisabled;
        _viewModel.IsServerCertificateDisabled = _configurationService.Debug.IsServerCertificateDisabled;
        _viewModel.IsWssClientCertificateDisabled = _configurationService.Debug.IsWssClientCertificateDisabled;
        _viewModel.IpcDebugLogEnabled = _configurationService.Debug.IpcDebugLogEnabled;
        _viewModel.WsDebugLogEnabled = _configurationService.Debug.WsDebugLogEnabled;
        _viewModel.MDnsDebugLogEnabled = _configurationService.Debug.MDnsDebugLogEnabled;

        // A fresh TimePrompt instance is assigned rather than mutated in place, copying the three
        // time values.
        _viewModel.TimePrompt = new TimePromptViewModel
        {
            TriggerTime = _configurationService.TimePrompt.TriggerTime,
            DelayTime = _configurationService.TimePrompt.DelayTime,
            HintTime = _configurationService.TimePrompt.HintTime,
        };
    }

    /// <summary>
    /// Declared async void because it is an event handler, so an exception thrown here is not
    /// returned to any caller.
    /// </summary>
    private async void SaveButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // UseTestEnvironment is written to both the Compatible and Debug sections, although
        // loading reads only the Debug one.
        _configurationService.Compatible.UseTestEnvironment = _viewModel.UseTestEnvironment;
        _configurationService.Debug.UseTestEnvironment = _viewModel.UseTestEnvironment;
        _configurationService.Debug.IsUseCustomGarvifenDeviceTestHost = _viewModel.IsUseCustomGarvifenDeviceTestHost;
        _configurationService.Debug.CustomGarvifenDeviceTestHost = _viewModel.CustomGarvifenDeviceTestHost;
        _configurationService.Debug.OpenAdaptedDeviceMock = _viewModel.OpenAdaptedDeviceMock;
        _configurationService.Debug.IsRtspsDisabled = _viewModel.IsRtspsDisabled;
        _configurationService.Debug.IsServerCertificateDisabled = _viewModel.IsServerCertificateDisabled;
        _configurationService.Debug.IsWssClientCertificateDisabled = _viewModel.IsWssClientCertificateDisabled;
        _configurationService.Debug.IpcDebugLogEnabled = _viewModel.IpcDebugLogEnabled;
        _configurationService.Debug.WsDebugLogEnabled = _viewModel.WsDebugLogEnabled;
        _configurationService.Debug.MDnsDebugLogEnabled = _viewModel.MDnsDebugLogEnabled;
        // TimePrompt is assigned in OnLoaded; if it is null, the service's time-prompt values stay
        // unchanged.
        if (_viewModel.TimePrompt != null)
        {
            _configurationService.TimePrompt.TriggerTime = _viewModel.TimePrompt.TriggerTime;
            _configurationService.TimePrompt.DelayTime = _viewModel.TimePrompt.DelayTime;
            _configurationService.TimePrompt.HintTime = _viewModel.TimePrompt.HintTime;
        }

        // 配置保存成功后的提示框
        var successPromptBox = new PromptBox
        {
            Title = "保存成功", Content = "配置已保存，重启系统/程序后生效", Layout = PromptBoxLayout.OnlyPrimary, PrimaryButtonText = "知道了"
        };
        // Closing waits until the user dismisses the prompt, which says the settings take effect
        // after a restart.
        await successPromptBox.ShowDialog(this);
        Close();
    }
}
