// Stand-in for the maker's Sytazo.Net.WebServices.Account (the sign-in service and its client, not in this repo):
// a plain sign-in service run in-process, with no network, so that every login path of the program runs here. What
// a sign-in makes is shared by every process of this machine through one file, as one sign-in service would share it.
using System.Text.Json;
using Sytazo.Net.WebServices.Account.Velsatec.QrCode;

namespace Sytazo.Net.WebServices.Account;

/// <summary>
/// The sign-in service. Accounts (made by their first sign-in or by registering), their tokens and the accounts
/// signed in on this PC are kept in <see cref="AccountsFile"/>, read and written under the file's lock on each call,
/// so that every process of this machine sees the same sign-ins; captchas, SMS validate codes and login QR codes
/// are kept in memory for the life of the object.
/// <list type="bullet">
/// <item>A password sign-in succeeds for any non-empty password.</item>
/// <item>A login QR code counts as scanned <see cref="QrScanDelay"/> after it was made and as confirmed (signed in
/// as a new account) <see cref="QrConfirmDelay"/> after; unconfirmed, it expires after <see cref="QrLifetime"/>.</item>
/// <item>A captcha key is good for one request; the image is a blank placeholder, so any non-empty text passes.</item>
/// <item>An SMS validate code is "sent" by writing it to <see cref="SmsOutboxFolder"/>/&lt;phone&gt;.txt.</item>
/// </list>
/// </summary>
public class AccountWebService
{
    /// <summary>
    /// A white 1×1 PNG: the image of every captcha and QR code.
    /// </summary>
    private const string PlaceholderImage = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4//8/AAX+Av4N70a4AAAAAElFTkSuQmCC";

    public static readonly TimeSpan QrScanDelay = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan QrConfirmDelay = TimeSpan.FromSeconds(4);
    public static readonly TimeSpan QrLifetime = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Where the "sent" SMS validate codes are written, one file per phone number.
    /// </summary>
    public static string SmsOutboxFolder { get; } = Path.Combine(Path.GetTempPath(), "Sytazo.Net.WebServices.Account", "sms");

    /// <summary>
    /// The accounts, their tokens and the accounts signed in on this PC, shared by the processes of this machine.
    /// </summary>
    public static string AccountsFile { get; } = Path.Combine(Path.GetTempPath(), "Sytazo.Net.WebServices.Account", "accounts.json");

    private readonly object _lock = new();
    private readonly HashSet<string> _captchaKeys = new();
    private readonly Dictionary<string, string> _validateCodes = new();
    private readonly Dictionary<string, (DateTime Created, string? Token)> _qrCodes = new();

    public Task<ServiceResult<Captcha>> CreateCaptchaAsync()
    {
        var captcha = new Captcha { Key = NewId(), Content = PlaceholderImage };
        lock (_lock) _captchaKeys.Add(captcha.Key);
        return Ok(captcha);
    }

    /// <summary>
    /// Signs in with an account (phone number or mail) and password; the first sign-in makes the account.
    /// </summary>
    public Task<ServiceResult<string>> LoginAsync(string userName, string password, Captcha? captcha)
    {
        lock (_lock)
        {
            if (CheckCaptcha(captcha) is { } captchaError) return Fail<string>(captchaError);
            if (string.IsNullOrEmpty(password)) return Fail<string>(4909, "账号或密码错误");
            return Ok(UseStore(store => SignIn(store, userName)));
        }
    }

    /// <summary>
    /// Signs in again as an account that signed in on this PC before (see <see cref="GetSignedInUsersAsync"/>).
    /// </summary>
    public Task<ServiceResult<string>> LoginByUserIdAsync(string userId)
    {
        var token = UseStore(store => store.SignedIn.FirstOrDefault(a => store.Accounts[a].UserId == userId) is { } account
            ? SignIn(store, account)
            : null);
        return token is null ? Fail<string>(4908, "账号不存在") : Ok(token);
    }

    /// <summary>
    /// The accounts that have signed in on this PC, latest first.
    /// </summary>
    public Task<IList<AccountUser>> GetSignedInUsersAsync()
    {
        return Task.FromResult<IList<AccountUser>>(UseStore(store =>
            store.SignedIn.AsEnumerable().Reverse().Select(a => store.Accounts[a]).ToList()));
    }

    public Task<ServiceResult<AccountUser>> GetUserAsync(string token)
    {
        var user = UseStore(store => store.Tokens.TryGetValue(token, out var account) ? store.Accounts[account] : null);
        return user is null ? Fail<AccountUser>(401, "登录已失效，请重新登录") : Ok(user);
    }

    /// <summary>
    /// Issues a new token for the account of <paramref name="token"/>, which stops being valid.
    /// </summary>
    public Task<ServiceResult<string>> ExchangeTokenAsync(string token)
    {
        var newToken = UseStore(store => store.Tokens.Remove(token, out var account) ? SignIn(store, account) : null);
        return newToken is null ? Fail<string>(401, "登录已失效，请重新登录") : Ok(newToken);
    }

    public Task<ServiceResult> LogoutAsync(string token)
    {
        UseStore(store => store.Tokens.Remove(token));
        return Task.FromResult(new ServiceResult { Success = true });
    }

    public Task<ServiceResult<bool>> CheckUserExistenceAsync(string account)
    {
        return Ok(UseStore(store => store.Accounts.ContainsKey(account)));
    }

    /// <summary>
    /// Sends a new validate code to <paramref name="phone"/> (into <see cref="SmsOutboxFolder"/>).
    /// </summary>
    public async Task<ServiceResult> SendValidateCodeAsync(string phone, Captcha? captcha)
    {
        string code;
        lock (_lock)
        {
            if (CheckCaptcha(captcha) is { } captchaError) return captchaError;
            code = Random.Shared.Next(1000000).ToString("D6");
            _validateCodes[phone] = code;
        }

        Directory.CreateDirectory(SmsOutboxFolder);
        await File.WriteAllTextAsync(Path.Combine(SmsOutboxFolder, $"{phone}.txt"), code);
        return new ServiceResult { Success = true };
    }

    public Task<ServiceResult> CheckValidateCodeAsync(string phone, string validateCode)
    {
        lock (_lock) return Task.FromResult(CheckValidateCode(phone, validateCode) ?? new ServiceResult { Success = true });
    }

    /// <summary>
    /// Makes a new account for a phone number that has none, and signs it in.
    /// </summary>
    public Task<ServiceResult<RegisterAccountData>> RegisterAsync(RegisterInfo registerInfo)
    {
        lock (_lock)
        {
            if (CheckValidateCode(registerInfo.Phone, registerInfo.ValidateCode) is { } codeError) return Fail<RegisterAccountData>(codeError);
            var registered = UseStore(store =>
            {
                if (store.Accounts.ContainsKey(registerInfo.Phone)) return null;
                var token = SignIn(store, registerInfo.Phone);
                return new RegisterAccountData { TokenId = token, User = store.Accounts[registerInfo.Phone] };
            });
            if (registered is null) return Fail<RegisterAccountData>(4910, "账号已存在");
            _validateCodes.Remove(registerInfo.Phone);
            return Ok(registered);
        }
    }

    public Task<ServiceResult> ResetPasswordAsync(string phone, string validateCode, string password)
    {
        lock (_lock)
        {
            if (CheckValidateCode(phone, validateCode) is { } codeError) return Task.FromResult(codeError);
            if (!UseStore(store => store.Accounts.ContainsKey(phone))) return Task.FromResult(Error(4908, "账号不存在"));
            if (string.IsNullOrEmpty(password)) return Task.FromResult(Error(4911, "请输入新密码"));
            _validateCodes.Remove(phone);
            return Task.FromResult(new ServiceResult { Success = true });
        }
    }

    public Task<ServiceResult<QrCodeTicket>> CreateQrCodeAsync()
    {
        var ticket = new QrCodeTicket { BarCode = NewId(), Image = PlaceholderImage };
        lock (_lock) _qrCodes[ticket.BarCode] = (DateTime.UtcNow, null);
        return Ok(ticket);
    }

    /// <summary>
    /// The state of a login QR code by its age (see the class remarks); the first poll after confirmation signs
    /// in a new account and gives its token.
    /// </summary>
    public Task<ServiceResult<QrCodeStatus>> GetQrCodeStatusAsync(string barCode)
    {
        lock (_lock)
        {
            if (!_qrCodes.TryGetValue(barCode, out var qrCode)) return Fail<QrCodeStatus>(404, "二维码不存在");
            var age = DateTime.UtcNow - qrCode.Created;
            if (qrCode.Token is null && age >= QrLifetime) return Ok(new QrCodeStatus { State = QrState.Disabled });
            if (age < QrScanDelay) return Ok(new QrCodeStatus { State = QrState.Ok });
            if (age < QrConfirmDelay) return Ok(new QrCodeStatus { State = QrState.Scanned });
            qrCode.Token ??= UseStore(store => SignIn(store, $"qr-{barCode}"));
            _qrCodes[barCode] = qrCode;
            return Ok(new QrCodeStatus { State = QrState.Logined, Token = qrCode.Token });
        }
    }

    /// <summary>
    /// Signs <paramref name="account"/> in (making it on its first sign-in) and gives its new token.
    /// </summary>
    private static string SignIn(AccountStore store, string account)
    {
        store.Accounts.TryAdd(account,
            new AccountUser { UserId = NewId(), Phone = account.All(char.IsDigit) ? account : "", Nickname = account });
        var token = NewId();
        store.Tokens[token] = account;
        store.SignedIn.Remove(account);
        store.SignedIn.Add(account);
        return token;
    }

    /// <summary>
    /// Reads <see cref="AccountsFile"/> under its lock (held against every other process and call), lets
    /// <paramref name="use"/> read and change it, and writes it back.
    /// </summary>
    private static T UseStore<T>(Func<AccountStore, T> use)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(AccountsFile)!);
        using var file = OpenLocked();
        var store = file.Length == 0 ? new AccountStore() : JsonSerializer.Deserialize<AccountStore>(file)!;
        var result = use(store);
        file.SetLength(0);
        JsonSerializer.Serialize(file, store);
        return result;
    }

    private static FileStream OpenLocked()
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return new FileStream(AccountsFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (attempt < 400)
            {
                Thread.Sleep(25);
            }
        }
    }

    /// <summary>
    /// What <see cref="AccountsFile"/> holds: the accounts by account name, the account of each token, and the
    /// accounts signed in on this PC, oldest first.
    /// </summary>
    private sealed class AccountStore
    {
        public Dictionary<string, AccountUser> Accounts { get; set; } = new();

        public Dictionary<string, string> Tokens { get; set; } = new();

        public List<string> SignedIn { get; set; } = new();
    }

    /// <summary>
    /// A captcha, when sent, must carry a key this service gave out and not yet took back, and some text.
    /// </summary>
    private ServiceResult? CheckCaptcha(Captcha? captcha)
    {
        if (captcha is null) return null;
        if (!_captchaKeys.Remove(captcha.Key)) return Error(4907, "验证码已失效，请刷新");
        return string.IsNullOrWhiteSpace(captcha.Content) ? Error(4906, "验证码错误") : null;
    }

    private ServiceResult? CheckValidateCode(string phone, string validateCode)
    {
        return _validateCodes.TryGetValue(phone, out var code) && code == validateCode ? null : Error(4905, "短信验证码错误");
    }

    private static string NewId() => Guid.NewGuid().ToString("N");

    private static ServiceResult Error(int code, string message) => new() { Code = code, Message = message };

    private static Task<ServiceResult<T>> Ok<T>(T data) => Task.FromResult(new ServiceResult<T> { Success = true, Data = data });

    private static Task<ServiceResult<T>> Fail<T>(int code, string message) => Task.FromResult(new ServiceResult<T> { Code = code, Message = message });

    private static Task<ServiceResult<T>> Fail<T>(ServiceResult error) => Fail<T>(error.Code, error.Message);
}
