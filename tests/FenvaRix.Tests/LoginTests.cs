/*
 * Drives the login provider through its QR-code, password, registration and password-reset flows
 * against a real account service, then checks the view-model state the provider writes back. Each
 * test gets its own temp folder, services, MainViewModel and provider from the constructor, and
 * Dispose releases the provider and deletes the folder. Tests that depend on queued UI jobs poll
 * with UntilAsync, which stops silently after about 10 s, so the assertion after it is what
 * reports a timeout. Some tests replace static UICommands delegates to capture what the provider
 * starts or refreshes.
 */
using Avalonia.Headless.XUnit;
using CalleLio;
using CommunityToolkit.Mvvm.Input;
using FenvaRix.Account;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.IndependentRunner;
using FenvaRix.Avalonia.IndependentRunner.ViewModel;
using FenvaRix.Services.Providers;
using Microsoft.Extensions.DependencyInjection;
using Sytazo.Net.WebServices.Account;
using Sytazo.QOS.Live;

namespace FenvaRix.Tests;

/// <summary>
/// Login (issue 10) through the program's <see cref="LoginUIProvider"/> with the real <see cref="VelsatecAccountService"/>
/// over the in-process sign-in stand-in, on the headless Avalonia platform (the UI jobs the provider queues run while a
/// test awaits).
/// </summary>
[Collection(nameof(UICommands))]
public sealed class LoginTests : IDisposable
{
    /// <summary>
    /// Holds the settings file, the log and the temp path that CreateContext points at; the QR
    /// failure test blocks the image path inside it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("login").FullName;
    private readonly MainViewModel _viewModel = new();
    private readonly LoginUIProvider _provider;

    public LoginTests()
    {
        // The service provider is used only to build the account configuration on this test's own
        // settings folder.
        var services = new ServiceCollection().AddCalleLio(TestSupport.CreateContext(_root)).BuildServiceProvider();
        var accountService = new VelsatecAccountService(ActivatorUtilities.CreateInstance<VelsatecAccountConfiguration>(services));
        // Reset runs before the provider is built, so the provider is given the LauncherViewModel
        // as it stands after the reset.
        _viewModel.Reset();
        // The provider and the Login property share one LauncherViewModel, so the assertions see
        // every state the provider sets.
        _provider = new LoginUIProvider(new WindowProvider(_viewModel, null!), _viewModel.LauncherViewModel, accountService, new EventCollection("test"));
        // Every test starts with the agreement already accepted.
        Login.IsAgreement = true;
    }

    private LoginViewModel Login => _viewModel.LauncherViewModel.LoginViewModel;

    /// <summary>
    /// Next(100000000) yields at most 8 digits and D8 zero-pads them, so 4217 becomes
    /// "13800004217", always 11 characters; random numbers keep registrations from meeting phones
    /// that earlier tests made known.
    /// </summary>
    private static string NewPhone() => $"138{Random.Shared.Next(100000000):D8}";

    /// <summary>
    /// Awaits (the UI thread runs meanwhile) until <paramref name="condition"/> holds, at most 10 s.
    /// </summary>
    private static async Task UntilAsync(Func<bool> condition)
    {
        // 200 polls of 50 ms cap the wait at 10 s; the loop returns without failing when the
        // condition never holds.
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
    }

    [AvaloniaFact]
    public async Task QrCode_ScannedAndConfirmed_LogsInAndStartsTheClass()
    {
        StartClassRecordCommandArgs? started = null;
        // Captures the start arguments instead of running a real class start.
        UICommands.StartClassRecord = new RelayCommand<StartClassRecordCommandArgs>(args => started = args);

        // After loading, scanning and confirming happen without further calls, so the test only
        // waits for the captured start.
        await _provider.LoadQrCodeAsync();
        Assert.NotNull(Login.QrCodeLogin.QrCodeImage);
        await UntilAsync(() => started is not null);

        Assert.Equal("StartFromQrCode", started?.Source);
        // Same checks reference identity: the start carries the provider's current account object
        // itself.
        Assert.Same(_provider.CurrentAccount, started?.AccountInfo);
        Assert.True(_viewModel.LauncherViewModel.ToBeStartedViewModel.IsToBeStartedViewVisible);
    }

    [AvaloniaFact]
    public async Task QrCode_StoppedWaiting_IsNotFollowedFurther()
    {
        await _provider.LoadQrCodeAsync();
        // Stopping right after the load should end the polling before any scan is reported.
        _provider.StopWaitingLogin();
        // One second beyond QrScanDelay is enough for a scan to show up if the provider were still
        // following the code.
        await Task.Delay(AccountWebService.QrScanDelay + TimeSpan.FromSeconds(1));

        Assert.False(Login.QrCodeLogin.IsScanned);
    }

    [AvaloniaFact]
    public async Task QrCode_ImageCannotBeStored_ShowsTheLoadFailure()
    {
        // A directory named like the QR image file occupies its path in the temp folder, so
        // storing the image there fails.
        Directory.CreateDirectory(Path.Combine(_root, "LoginQrCode.png"));

        await _provider.LoadQrCodeAsync();

        Assert.True(Login.QrCodeLogin.IsExceptionVisible);
        Assert.Equal("二维码加载失败", Login.QrCodeLogin.ExceptionMessage);
    }

    [AvaloniaFact]
    public async Task Password_Valid_LogsIn()
    {
        var phone = NewPhone();
        // No captcha on a first attempt; a password login with a fresh phone is also what makes
        // the phone a known account in the registration and reset tests below.
        await _provider.OnLoginByPassword(new PasswordLoginInfo { UserName = phone, Password = "secret1", Capture = null });
        await UntilAsync(() => _viewModel.LauncherViewModel.ToBeStartedViewModel.IsToBeStartedViewVisible);

        Assert.Equal(phone, _provider.CurrentAccount?.Phone);
    }

    [AvaloniaFact]
    public async Task Password_Empty_IsRejected()
    {
        // An empty password must be refused locally, leaving CurrentAccount null.
        await _provider.OnLoginByPassword(new PasswordLoginInfo { UserName = NewPhone(), Password = "", Capture = null });
        await UntilAsync(() => Login.PasswordLogin.IsExceptionVisible);

        Assert.Equal("请输入密码", Login.PasswordLogin.ExceptionMessage);
        Assert.True(Login.PasswordLogin.IsPasswordInputBoxWarningVisible);
        Assert.Null(_provider.CurrentAccount);
    }

    [AvaloniaFact]
    public async Task Password_StaleCaptcha_AsksForTheCaptchaAgain()
    {
        // A stale captcha token makes the captcha check fail, which should switch on the captcha
        // field and fire RefreshCapture.
        Login.CaptureToken = "stale";
        var refreshed = false;
        UICommands.RefreshCapture = new RelayCommand(() => refreshed = true);

        await _provider.OnLoginByPassword(new PasswordLoginInfo { UserName = NewPhone(), Password = "secret1", Capture = "abcd" });
        await UntilAsync(() => Login.PasswordLogin.IsExceptionVisible);

        Assert.True(Login.PasswordLogin.IsNeedPasswordLoginCapture);
        Assert.True(Login.PasswordLogin.IsCaptureInputBoxWarningVisible);
        Assert.True(refreshed);
        Assert.Null(_provider.CurrentAccount);
    }

    [AvaloniaFact]
    public async Task Register_NewPhone_ChecksTheSmsCodeAndSignsIn()
    {
        var phone = NewPhone();
        // True selects registration; the reset test sets it false to take the reset path through
        // the same calls.
        Login.Register.IsRegisterNewAccount = true;
        // A captcha is fetched first because the SMS request carries the captcha "abcd".
        await _provider.RefreshCaptureAsync();
        await _provider.RefreshValidateCodeAsync(new RefreshValidateCodeInfo { UserName = phone, Capture = "abcd" });
        // The sent code is read from a file named after the phone in the SMS outbox folder.
        var code = await File.ReadAllTextAsync(Path.Combine(AccountWebService.SmsOutboxFolder, $"{phone}.txt"));

        // A wrong code keeps the first step and shows an error; only the right code advances to
        // the second step.
        await _provider.CheckVerificationCode(new CheckVerificationCodeInfo { UserName = phone, ValidateCode = "wrong" });
        Assert.True(Login.Register.IsFirstStepView);
        Assert.True(Login.Register.IsExceptionVisible);

        await _provider.CheckVerificationCode(new CheckVerificationCodeInfo { UserName = phone, ValidateCode = code });
        Assert.False(Login.Register.IsFirstStepView);
        await _provider.RegisterAsync(new RegisterInfo { Phone = phone, ValidateCode = code, Password = "secret12" });

        // Registration marks the account as new, whereas the reset test expects IsNewUser to stay
        // null.
        Assert.True(_provider.CurrentAccount?.IsNewUser);
        Assert.Equal(phone, _provider.CurrentAccount?.Phone);
    }

    [AvaloniaFact]
    public async Task Register_ExistingPhone_IsRefusedBeforeSendingACode()
    {
        var phone = NewPhone();
        await _provider.OnLoginByPassword(new PasswordLoginInfo { UserName = phone, Password = "secret1", Capture = null });
        Login.Register.IsRegisterNewAccount = true;

        // For a known phone the provider must refuse before any code is sent, so no outbox file
        // appears.
        await _provider.RefreshValidateCodeAsync(new RefreshValidateCodeInfo { UserName = phone, Capture = "abcd" });

        Assert.Equal("账号已存在", Login.Register.ExceptionMessage);
        Assert.True(Login.Register.IsUsernameInputBoxWarningVisible);
        Assert.False(File.Exists(Path.Combine(AccountWebService.SmsOutboxFolder, $"{phone}.txt")));
    }

    [AvaloniaFact]
    public async Task ResetPassword_KnownPhone_SignsInWithTheNewPassword()
    {
        var phone = NewPhone();
        await _provider.OnLoginByPassword(new PasswordLoginInfo { UserName = phone, Password = "secret1", Capture = null });
        // Clearing the account makes the later assertion prove that RegisterAsync signed in again.
        _provider.CurrentAccount = null;
        Login.Register.IsRegisterNewAccount = false;
        await _provider.RefreshCaptureAsync();
        await _provider.RefreshValidateCodeAsync(new RefreshValidateCodeInfo { UserName = phone, Capture = "abcd" });
        var code = await File.ReadAllTextAsync(Path.Combine(AccountWebService.SmsOutboxFolder, $"{phone}.txt"));

        await _provider.RegisterAsync(new RegisterInfo { Phone = phone, ValidateCode = code, Password = "newpass1" });

        Assert.Equal(phone, _provider.CurrentAccount?.Phone);
        Assert.Null(_provider.CurrentAccount?.IsNewUser);
    }

    public void Dispose()
    {
        // The provider is disposed before its folder is deleted recursively.
        _provider.Dispose();
        Directory.Delete(_root, true);
    }
}
