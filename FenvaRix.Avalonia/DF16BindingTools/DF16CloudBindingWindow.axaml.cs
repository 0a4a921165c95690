/*
 * Runs the DF16 cloud binding flow, keeping every visible state in `_viewModel`, which is the
 * window's `DataContext`. On load and on reset, `Initialize` asks the provider whether a DF16 is
 * already bound and shows either the bound or the unbound view. From the unbound card, the device
 * ID is fetched and the MSN input view opens. Binding first checks whether the MSN is associated
 * with other devices and stores them in `_garvifenDf16BoundInfos`, so `BindingDF16` must run
 * before `UnbindingAndBindingDF16` can use that list. Both paths end in `BindingDF16ByCloudAsync`,
 * and every failed response goes to `ShowNetworkExceptionView`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenvaRix.Avalonia.Utils;
using CalleLio.Device;
using CalleLio.HttpService;
using CalleLio.ServiceDiscovery;

namespace FenvaRix.Avalonia.DF16BindingTools;

public partial class DF16CloudBindingWindow : StyledWindow
{
    private readonly DF16BindingProvider _bindingProvider;
    /// <summary>
    /// Holds the view flags plus `DeviceId` and `BoundDF16Msn`, which carry values from one step of
    /// the flow to the next.
    /// </summary>
    private readonly DF16CloudViewModel _viewModel = new();

    /// <summary>
    /// DF16绑定信息。
    /// </summary>
    private List<GarvifenDf16BoundInfo>? _garvifenDf16BoundInfos;

    public DF16CloudBindingWindow(DF16BindingProvider bindingProvider)
    {
        InitializeComponent();

        DataContext = _viewModel;
        _bindingProvider = bindingProvider;

        InputMsnTextBox.SetScreenKeyboardSupport();
    }

    /// <summary>
    /// `async void` is needed because this overrides a void hook, so exceptions from `Initialize`
    /// are not caught here.
    /// </summary>
    protected override async void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        await Initialize();
    }

    #region 事件

    #region 未绑定场地按钮点击事件

    /// <summary>
    /// 检测DF16信息。
    /// </summary>
    private void UnboundCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        // The task is discarded so the click handler returns at once while the device ID lookup
        // runs.
        _ = DetectBindingAvailabilityAsync();
    }

    #endregion

    #region 输入MSN码绑定按钮点击事件

    /// <summary>
    /// 绑定DF16（云绑定）
    /// </summary>
    private void InputBindingCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        _ = BindingDF16();
    }

    #endregion

    #region 解绑弹窗按钮点击事件

    /// <summary>
    /// 解绑原绑定设备后再绑定弹窗点击事件。
    /// </summary>
    private void NeedUnbindingMaskHintCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        _ = UnbindingAndBindingDF16();
    }

    /// <summary>
    /// 解绑当前绑定DF16弹窗。
    /// </summary>
    private void UnbindingConfirmationMaskHintCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        _ = UnbindingCurrentDF16Async();
    }

    #endregion

    #region 点击知道了按钮

    private void VelsatecServiceExceptionMaskHintCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        _viewModel.IsVelsatecServiceExceptionVisible = false;
    }

    private void NetworkExceptionCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        _viewModel.IsNetworkExceptionViewVisible = false;
    }

    #endregion

    #region 绑定成功页面按钮

    /// <summary>
    /// 绑定成功页面进行解绑。
    /// </summary>
    private void BindingSuccessCard_OnSecondaryButtonClick(object? sender, EventArgs e)
    {
        _viewModel.IsUnbindingConfirmationViewVisible = true;
    }

    /// <summary>
    /// 绑定成功页面知道了按钮。
    /// </summary>
    private void BindingSuccessCard_OnPrimaryButtonClick(object? sender, EventArgs e)
    {
        Close();
    }

    #endregion

    #region 重置界面

    private async void OnResetButtonClick(object? sender, EventArgs e)
    {
        await Initialize();
    }

    #endregion

    #endregion

    #region 方法

    /// <summary>
    /// 重置界面以及检查是否已绑定DF16
    /// </summary>
    private async Task Initialize()
    {
        // `Reset` clears flags left by an earlier attempt before the bound check decides which
        // view to show.
        _viewModel.Reset();

        var bound = await _bindingProvider.CheckBoundDf16InfoAsync();
        if (bound.HasDf16Bound)
        {
            _viewModel.BoundDF16Msn = bound.Df16Msn;
            _viewModel.DeviceId = bound.AssociatedIotDeviceId;
            _viewModel.IsUnboundViewVisible = false;
        }
        else
        {
            _viewModel.BoundDF16Msn = null;
            _viewModel.DeviceId = null;
            _viewModel.IsUnboundViewVisible = true;
        }
    }

    /// <summary>
    /// 监测绑定可用性
    /// </summary>
    private async Task DetectBindingAvailabilityAsync()
    {
        // The button text only changes while the device ID request is pending, and it is restored
        // before the result is examined.
        UnboundCard.PrimaryButtonText = "绑定中...";

        _viewModel.DeviceId = await _bindingProvider.GetDeviceIdAsync();

        UnboundCard.PrimaryButtonText = "绑定设备";

        // A null, empty or whitespace ID is treated as a service failure, so the exception hint
        // appears instead of the MSN input view.
        if (string.IsNullOrWhiteSpace(_viewModel.DeviceId))
        {
            _viewModel.IsVelsatecServiceExceptionVisible = true;
        }
        else
        {
            _viewModel.IsInputBindingViewVisible = true;
        }
    }

    /// <summary>
    /// 解绑当前绑定DF16。
    /// </summary>
    private async Task UnbindingCurrentDF16Async()
    {
        // `DeviceId!` expects the ID that `Initialize` loaded from the bound info, since this
        // confirmation is reached from the bound view.
        var response = await _bindingProvider.UnbindDF16Async(_viewModel.BoundDF16Msn,
            _viewModel.DeviceId!);
        // The confirmation is hidden whether the unbind succeeds or fails.
        _viewModel.IsUnbindingConfirmationViewVisible = false;
        if (response.Success)
        {
            _viewModel.BoundDF16Msn = null;
            _viewModel.IsUnbindingSuccessViewVisible = true;
        }
        else
        {
            ShowNetworkExceptionView(response, "解绑DF16");
        }
    }

    /// <summary>
    /// 绑定DF16云绑定页面主按钮。
    /// 绑定前会先检查DF16是否绑定了除当前设备外的其他设备。
    /// </summary>
    private async Task BindingDF16()
    {
        InputBindingCard.PrimaryButtonText = "绑定中...";

        var df16Msn = InputMsnTextBox.Text;
        // `DeviceId` was set by `DetectBindingAvailabilityAsync` before the input view became
        // reachable.
        var deviceId = _viewModel.DeviceId!;

        // 1、检查DF16是否绑定了其他设备
        var df16OtherDeviceAssociationResponse =
            await _bindingProvider.CheckHasDF16BoundOtherDeviceAsync(df16Msn, deviceId);

        InputBindingCard.PrimaryButtonText = "绑定";

        if (df16OtherDeviceAssociationResponse.Success)
        {
            // For example, if the check returns three entries and one has `Associated` true, the
            // list holds one entry, the hint is shown and binding waits for the user to confirm.
            // Null `Data` gives a null list, and binding proceeds.
            _garvifenDf16BoundInfos = df16OtherDeviceAssociationResponse.Data?
                .Where(x => x.Associated).ToList();
            if (_garvifenDf16BoundInfos?.Count > 0)
            {
                // 需要先解绑其他设备
                _viewModel.IsNeedUnbindingHintViewVisible = true;
                return;
            }
        }
        else
        {
            ShowNetworkExceptionView(df16OtherDeviceAssociationResponse, "检测DF16绑定情况");
            return;
        }

        // 2、绑定DF16
        await BindingDF16ByCloudAsync(df16Msn, deviceId);
    }

    /// <summary>
    /// 通过MSN码和设备Id绑定DF16设备。
    /// </summary>
    /// <param name="df16Msn">DF16 MSN码</param>
    /// <param name="deviceId">设备Id</param>
    private async Task BindingDF16ByCloudAsync(string df16Msn, string deviceId)
    {
        // 2、查询DF16服务
        var queryCoreDf16EndPointResponse = await _bindingProvider.GetCloudServiceEndPointListAsync(df16Msn);
        if (queryCoreDf16EndPointResponse.Success)
        {
            var df16EndPoint = queryCoreDf16EndPointResponse.Data;
            // A successful response with no endpoint is shown as an invalid MSN rather than a
            // network error.
            if (df16EndPoint != null)
            {
                // 3、绑定DF16
                var response = await _bindingProvider.BindDF16Async(df16EndPoint, deviceId, true);
                if (response.Success)
                {
                    // Re-running `Initialize` after a successful bind re-queries the bound info,
                    // so the view switches to the bound state with the new MSN.
                    await Initialize();
                }
                else
                {
                    ShowNetworkExceptionView(response, "绑定DF16");
                }
            }
            else
            {
                _viewModel.IsInvalidDf16MsnViewVisible = true;
            }
        }
        else
        {
            ShowNetworkExceptionView(queryCoreDf16EndPointResponse, "通MSN码获取DF16服务");
        }
    }

    /// <summary>
    /// 先把DF16从其他设备解绑，然后再进行绑定当前设备。
    /// </summary>
    private async Task UnbindingAndBindingDF16()
    {
        // The MSN is read from the text box again at click time, so it matches the one that was
        // checked only if the box was not edited in between.
        var df16Msn = InputMsnTextBox.Text;
        var deviceId = _viewModel.DeviceId!;

        // Entries are unbound in list order, and blank device IDs are skipped. The first failure
        // shows the error and returns before binding, leaving any earlier unbinds in place.
        if (_garvifenDf16BoundInfos is not null)
        {
            foreach (var garvifenDf16BoundInfo in _garvifenDf16BoundInfos)
            {
                var boundDeviceId = garvifenDf16BoundInfo.PcDeviceId;
                if (!string.IsNullOrWhiteSpace(boundDeviceId))
                {
                    var unbindResponse = await _bindingProvider.UnbindDF16Async(df16Msn, boundDeviceId);
                    if (!unbindResponse.Success)
                    {
                        ShowNetworkExceptionView(unbindResponse, "解绑DF16");
                        return;
                    }
                }
            }
        }

        // 绑定DF16
        await BindingDF16ByCloudAsync(df16Msn, deviceId);
    }

    /// <summary>
    /// 显示网络异常弹窗。
    /// </summary>
    /// <param name="response">响应</param>
    /// <param name="interfaceTag">接口标识</param>
    private void ShowNetworkExceptionView(Response response, string interfaceTag)
    {
        _viewModel.IsNetworkExceptionViewVisible = true;
        // For example, tag "解绑DF16", message "timeout" and code 500 give "[解绑DF16] timeout（500）".
        _viewModel.NetworkExceptionMessage = $"[{interfaceTag}] {response.Message}（{response.ErrorCode}）";
    }

    #endregion
}
