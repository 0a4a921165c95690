/*
 * Adapts an account web service client to the account interface the application uses: most calls
 * are forwarded and their ServiceResult turned into a Response with the network flag set to true.
 * Password login fetches the user's details with the new token before answering. QR login takes
 * two steps: GetQrCodeImageInfoAsync creates a code and saves its image to disk, then WaitingLogin
 * polls the code's state in the background, raises QrCodeStateChanged on each change and stores
 * the token once login succeeds.
 */
using Sytazo.Net.WebServices.Account;
using Sytazo.Net.WebServices.Account.Velsatec.QrCode;
using CalleLio;
using CalleLio.Account;
using CalleLio.HttpService;

namespace FenvaRix.Account;

/// <summary>
/// 希沃账户服务：账户服务（<see cref="AccountWebService"/>）的客户端。
/// 应答转为 <see cref="Response"/>，登录二维码图片写入 <see cref="VelsatecAccountConfiguration.QrCodeCachePath"/>。
/// </summary>
public class VelsatecAccountService : IVelsatecAccountService
{
    /// <summary>
    /// 二维码状态轮询间隔（毫秒）
    /// </summary>
    private const int QrCodePollingInterval = 500;

    private readonly VelsatecAccountConfiguration _configuration;
    /// <summary>
    /// One client instance, created with the service and used by every call.
    /// </summary>
    private readonly AccountWebService _webService = new();

    public VelsatecAccountService(VelsatecAccountConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <inheritdoc />
    public string QrCodeLoginToken { get; private set; } = "";

    /// <inheritdoc />
    public event EventHandler<QrCodeStateChangedEventArgs>? QrCodeStateChanged;

    /// <inheritdoc />
    public async Task<Response<string>> ExchangeNewTokenAsync(string token)
    {
        return ToResponse(await _webService.ExchangeTokenAsync(token));
    }

    /// <inheritdoc />
    public async Task<Response<AccountInfo>> GetAccountInfoByTokenAsync(string token)
    {
        ServiceResult<AccountUser> result = await _webService.GetUserAsync(token);
        // Built by hand because the user must be converted; with no user returned, the data is
        // null while Success and Code still come from the result.
        return new Response<AccountInfo>(result.Success, result.Code, result.Message, true, result.Data is { } user ? ToAccountInfo(user, token) : null);
    }

    /// <inheritdoc />
    public async Task<Response<bool>> CheckUserExistenceAsync(string accountId, string phoneCountryCode)
    {
        return ToResponse(await _webService.CheckUserExistenceAsync(accountId));
    }

    /// <inheritdoc />
    public async Task<Response> SendValidateCodeAsync(string accountId, string phoneCountryCode, int dynamicAction = -1, Captcha captcha = null)
    {
        return ToResponse(await _webService.SendValidateCodeAsync(accountId, captcha));
    }

    /// <inheritdoc />
    public async Task<Response> CheckValidateCodeAsync(string accountId, string validateCode, string phoneCountryCode)
    {
        return ToResponse(await _webService.CheckValidateCodeAsync(accountId, validateCode));
    }

    /// <inheritdoc />
    public async Task<Response<RegisterAccountData?>> RegisterAsync(RegisterInfo registerInfo)
    {
        return ToResponse(await _webService.RegisterAsync(registerInfo));
    }

    /// <inheritdoc />
    public async Task<Response> ResetPasswordAsync(string accountId, string validateCode, string password, string phoneCountryCode)
    {
        return ToResponse(await _webService.ResetPasswordAsync(accountId, validateCode, password));
    }

    /// <inheritdoc />
    public async Task<IList<VelsatecUserInfo>> GetSsoInfosAsync()
    {
        IList<AccountUser> users = await _webService.GetSignedInUsersAsync();
        return users.Select(user => new VelsatecUserInfo
        {
            UserId = user.UserId,
            UserName = user.Phone,
            Nickname = user.Nickname,
            PhotoUrl = user.UserPhoto
        }).ToList();
    }

    /// <inheritdoc />
    public async Task<FlowExecutionResult<string>> GetTokenBySsoInfo(VelsatecUserInfo userInfo)
    {
        ServiceResult<string> result = await _webService.LoginByUserIdAsync(userInfo.UserId);
        return new FlowExecutionResult<string>(result.Data!) { Success = result.Success, ErrorCode = result.Code, Message = result.Message };
    }

    /// <inheritdoc />
    public async Task<Response<AccountInfo?>> LoginAsync(string userName, string password, string phoneCountryCode, Captcha capture)
    {
        ServiceResult<string> result = await _webService.LoginAsync(userName, password, capture);
        // A failed login returns at once with no account data; otherwise the token drives a second
        // request, whose success, code and network flag become the answer.
        if (!result.Success)
        {
            return new Response<AccountInfo?>(false, result.Code, result.Message, true, null);
        }

        Response<AccountInfo> accountInfo = await GetAccountInfoByTokenAsync(result.Data!);
        return new Response<AccountInfo?>(accountInfo.Success, accountInfo.ErrorCode, accountInfo.Message, accountInfo.IsNetworkOk, accountInfo.Data);
    }

    /// <inheritdoc />
    public async Task<Response> LogoutAsync(string token)
    {
        return ToResponse(await _webService.LogoutAsync(token));
    }

    /// <inheritdoc />
    public async Task<QrCodeImageInfo> GetQrCodeImageInfoAsync()
    {
        // Cleared first so a token from an earlier QR login is not taken as the result of the new
        // one.
        QrCodeLoginToken = "";
        ServiceResult<QrCodeTicket> result = await _webService.CreateQrCodeAsync();
        // When creation fails there is no image; an empty QrCodeImageInfo comes back and no file
        // is written.
        if (result.Data is null)
        {
            return new QrCodeImageInfo();
        }

        Directory.CreateDirectory(_configuration.QrCodeCachePath);
        // Every call overwrites the same file name, so only the latest code's image stays on disk.
        string filePath = Path.Combine(_configuration.QrCodeCachePath, "LoginQrCode.png");
        await File.WriteAllBytesAsync(filePath, Convert.FromBase64String(result.Data.Image));
        return new QrCodeImageInfo { FilePath = filePath, BarCode = result.Data.BarCode };
    }

    /// <summary>
    /// 在后台轮询二维码状态，状态变化时引发 <see cref="QrCodeStateChanged"/>（在调用方的同步上下文中），
    /// 直到登录成功、二维码失效或取消；<paramref name="manualResetEvent"/> 未置位时暂停轮询。
    /// 二者任一被释放即结束轮询。
    /// </summary>
    public void WaitingLogin(string barCode, CancellationTokenSource cancellationTokenSource, ManualResetEvent manualResetEvent)
    {
        // Captured on the calling thread before Task.Run, because the worker thread does not carry
        // the caller's context.
        SynchronizationContext? synchronizationContext = SynchronizationContext.Current;
        CancellationToken token = cancellationTokenSource.Token;
        _ = Task.Run(async () =>
        {
            // Starts as null so the first state received is always raised, whatever it is.
            QrState? lastState = null;
            try
            {
                // WaitOne blocks the worker while the event is reset, which pauses polling;
                // cancellation is checked after each wait.
                while (manualResetEvent.WaitOne() && !token.IsCancellationRequested)
                {
                    ServiceResult<QrCodeStatus> result = await _webService.GetQrCodeStatusAsync(barCode);
                    // A missing status counts as ServiceError, which is raised once and then ends
                    // the loop.
                    QrState state = result.Data?.State ?? QrState.ServiceError;
                    // Checked again after the request so a cancellation during it raises no event
                    // for the late answer.
                    if (token.IsCancellationRequested) break;
                    if (state != lastState)
                    {
                        lastState = state;
                        // Saved before the event is raised, so handlers can read QrCodeLoginToken.
                        if (state == QrState.Logined) QrCodeLoginToken = result.Data!.Token ?? "";
                        var args = new QrCodeStateChangedEventArgs(state);
                        // Without a captured context handlers run on the worker thread; with one
                        // the event is posted and the loop carries on without waiting for it.
                        if (synchronizationContext is null) QrCodeStateChanged?.Invoke(this, args);
                        else synchronizationContext.Post(_ => QrCodeStateChanged?.Invoke(this, args), null);
                    }

                    // Only Ok and Scanned keep polling; Logined or any other state ends it right
                    // after its event.
                    if (state is not (QrState.Ok or QrState.Scanned)) break;
                    // Cancelling during the 500 ms delay throws OperationCanceledException, which
                    // the catch below turns into a quiet stop.
                    await Task.Delay(QrCodePollingInterval, token);
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
            {
                // 已取消，或等待用的事件 / 取消令牌已被释放：停止轮询
            }
        });
    }

    /// <inheritdoc />
    public async Task<Response<Captcha>> RefreshCaptureAsync()
    {
        return ToResponse(await _webService.CreateCaptchaAsync());
    }

    private static AccountInfo ToAccountInfo(AccountUser user, string token) => new()
    {
        UserId = user.UserId,
        Token = token,
        Phone = user.Phone,
        PhotoUrl = user.UserPhoto,
        Nickname = user.Nickname,
        RealName = user.RealName,
        UnitId = user.UnitId,
        UnitName = user.UnitName,
        StageId = user.StageId,
        StageName = user.StageName,
        SubjectId = user.SubjectId,
        SubjectName = user.SubjectName
    };

    private static Response ToResponse(ServiceResult result) => new(result.Success, result.Code, result.Message, true);

    private static Response<T> ToResponse<T>(ServiceResult<T> result) => new(result.Success, result.Code, result.Message, true, result.Data);
}
