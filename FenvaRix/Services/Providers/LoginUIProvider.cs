/*
 * Drives the launcher's login screen: QR-code login, single sign-on, password login, account
 * registration or password reset, captcha refresh and logout all pass through this class. Each
 * path validates input, calls the injected account service and writes the result into the
 * launcher's view models, where failures appear as messages and warning flags. Every successful
 * path ends in OnLoginSuccess, which records the account, tags usage reporting with the user id
 * and switches the window to the post-login view. QR-code login is event-driven: LoadQrCodeAsync
 * starts a wait on the service, and the service reports progress back through QrCodeStateChanged.
 * The wait uses a reset event and cancellation source that the class owns, replaces on every load
 * and releases in StopWaitingLogin and Dispose.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Sytazo.Net.WebServices.Account;
using Sytazo.QOS.Live.Interfaces;
using FenvaRix.Account;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.IndependentRunner;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;
using FenvaRix.Friday;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CalleLio;
using HttpService = CalleLio.HttpService;
using CalleLio.Account;
using CalleLio.Logging;
using CalleLio.Platforms;
using CalleLio.Utils;

namespace FenvaRix.Services.Providers;

/// <summary>
/// 登录窗口UI提供器。
/// </summary>
internal class LoginUIProvider : IDisposable
{
  /// <summary>
  /// 二维码加载最小耗时
  /// </summary>
  private const int LoadQrCodeMinimumTimeSpan = 600;

  /// <summary>
  /// Shows and hides the loading overlay and per-mode error banners, and switches to the post-login
  /// view.
  /// </summary>
  private readonly WindowProvider _viewProvider;
  private readonly LauncherViewModel _viewModel;
  /// <summary>
  /// Receives user properties and event ids for usage reporting; SetReportUserInfo writes the user
  /// id here after login and an empty id after logout.
  /// </summary>
  private readonly IEventCollection _eventCollection;
  private readonly IVelsatecAccountService _accountService;
  /// <summary>
  /// Handed to the account service with each QR-code wait. It is created signalled, set and
  /// disposed by StopWaitingLogin, and replaced on every load; null means no wait has been started
  /// or the last one was stopped.
  /// </summary>
  private ManualResetEvent? _manualResetEvent;
  /// <summary>
  /// Cancelled by StopWaitingLogin but disposed only when the next load or Dispose replaces it, so
  /// between those calls it can be a cancelled, undisposed instance.
  /// </summary>
  private CancellationTokenSource? _cancellationTokenSource;

  /// <summary>
  /// 初始化登录UI提供器。
  /// </summary>
  public LoginUIProvider(
      WindowProvider windowProvider,
      LauncherViewModel launcherViewModel,
      IVelsatecAccountService accountService,
      IEventCollection eventCollection)
  {
    // The constructor subscribes to the service's QR-code event, so the handler stays attached to
    // that service until Dispose removes it.
    _viewProvider = windowProvider;
    _viewModel = launcherViewModel;
    _accountService = accountService;
    _eventCollection = eventCollection;
    // 二维码状态变化时回调进行业务操作
    _accountService.QrCodeStateChanged += OnQrCodeStateChanged;
  }

  /// <summary>
  /// 登录窗口的ViewModel
  /// </summary>
  protected LoginViewModel LoginViewModel => _viewModel.LoginViewModel;

  /// <summary>
  /// 当前账户信息
  /// </summary>
  public AccountInfo CurrentAccount
  {
    // Reads and writes straight through to the launcher view model, so the value is shared with
    // anything else bound to it; LogoutCurrentAccount sets it to null to mark the logged-out
    // state.
    get
    {
      return _viewModel.CurrentAccountInfo;
    }
    set
    {
      _viewModel.CurrentAccountInfo = value;
    }
  }

  /// <summary>
  /// 登录成功
  /// </summary>
  private void OnLoginSuccess(AccountInfo accountInfo)
  {
    // 设置应用统计系统配置
    SetReportUserInfo(accountInfo);

    // 记录当前登录账户
    CurrentAccount = accountInfo;

    // 展示正常的、登录后的内容元素
    _viewProvider.InitializeAndShowToBeStartedView();

    // 重置登录视图，因为有背景缓冲
    _viewModel.LoginViewModel.Reset();
  }

  /// <summary>
  /// 设置应用统计系统配置
  /// </summary>
  private void SetReportUserInfo(AccountInfo? accountInfo)
  {
    // 设置线上日志的用户Id
    EsReporter.UpdateUserId(accountInfo?.UserId ?? string.Empty);

    // 设置用户属性Id，方便查询数据
    _eventCollection.SetProperties("$tid", accountInfo?.UserId ?? string.Empty);
    // The same id goes under two property names, and a null account writes empty strings under
    // both, which is how OnLogout clears them.
    _eventCollection.SetProperties("user_id", accountInfo?.UserId ?? string.Empty);
  }

  #region 扫码登录

  /// <summary>
  /// 加载二维码
  /// </summary>
  public async Task LoadQrCodeAsync()
  {
    // 停止判断的回调（如果有尚在等待的）
    StopWaitingLogin();

    // The view model is captured once; the finally block below resets loading on this same
    // instance even if the login view's child changes while the await is pending.
    QrCodeLoginViewModel qrCodeLoginViewModel = LoginViewModel.QrCodeLogin;

    // 重置视图状态
    qrCodeLoginViewModel.IsScanned = false;
    // Loading is shown before the request, and the finally block hides it again whether the load
    // succeeds, fails or throws.
    qrCodeLoginViewModel.IsLoadingVisible = true;
    qrCodeLoginViewModel.IsExceptionVisible = false;

    // 计时开始
    Stopwatch sw = Stopwatch.StartNew();

    try
    {
      // StopWaitingLogin has already signalled the old event and cancelled the old source, so
      // disposing them here is the final step before a fresh pair is made for the new wait.
      _manualResetEvent?.Dispose();
      _cancellationTokenSource?.Dispose();
      _manualResetEvent = new ManualResetEvent(true);
      _cancellationTokenSource = new CancellationTokenSource();

      // If the service returns null or a path that does not exist, control reaches the else branch
      // below rather than the catch block.
      QrCodeImageInfo? imageInfo = await _accountService.GetQrCodeImageInfoAsync();

      // 保证最小耗时
      if (sw.ElapsedMilliseconds < LoadQrCodeMinimumTimeSpan)
      {
        // Pads the load to at least 600 ms. For example, a 250 ms response waits a further 350 ms,
        // while a 700 ms response skips the delay.
        await Task.Delay(TimeSpan.FromMilliseconds(LoadQrCodeMinimumTimeSpan - sw.ElapsedMilliseconds));
      }

      // The image is read from disk, so the check covers both an empty path and a file that is
      // already gone.
      if (!string.IsNullOrWhiteSpace(imageInfo?.FilePath) && File.Exists(imageInfo.FilePath))
      {
        // 加载二维码图片，释放上一张
        IImage? previousImage = qrCodeLoginViewModel.QrCodeImage;
        // The new bitmap is assigned before the old one is disposed, so the bound image never
        // points at a disposed bitmap; a previous image that is not IDisposable is simply dropped.
        qrCodeLoginViewModel.QrCodeImage = new Bitmap(imageInfo.FilePath);
        (previousImage as IDisposable)?.Dispose();

        Log.Message($"[Account] [Login] [QrCode] 开启二维码状态回调监听");
        // Listening starts only after the image is on screen. From here, state changes arrive
        // through OnQrCodeStateChanged with the token and event created above.
        _accountService.WaitingLogin(imageInfo.BarCode, _cancellationTokenSource, _manualResetEvent);
      }
      else
      {
        // Loading is not cleared here because the finally block does it.
        qrCodeLoginViewModel.IsExceptionVisible = true;
        qrCodeLoginViewModel.ExceptionMessage = "二维码加载失败";
      }
    }
    catch (Exception ex)
    {
      // Exceptions are reported without awaiting and show the load-failure message; the finally
      // block still clears the loading indicator.
      _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "QrCode" }, $"加载登录二维码出现异常. {ex}");
      // The call sets IsLoadingVisible false, which the finally block repeats.
      ShowQrCodeErrorMessage("二维码加载失败");
    }
    finally
    {
      // 停止计时
      sw.Stop();

      // 重置显示状态，无论成功与否都结束加载状态
      qrCodeLoginViewModel.IsLoadingVisible = false;
    }
  }

  /// <summary>
  /// 停止二维码状态回调监听
  /// </summary>
  public void StopWaitingLogin()
  {
    // The null check makes repeated calls cheap: the log, set and dispose happen once per wait.
    // The cancel below still runs every time, on a source that may already be cancelled.
    if (_manualResetEvent != null)
    {
      Log.Message($"[Account] [Login] [QrCode] 停止二维码状态回调监听");

      // Setting the event before disposing it wakes any wait blocked on it. The field is then
      // nulled so that a later Dispose or load does not touch the disposed instance.
      _manualResetEvent?.Set();
      _manualResetEvent?.Dispose();
      _manualResetEvent = null;
    }

    _cancellationTokenSource?.Cancel();
  }

  /// <summary>
  /// 二维码状态变化回调处理
  /// </summary>
  private void OnQrCodeStateChanged(object? sender, QrCodeStateChangedEventArgs e)
  {
    // The current QR-code view model is read on each event rather than cached, so events always
    // update whatever the login view holds at that moment.
    QrCodeLoginViewModel qrCodeLoginViewModel = LoginViewModel.QrCodeLogin;

    switch (e.State)
    {
      // Three different failure states share one network-error message and reset the scanned flag
      // through ShowQrCodeErrorMessage. States not listed in this switch leave the view unchanged.
      case QrCodeState.NetworkError:
      case QrCodeState.AccountCancel:
      case QrCodeState.ServiceError:
        ShowQrCodeErrorMessage("网络异常");
        break;
      case QrCodeState.Scanned:
        qrCodeLoginViewModel.IsScanned = true;
        qrCodeLoginViewModel.IsExceptionVisible = false;
        break;
      // The view is marked scanned before the account lookup starts. A null token becomes an empty
      // string, which the service call then rejects or fails on, leading to the login-failed
      // message.
      case QrCodeState.Logined:
        qrCodeLoginViewModel.IsScanned = true;
        qrCodeLoginViewModel.IsExceptionVisible = false;
        // OnQrCodeLogined is async void, so this handler returns before the account lookup
        // finishes and exceptions stay inside that method's try block.
        OnQrCodeLogined(_accountService.QrCodeLoginToken ?? string.Empty);
        break;
      case QrCodeState.Disabled:
        ShowQrCodeErrorMessage("二维码已过期");
        break;
    }
  }

  /// <summary>
  /// 通过二维码登录成功
  /// </summary>
  private async void OnQrCodeLogined(string qrCodeLoginToken)
  {
    // Because the method is async void, this try block is the only place its exceptions are
    // caught; anything thrown outside it would not return to the event handler.
    try
    {
      HttpService.Response<AccountInfo>? accountInfoResponse = await _accountService.GetAccountInfoByTokenAsync(qrCodeLoginToken);
      if (accountInfoResponse is not null && accountInfoResponse.Success && accountInfoResponse.Data != null)
      {
        AccountInfo accountInfo = accountInfoResponse.Data;
        // Success work is queued to the UI thread, while the failure branches below update the
        // view model directly on whichever thread resumes the await.
        App.UIThreadInvokeAsync(() =>
        {
          OnLoginSuccess(accountInfo);
          _eventCollection.ReportEvent(FridayEventIds.QrcodeLog);

          _ = EsReporter.ReportFlowInfoAsync("Login", "二维码登录成功，执行录制流程");

          // QR-code login also starts class recording, marked with the QR-code source; password
          // and SSO login only report their event.
          UICommands.StartClassRecord?.Execute(new StartClassRecordCommandArgs
          {
            AccountInfo = accountInfo,
            Source = UICommandsSource.StartFromQrCode
          });
        });
      }
      else
      {
        // Failure is reported without awaiting, and the user sees a generic message instead of the
        // server's text.
        _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "QrCode" }, $"通过二维码响应中的Token获取用户信息失败.{accountInfoResponse.Message}");

        ShowQrCodeErrorMessage("登录失败");
      }
    }
    catch (Exception ex)
    {
      _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "QrCode" }, $"通过二维码登录失败. {ex}");

      ShowQrCodeErrorMessage("登录失败");
    }
  }

  /// <summary>
  /// 显示二维码异常界面
  /// </summary>
  private void ShowQrCodeErrorMessage(string message)
  {
    QrCodeLoginViewModel qrCodeLoginViewModel = LoginViewModel.QrCodeLogin;
    qrCodeLoginViewModel.IsScanned = false;
    qrCodeLoginViewModel.IsExceptionVisible = true;
    qrCodeLoginViewModel.IsLoadingVisible = false;
    qrCodeLoginViewModel.ExceptionMessage = message;
  }

  #endregion

  #region SSO登录

  /// <summary>
  /// 联合登录的账号是否可用
  /// </summary>
  public bool IsJointLoginAvailable()
  {
    // Returns true only for a non-null, non-empty list, the same list that
    // CheckingJointLoginInfoAsync stores.
    IList<VelsatecUserInfo>? userInfos = LoginViewModel.JointLogin.UserInfos;
    return userInfos is not null && userInfos.Count > 0;
  }

  /// <summary>
  /// 正在检查联合登录信息（例如登录时的种子信息）并展示到APP登录界面
  /// </summary>
  public async Task CheckingJointLoginInfoAsync()
  {
    // 获取登录SSO种子信息
    IList<VelsatecUserInfo> userInfos = await _accountService.GetSsoInfosAsync();

    // 绑定到登录界面
    LoginViewModel.JointLogin.UserInfos = userInfos;
  }

  /// <summary>
  /// 通过SSO登录
  /// </summary>
  public async Task OnLoginBySsoInfo(VelsatecUserInfo velsatecUserInfo)
  {
    // 如果没有同意条款
    if (!IsAgreement())
    {
      // The agreement check runs before any UI change or network call, so a rejected attempt
      // leaves the loading view hidden.
      _viewProvider.ShowLoginModeViewException(
          LoginMode.SSO,
          "请同意下方协议");
      return;
    }

    // Clears any banner left from an earlier attempt before the loading view is shown.
    _viewProvider.HideLoginModeViewException();

    // 展示加载动画
    _viewProvider.ShowLoadingView("账号正在登录中，请稍候...");

    // SSO is two requests: exchange the selected user info for a token, then load the account with
    // that token. The loading view is hidden on every branch once the requests finish.
    FlowExecutionResult<string> result = await _accountService.GetTokenBySsoInfo(velsatecUserInfo);
    if (result.Success)
    {
      // No try block surrounds these awaits, so an exception from either service call leaves the
      // loading view on screen and passes to the caller.
      HttpService.Response<AccountInfo>? accountInfoResponse = await _accountService.GetAccountInfoByTokenAsync(result.Content);
      _viewProvider.HideLoadingView();
      if (accountInfoResponse.Success)
      {
        if (accountInfoResponse.Data != null)
        {
          OnLoginSuccess(accountInfoResponse.Data);
          _eventCollection.ReportEvent(FridayEventIds.AccountLog);
        }
        else
        {
          _viewProvider.ShowLoginModeViewException(
              LoginMode.SSO,
              "获取用户信息失败，用户信息为空");
        }
      }
      else
      {
        // ErrorCode is formatted as hexadecimal here, while the password failure report formats it
        // in decimal.
        _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "SSO" }, $"通过SSO登录失败，无法更新Token.{accountInfoResponse.Message}（{accountInfoResponse.ErrorCode:X}）");

        _viewProvider.ShowLoginModeViewException(
            LoginMode.SSO,
            accountInfoResponse.Message);
      }
    }
    else
    {
      // A missing message falls back to a default text, and the error code is appended in
      // hexadecimal.
      _viewProvider.ShowLoginModeViewException(
          LoginMode.SSO,
          $"{result.Message ?? "获取Token失败"} ({result.ErrorCode:X})");
      _viewProvider.HideLoadingView();
    }
  }

  #endregion

  #region 密码登录

  /// <summary>
  /// 密码登录ViewModel
  /// </summary>
  protected PasswordLoginViewModel PasswordLogin => LoginViewModel.PasswordLogin;

  /// <summary>
  /// 是否已经勾选服务协议
  /// </summary>
  public bool IsAgreement() => _viewModel.LoginViewModel.IsAgreement;

  /// <summary>
  /// 通过密码登录
  /// </summary>
  /// <param name="loginInfo">登录信息</param>
  public async Task OnLoginByPassword(PasswordLoginInfo loginInfo)
  {
    // 如果没有同意条款
    if (!IsAgreement())
    {
      // Validation order matters: agreement, then username presence, username format, password
      // rules and captcha. Each step stops at the first failure and marks only the field that
      // failed.
      _viewProvider.ShowLoginModeViewException(
          LoginMode.Password,
          "请同意下方协议");
      return;
    }

    // Warnings from a previous attempt are cleared only once the agreement check has passed, so a
    // missing agreement leaves old field highlights in place.
    PasswordLogin.ClearPasswordLoginInputWarningState();

    // 检查是否输入账号
    if (string.IsNullOrWhiteSpace(loginInfo?.UserName))
    {
      // loginInfo itself may be null; the null-conditional check sends that case here, which is
      // why later lines can dereference it.
      _viewProvider.ShowLoginModeViewException(
          LoginMode.Password,
          "请输入账号");
      PasswordLogin.IsUsernameInputBoxWarningVisible = true;
      return;
    }

    // 检查输入格式是否正确（邮箱或手机号）
    if (!RegexHelper.IsValidPhoneNumber(loginInfo.UserName) && !RegexHelper.IsValidMail(loginInfo.UserName))
    {
      // An email address also passes this check, though the message asks only for a phone number.
      _viewProvider.ShowLoginModeViewException(
          LoginMode.Password,
          "请输入有效的手机号");
      PasswordLogin.IsUsernameInputBoxWarningVisible = true;
      return;
    }

    // 检查是否输入密码
    if (!PasswordRoleVerify.LoginVerify(loginInfo.Password, out string causes))
    {
      // The password rule check returns its own reason text, which is shown unchanged.
      _viewProvider.ShowLoginModeViewException(
          LoginMode.Password,
          causes);
      PasswordLogin.IsPasswordInputBoxWarningVisible = true;
      return;
    }

    // 检查验证码
    if (PasswordLogin.IsNeedPasswordLoginCapture && string.IsNullOrWhiteSpace(loginInfo.Capture))
    {
      // A captcha is required only after an earlier failure turned IsNeedPasswordLoginCapture on.
      _viewProvider.ShowLoginModeViewException(
          LoginMode.Password,
          "请输入验证码");
      PasswordLogin.IsCaptureInputBoxWarningVisible = true;
      return;
    }

    _viewProvider.HideLoginModeViewException();

    // 展示加载动画
    _viewProvider.ShowLoadingView("账号正在登录中，请稍候...");

    // Yields null unless both a captcha token and typed content exist, so the first attempt
    // normally sends no captcha.
    Captcha? captchaInfo = CreateCaptchaInfo(loginInfo.Capture);
    //调用SDK登录
    HttpService.Response<AccountInfo>? result = await _accountService.LoginAsync(
        loginInfo.UserName,
        loginInfo.Password,
        phoneCountryCode: null,
        captchaInfo);

    _viewProvider.HideLoadingView();
    // No try block surrounds the login call, so an exception from it leaves the loading view on
    // screen and passes to the caller.
    if (result.Success)
    {
      // 判断账号数据是否有效
      if (result.Data != null)
      {
        // Warnings are cleared again on success because OnLoginSuccess resets the login view, and
        // field highlights should not carry over to the next logout.
        PasswordLogin.ClearPasswordLoginInputWarningState();
        OnLoginSuccess(result.Data);
        _eventCollection.ReportEvent(FridayEventIds.AccountLog);
      }
      else
      {
        _viewProvider.ShowLoginModeViewException(
            LoginMode.Password,
            "获取用户信息失败，用户信息为空");
      }
    }
    else
    {
      _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "Password" }, $"通过密码登录失败.{result.Message}（{result.ErrorCode}）");

      // The switch picks which fields to highlight. The default branch also turns on the captcha
      // requirement, so after any unlisted error every later attempt must include a captcha.
      switch (result.ErrorCode)
      {
        // 验证码错误、验证码无效
        case 4906:
        // These two codes make the captcha required and highlight its box, showing the server's
        // message.
        case 4907:
          // 显示验证码输入框
          PasswordLogin.IsNeedPasswordLoginCapture = true;
          PasswordLogin.IsCaptureInputBoxWarningVisible = true;
          _viewProvider.ShowLoginModeViewException(LoginMode.Password, result.Message);
          break;
        // 账号不存在、账号密码错误
        case 4908:
        // These two codes are shown with one shared message so that the screen does not reveal
        // which of the two cases happened.
        case 4909:
          PasswordLogin.IsPasswordInputBoxWarningVisible = true;
          PasswordLogin.IsUsernameInputBoxWarningVisible = true;
          _viewProvider.ShowLoginModeViewException(LoginMode.Password, "账号不存在或密码错误");
          break;
        default:
          // 显示验证码输入框
          PasswordLogin.IsNeedPasswordLoginCapture = true;
          _viewProvider.ShowLoginModeViewException(LoginMode.Password, result.Message);
          break;
      }

      // The captcha refreshes after any failure while the captcha requirement is on, including
      // when it was already on before this attempt, so a used captcha is never shown again.
      if (PasswordLogin.IsNeedPasswordLoginCapture)
      {
        // 刷新验证码
        UICommands.RefreshCapture?.Execute(null);
      }
    }
  }

  /// <summary>
  /// 注册账户
  /// </summary>
  /// <param name="registerInfo">注册信息</param>
  public async Task RegisterAsync(RegisterInfo registerInfo)
  {
    // This is the only method here that throws on null input; the others turn bad input into
    // on-screen messages.
    if (registerInfo == null)
    {
      throw new ArgumentNullException(nameof(registerInfo));
    }

    RegisterViewModel registerViewModel = _viewModel.LoginViewModel.Register;
    // One form serves two flows: a new registration when the flag is set, otherwise a password
    // reset followed by an automatic login.
    if (registerViewModel.IsRegisterNewAccount)
    {
      HttpService.Response<RegisterAccountData>? response = await _accountService.RegisterAsync(registerInfo);

      if (response.Success)
      {
        if (response.Data != null)
        {
          RegisterAccountData registerData = response.Data;
          // A registration response has no AccountInfo, so one is built from the returned user
          // record and marked as new. A null User inside the data would throw here, outside any
          // try block.
          OnLoginSuccess(new AccountInfo
          {
            IsNewUser = true,
            Token = registerData.TokenId,
            UserId = registerData.User.UserId,
            Phone = registerData.User.Phone,
            PhotoUrl = registerData.User.UserPhoto,
            Nickname = registerData.User.Nickname,
            RealName = registerData.User.RealName,
            UnitId = registerData.User.UnitId,
            UnitName = registerData.User.UnitName,
            StageId = registerData.User.StageId,
            SubjectId = registerData.User.SubjectId,
            StageName = registerData.User.StageName,
            SubjectName = registerData.User.SubjectName
          });
        }
        else
        {
          // 展示注册界面的异常提示
          ShowFirstStepExceptionView("注册用户信息失败，服务器返回空数据");
        }
      }
      else
      {
        _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "Register" }, $"注册用户信息失败.{response.Message}（{response.ErrorCode:X}）");

        // 展示注册界面的异常提示
        ShowFirstStepExceptionView(response.Message);
      }
    }
    else
    {
      // The reset uses the phone number as the username and then logs in with the same new
      // password, so one submit both resets the password and signs in.
      HttpService.Response response = await _accountService.ResetPasswordAsync(registerInfo.Phone, registerInfo.ValidateCode, registerInfo.Password, null);

      if (response.Success)
      {
        // 重置密码成功后使用该账号登录
        HttpService.Response<AccountInfo> loginResponse = await _accountService.LoginAsync(registerInfo.Phone, registerInfo.Password, null, null);
        if (loginResponse.Success)
        {
          if (loginResponse.Data != null)
          {
            OnLoginSuccess(loginResponse.Data);
          }
          else
          {
            // 展示注册界面的异常提示
            ShowFirstStepExceptionView("重置密码后登录失败，服务器返回空数据");
          }
        }
        else
        {
          _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "Password" }, $"通过密码登录失败.{loginResponse.Message}（{loginResponse.ErrorCode:X}）");

          // 展示注册界面的异常提示
          ShowFirstStepExceptionView(loginResponse.Message);
        }
      }
      else
      {
        _ = EsReporter.ReportExceptionAsync(new[] { "Account", "Login", "Register" }, $"找回密码失败.{response.Message}（{response.ErrorCode:X}）");

        // 展示注册界面的异常提示
        ShowFirstStepExceptionView(response.Message);
      }
    }
  }

  /// <summary>
  /// 展示注册界面的第一步的异常提示
  /// </summary>
  private void ShowFirstStepExceptionView(string message)
  {
    // Every register-flow error goes back to the first step, so an error found on a later step is
    // shown where the user can edit the inputs.
    LoginViewModel.Register.IsFirstStepView = true;
    LoginViewModel.Register.IsExceptionVisible = true;
    LoginViewModel.Register.ExceptionMessage = message;
  }

  /// <summary>
  /// 刷新图片验证码
  /// </summary>
  public async Task RefreshCaptureAsync()
  {
    // The spinner is cleared right after the await, but an exception from the service call or from
    // Base64 decoding leaves it on and reaches the caller.
    LoginViewModel.IsCaptureLoadingVisible = true;

    HttpService.Response<Captcha>? response = await _accountService.RefreshCaptureAsync();
    LoginViewModel.IsCaptureLoadingVisible = false;

    // On failure the old image is removed and a retry button shown, but the old CaptureToken is
    // kept, so CreateCaptchaInfo can still pair it with new input.
    if (response?.Success is true && response.Data != null)
    {
      LoginViewModel.IsCaptureRetryButtonVisible = false;
      LoginViewModel.CaptureToken = response.Data.Key;
      LoginViewModel.CaptureImage = ConvertBase64ToImage(response.Data.Content);
    }
    else
    {
      // Clearing the image keeps a captcha that belongs to an old token from being displayed.
      LoginViewModel.CaptureImage = null;
      LoginViewModel.IsCaptureRetryButtonVisible = true;
    }
  }

  /// <summary>
  /// 刷新验证码
  /// </summary>
  public async Task RefreshValidateCodeAsync(RefreshValidateCodeInfo captureInfo)
  {
    RegisterViewModel registerViewModel = LoginViewModel.Register;
    // A null captureInfo gives a null phone number, which the first check below rejects, so later
    // accesses to captureInfo are safe.
    string? phoneNumber = captureInfo?.UserName;

    // 操作是注册新账户还是找回密码
    bool isRegisterNewAccount = registerViewModel.IsRegisterNewAccount;

    // 清除显示状态
    registerViewModel.ClearInputWarningState();

    // 检查手机号是否合法
    if (phoneNumber is null || !RegexHelper.IsValidPhoneNumber(phoneNumber))
    {
      // Inside this method the name refers to the local function at the end, which also hides the
      // send-code spinner.
      ShowFirstStepExceptionView("请输入有效的手机号");
      registerViewModel.IsUsernameInputBoxWarningVisible = true;
      return;
    }

    // 判断验证码参数是否为空
    if (string.IsNullOrWhiteSpace(captureInfo?.Capture))
    {
      ShowFirstStepExceptionView("请输入验证码");
      registerViewModel.IsCaptureInputBoxWarningVisible = true;
      return;
    }

    // 展示加载状态
    registerViewModel.IsRefreshValidateCodeLoadingVisible = true;

    // 请求账户是否存在
    HttpService.Response<bool> userExistenceResponse = await _accountService.CheckUserExistenceAsync(phoneNumber, null);
    // A failed lookup returns before the spinner is hidden in the main flow; the local function
    // hides it.
    if (!userExistenceResponse.Success)
    {
      ShowFirstStepExceptionView(userExistenceResponse.Message);
      return;
    }

    // 请求结果
    bool result = userExistenceResponse.Data;
    // Existence must match the flow: registering needs a number that is not yet registered, and
    // resetting needs one that is. Either mismatch stops here.
    if (result && isRegisterNewAccount)
    {
      ShowFirstStepExceptionView("账号已存在");
      registerViewModel.IsUsernameInputBoxWarningVisible = true;
      return;
    }

    if (!result && !isRegisterNewAccount)
    {
      ShowFirstStepExceptionView("账号不存在");
      registerViewModel.IsUsernameInputBoxWarningVisible = true;
      return;
    }

    // 请求验证码
    Captcha? captcha = CreateCaptchaInfo(captureInfo.Capture);

    // 发送验证码
    registerViewModel.StartRefreshValidateCodeTimer();

    HttpService.Response response = await _accountService.SendValidateCodeAsync(
        phoneNumber,
        null,
        // 注册用户或找回密码
        isRegisterNewAccount ? 1 : 2,
        captcha);

    // On success the spinner is hidden directly, since the local error helper is not called on
    // this path.
    if (response.Success)
    {
      registerViewModel.IsRefreshValidateCodeLoadingVisible = false;
      registerViewModel.ClearInputWarningState();
    }
    else
    {
      switch (response.ErrorCode)
      {
        // 验证码错误、验证码无效
        case 4906:
        // A bad captcha also triggers a captcha refresh, so the next attempt uses a fresh image
        // and token.
        case 4907:
          registerViewModel.IsCaptureInputBoxWarningVisible = true;
          // 刷新验证码
          UICommands.RefreshCapture?.Execute(null);
          ShowFirstStepExceptionView("验证码错误");
          break;
        default:
          ShowFirstStepExceptionView(response.Message);
          break;
      }

      registerViewModel.IsRefreshValidateCodeButtonVisible = true;
      registerViewModel.RefreshValidateCodeRemainingTime = 0;
    }

    // Shadows the class's method of the same name and additionally clears
    // IsRefreshValidateCodeLoadingVisible, so every early return above also hides the spinner.
    void ShowFirstStepExceptionView(string message)
    {
      registerViewModel.IsFirstStepView = true;
      registerViewModel.IsExceptionVisible = true;
      registerViewModel.ExceptionMessage = message;
      registerViewModel.IsRefreshValidateCodeLoadingVisible = false;
    }
  }

  /// <summary>
  /// 创建验证码服务请求的关键参数，在图片验证码不为空时才可正常创建。
  /// </summary>
  /// <param name="captureContent">验证码内容，来自前端参数。</param>
  private Captcha? CreateCaptchaInfo(string captureContent)
  {
    Captcha? captchaInfo = null;
    // Only nulls are rejected here; an empty or whitespace string for either value still produces
    // a Captcha.
    if (LoginViewModel.CaptureToken != null && captureContent != null)
    {
      captchaInfo = new Captcha
      {
        Content = captureContent,
        Key = LoginViewModel.CaptureToken
      };
    }

    return captchaInfo;
  }

  /// <summary>
  /// 校验手机验证码
  /// </summary>
  public async Task CheckVerificationCode(CheckVerificationCodeInfo info)
  {
    // The agreement flag is read here from the login view model, not through IsAgreement, which
    // reads the same property.
    if (!LoginViewModel.IsAgreement)
    {
      ShowFirstStepExceptionView("请同意下方协议");
      return;
    }

    // Both values are trimmed before sending; a null info sends nulls to the service, which then
    // decides the outcome.
    string? userName = info?.UserName?.Trim();
    string? validateCode = info?.ValidateCode?.Trim();
    HttpService.Response responseValidateCode = await _accountService.CheckValidateCodeAsync(userName, validateCode, null);
    if (!responseValidateCode.Success)
    {
      ShowFirstStepExceptionView(responseValidateCode.Message);
      return;
    }

    // Success moves the register view off its first step; all failures leave it on that step with
    // a message.
    LoginViewModel.Register.IsFirstStepView = false;
  }

  /// <summary>
  /// 将Base64字符串加载为图像
  /// </summary>
  private static IImage ConvertBase64ToImage(string base64String)
  {
    // Convert.FromBase64String throws FormatException on malformed input, and nothing here catches
    // it.
    byte[] imageBytes = Convert.FromBase64String(base64String);

    using (var memoryStream = new MemoryStream(imageBytes))
    {
      return new Bitmap(memoryStream);
    }
  }
  #endregion

  /// <summary>
  /// 退出登录，展示登录界面
  /// </summary>
  public void OnLogout()
  {
    // 退出登录
    LogoutCurrentAccount();

    // 清除业务埋点平台的账户信息
    SetReportUserInfo(null);

    // Local account state and reporting ids are cleared before the login view is requested, so the
    // login view appears with no account set.
    UICommands.ShowLoginView?.Execute(null);
  }

  /// <summary>
  /// 退出当前账户
  /// </summary>
  private void LogoutCurrentAccount()
  {
    // 发送退出登录操作
    string? token = CurrentAccount?.Token;
    // With no account or no token, no logout request is sent, but the local account is still
    // cleared below.
    if (token is not null)
    {
      // The returned task is not awaited, so the local logout finishes without waiting for the
      // server.
      _accountService.LogoutAsync(token);
    }

    // 退出后更新当前账户信息为空，便于正确区分未登录状态
    CurrentAccount = null;
  }

  /// <summary>
  /// 出于兜底目的反注册所有二维码状态码事件监听
  /// </summary>
  public void Dispose()
  {
    // Disposes the reset event and cancellation source without setting or cancelling them first;
    // call StopWaitingLogin beforehand to end a running wait.
    _manualResetEvent?.Dispose();
    _cancellationTokenSource?.Dispose();

    // After this line, QR-code events from the service no longer reach the handler, so late events
    // cannot touch the login view.
    _accountService.QrCodeStateChanged -= OnQrCodeStateChanged;
  }
}
