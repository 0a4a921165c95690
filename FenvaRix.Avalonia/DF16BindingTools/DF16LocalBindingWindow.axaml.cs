/*
 * Drives the DF16 binding workflow for this site by showing or hiding view-model flags that decide
 * which card is visible. On load and on reset, Initialize asks the binding provider whether a DF16
 * is already bound and whether it is reachable. Each card's button starts one async flow: detect
 * the device id, search endpoints by MSN, bind, unbind then rebind, or unbind. Each flow raises
 * the loading flag, waits 200 ms, calls the provider, then flips flags or shows a network error.
 * The flows share state through the view model: DeviceId must be set before binding, and
 * SelectedDf16Info set by BindingDF16 is read later by UnbindingAndBindingDF16.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Sytazo.GurnetUi.Controls;
using FenvaRix.Avalonia.Utils;
using CalleLio.Device;
using CalleLio.HttpService;
using CalleLio.ServiceDiscovery;

namespace FenvaRix.Avalonia.DF16BindingTools;

public partial class DF16LocalBindingWindow : StyledWindow
{
    /// <summary>
    /// Also serves as DataContext. Every visibility flag and list the cards show lives here, so
    /// each flow communicates only by writing to it.
    /// </summary>
    private readonly DF16LocalViewModel _viewModel;
    private readonly DF16BindingProvider _bindingProvider;

    /// <summary>
    /// The pointer handler uses tunnel routing, so it runs before the TextBox processes the press
    /// itself.
    /// </summary>
    public DF16LocalBindingWindow(DF16BindingProvider bindingProvider)
    {
        _viewModel = new DF16LocalViewModel();
        InitializeComponent();
        DataContext = _viewModel;
        _bindingProvider = bindingProvider;

        // 添加 TextBox 的光标聚焦点击事件
        InputMsnTextBox.AddHandler(PointerPressedEvent, InputMsnTextBox_OnPointerPressed,
            RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Runs the full state check each time the window is loaded, before the user can act.
    /// </summary>
    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        await Initialize();
    }

    private void InputMsnTextBox_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Launches the on-screen keyboard only for touch or pen input on Windows, and only when it
        // is not already shown.
        if (e.Pointer.Type != PointerType.Mouse
            && OperatingSystem.IsWindows()
            && !ScreenKeyboardHelper.IsKeyboardVisible)
        {
            ScreenKeyboardHelper.StartScreenKeyboard();
        }
    }

    private void UnboundCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        // Starts the device-id check without awaiting, so the click handler returns at once.
        DetectBindingAvailabilityAsync().ConfigureAwait(false);
    }

    private void InputSearchMsnCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        // A null text becomes an empty string, and Contains("") then matches every endpoint whose
        // MSN is not null.
        SearchDF16Info(InputMsnTextBox.Text ?? string.Empty).ConfigureAwait(false);
    }

    private void NeedUnbindingMaskHintCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        // Reached after the user confirms that the selected DF16 must first be released from
        // another site.
        UnbindingAndBindingDF16().ConfigureAwait(false);
    }

    private void UnbindingConfirmationMaskHintCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        // Performs the actual unbind once the user has confirmed it on the confirmation card.
        UnbindingCurrentDF16Async().ConfigureAwait(false);
    }

    private void VelsatecServiceExceptionMaskHintCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        // Only dismisses the hint. The user can press the bind button again to retry.
        _viewModel.IsVelsatecServiceExceptionVisible = false;
    }

    private void SearchResultViewCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        BindingDF16().ConfigureAwait(false);
    }

    private void NetworkExceptionCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        // Only dismisses the error card. The view that was active underneath stays as it was.
        _viewModel.IsNetworkExceptionViewVisible = false;
    }

    private void BindingSuccessCard_OnSecondaryButtonClick(object? sender, EventArgs e)
    {
        // Opens the unbind confirmation rather than unbinding directly.
        _viewModel.IsUnbindingConfirmationViewVisible = true;
    }

    private void BindingSuccessCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        Close();
    }

    // 在Reset事件下调用
    private async void OnResetButtonClick(object? sender, EventArgs e)
    {
        // Repeats the startup check, so the window returns to whatever state the provider now
        // reports.
        await Initialize();
    }

    #region ==== 初始化 ====

    /// <summary>
    /// Determines whether the window opens on the bound view or the unbound view, and whether the
    /// bound device counts as online.
    /// </summary>
    private async Task Initialize()
    {
        _viewModel.Reset();

        _viewModel.IsLoadingVisible = true;
        // Delays before the provider call, so the loading indicator stays visible for at least 200
        // ms.
        await Task.Delay(200);
        var boundDf16Info = await _bindingProvider.CheckBoundDf16InfoAsync();
        _viewModel.IsLoadingVisible = false;

        // 如果场地已绑定DF16，则跳转到绑定界面
        if (boundDf16Info.HasDf16Bound)
        {
            _viewModel.BoundDF16Msn = boundDf16Info.Df16Msn;
            _viewModel.DeviceId = boundDf16Info.AssociatedIotDeviceId;
            _viewModel.IsUnboundViewVisible = false;

            // 判断本地服务是否存在
            _viewModel.IsOnline = _bindingProvider.GetDF16ServiceEndPoints()
                .Any(x => x.GetMsn() == boundDf16Info.Df16Msn);

            // 判断云端服务是否可以连接，如果绑定的是云端设备的话
            if (!_viewModel.IsOnline && boundDf16Info.IsCloudDf16)
            {
                // Consulted only when no local endpoint matched and the binding is a cloud one.
                // The device counts as online when the cloud lookup returns non-null Data.
                _viewModel.IsOnline = (await _bindingProvider.GetCloudServiceEndPointListAsync(boundDf16Info.Df16Msn)).Data != null;
            }
        }
        else
        {
            // Clears values left over from an earlier bound state, so a later bind cannot reuse a
            // stale id.
            _viewModel.BoundDF16Msn = null;
            _viewModel.DeviceId = null;
            _viewModel.IsUnboundViewVisible = true;
        }
    }

    #endregion

    #region ==== 场景一：绑定之前 ====

    private async Task DetectBindingAvailabilityAsync()
    {
        // Shows progress on the button during the call, and restores its label afterwards whatever
        // the result.
        UnboundCard.PrimaryButtonText = "绑定中...";
        _viewModel.IsLoadingVisible = true;
        await Task.Delay(200);
        // Stored for the later bind call, which sends this id as the local device.
        _viewModel.DeviceId = await _bindingProvider.GetDeviceIdAsync();
        _viewModel.IsLoadingVisible = false;
        UnboundCard.PrimaryButtonText = "绑定设备";

        // 如果得到的设备Id为空，说明管家未安装
        if (string.IsNullOrWhiteSpace(_viewModel.DeviceId))
        {
            _viewModel.IsVelsatecServiceExceptionVisible = true;
        }
        else // 否则输入DF16进行绑定
        {
            _viewModel.IsInputBindingViewVisible = true;
        }
    }

    #endregion

    #region ==== 场景二：解绑DF16 ====

    /// <summary>
    /// Uses the MSN and DeviceId that Initialize filled in. The confirmation card closes whether or
    /// not the call succeeds.
    /// </summary>
    private async Task UnbindingCurrentDF16Async()
    {
        _viewModel.IsLoadingVisible = true;
        await Task.Delay(200);
        var response = await _bindingProvider.UnbindDF16Async(_viewModel.BoundDF16Msn, _viewModel.DeviceId);
        _viewModel.IsLoadingVisible = false;
        _viewModel.IsUnbindingConfirmationViewVisible = false;
        if (response.Success)
        {
            _viewModel.BoundDF16Msn = null;
            _viewModel.IsUnbindingSuccessViewVisible = true;
        }
        else // 接口异常
        {
            ShowNetworkExceptionView(response, "解绑DF16");
        }
    }

    #endregion

    #region ==== 场景三：搜索DF16 ====

    /// <summary>
    /// Matches MSNs by case-insensitive substring. For example, input "ab12" matches endpoint MSN
    /// "XAB123".
    /// </summary>
    private async Task SearchDF16Info(string inputDf16Msn)
    {
        var endPoints = _bindingProvider.GetDF16ServiceEndPoints();
        var searchedEndPoints = endPoints
            .Where(x =>
            {
                string? searchedMsn = x.GetMsn()?.ToLower();
                return searchedMsn != null && searchedMsn.Contains(inputDf16Msn.ToLower());
            })
            .ToList();
        // The list is replaced before any network call, so it already holds the endpoints even if
        // the bound-info request fails.
        _viewModel.Df16Infos = new ObservableCollection<DF16Info>(searchedEndPoints.Select(x => new DF16Info(x)));

        var searchedMsnList = searchedEndPoints.Select(x => x.GetMsn()).ToList();
        if (searchedMsnList.Count > 0)
        {
            // 获取云端和本地DF16绑定信息
            _viewModel.IsLoadingVisible = true;
            await Task.Delay(200);
            var response = await _bindingProvider.GetDf16BoundInfosAsync(searchedMsnList);
            _viewModel.IsLoadingVisible = false;

            // On failure the input view stays up and no result view is shown.
            if (!response.Success)
            {
                ShowNetworkExceptionView(response, "获取DF16绑定信息");
                return;
            }

            foreach (DF16Info df16Info in _viewModel.Df16Infos)
            {
                // Matches results by MSN. Entries with no match keep their default bound state.
                var bindingInformation = response.Data?.FirstOrDefault(x => x.DfDeviceMsn == df16Info.Msn);
                if (bindingInformation != null)
                {
                    df16Info.HasBound = bindingInformation.Associated;
                    df16Info.AssociatedDeviceId = bindingInformation.PcDeviceId;
                }
            }

            _viewModel.IsInputBindingViewVisible = false;
            _viewModel.IsSearchResultViewVisible = true;
        }
        else
        {
            _viewModel.IsInputBindingViewVisible = false;
            _viewModel.IsSearchFailedViewVisible = true;
        }
    }

    private async Task BindingDF16()
    {
        // 选中的Item
        var selectedDf16Info = _viewModel.Df16Infos?.FirstOrDefault(x => x.HasSelected);
        if (selectedDf16Info == null)
        {
            await new PromptBox
            {
                Width = 360,
                FontSize = 16,
                TitleFontSize = 18,
                Title = "绑定异常",
                Content = "请选择一个设备",
                PrimaryButtonText = "知道了",
                Layout = PromptBoxLayout.OnlyPrimary
            }.ShowDialog(this);
            return;
        }

        // Kept so UnbindingAndBindingDF16 can act on the same entry after the user answers the
        // hint.
        _viewModel.SelectedDf16Info = selectedDf16Info;
        // 检查需不需要解绑其它场地
        if (selectedDf16Info.HasBound)
        {
            _viewModel.IsNeedUnbindingHintViewVisible = true;
        }
        else
        {
            await BindingDF16ByCloudAsync(selectedDf16Info.Item, _viewModel.DeviceId);
        }
    }

    private async Task BindingDF16ByCloudAsync(ServiceEndPoint df16Item, string? deviceId)
    {
        _viewModel.IsLoadingVisible = true;
        await Task.Delay(200);
        // On success the window does not switch views directly. Initialize re-reads the state,
        // which then shows the bound view.
        var response = await _bindingProvider.BindDF16Async(df16Item, deviceId, false);
        _viewModel.IsLoadingVisible = false;
        if (response.Success)
        {
            await Initialize();
        }
        else // 接口异常
        {
            ShowNetworkExceptionView(response, "绑定DF16");
        }
    }

    private async Task UnbindingAndBindingDF16()
    {
        // Captured before the awaits. The later bind then uses the id that was current when the
        // flow started.
        string? deviceId = _viewModel.DeviceId;
        var selectedDf16Info = _viewModel.SelectedDf16Info;
        if (selectedDf16Info == null || !selectedDf16Info.HasBound)
            return;
        string? df16Msn = selectedDf16Info.Msn;
        if (string.IsNullOrWhiteSpace(df16Msn))
            return;
        _viewModel.IsLoadingVisible = true;
        await Task.Delay(200);
        // Releases the DF16 from the device it is currently associated with, not from this site's
        // DeviceId.
        var response = await _bindingProvider.UnbindDF16Async(df16Msn, selectedDf16Info.AssociatedDeviceId);
        _viewModel.IsLoadingVisible = false;
        if (!response.Success)
        {
            ShowNetworkExceptionView(response, "解绑DF16");
        }
        else
        {
            await BindingDF16ByCloudAsync(selectedDf16Info.Item, deviceId);
        }
    }

    #endregion

    private void ShowNetworkExceptionView(Response response, string interfaceTag)
    {
        _viewModel.IsNetworkExceptionViewVisible = true;
        // Example: tag "绑定DF16", message "timeout" and code 500 produce "[绑定DF16] timeout（500）".
        _viewModel.NetworkExceptionMessage = $"[{interfaceTag}] {response.Message}（{response.ErrorCode}）";
    }

    private void CloudBindingHintControl_OnCloudBindingClick(object? sender, EventArgs e)
    {
        // Hands over to the cloud binding window. It is owned by this window's owner when that
        // owner is a Window, otherwise it is shown as topmost. This window then closes.
        var cloudBindingWindow = new DF16CloudBindingWindow(_bindingProvider);
        if (Owner is Window win)
        {
            cloudBindingWindow.Show(win);
        }
        else
        {
            cloudBindingWindow.Topmost = true;
            cloudBindingWindow.Show();
        }
        Close();
    }
}
