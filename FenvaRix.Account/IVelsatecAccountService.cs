using System.Collections;
using Sytazo.Net.WebServices.Account;
using CalleLio;
using CalleLio.Account;
using CalleLio.HttpService;

namespace FenvaRix.Account;

/// <summary>
/// 提供与希沃账户相关的服务
/// </summary>
public interface IVelsatecAccountService
{
    /// <summary>
    /// 使用当前token换取新的token
    /// </summary>
    /// <param name="token">当前token</param>
    Task<Response<string>> ExchangeNewTokenAsync(string token);
    
    /// <summary>
    /// 获取账户信息
    /// </summary>
    /// <param name="token">登录返回的token</param>
    Task<Response<AccountInfo>> GetAccountInfoByTokenAsync(string token);
    
    /// <summary>
    /// 检查指定账户是否存在
    /// </summary>
    /// <param name="accountId">用户名</param>
    /// <param name="phoneCountryCode">手机国家代码，如果identifier是手机号的情况下需要传</param>
    /// <returns>true 为此账号已存在</returns>
    Task<Response<bool>> CheckUserExistenceAsync(string accountId, string phoneCountryCode);

    /// <summary>
    /// 请求向绑定手机账号发送验证码
    /// </summary>
    /// <param name="accountId">账号Id</param>
    /// <param name="phoneCountryCode">手机国家代码</param>
    /// <param name="dynamicAction">用于动态行为验证</param>
    /// <param name="captcha">图片验证信息</param>
    Task<Response> SendValidateCodeAsync(string accountId, string phoneCountryCode, int dynamicAction = -1, Captcha captcha = null);
    
    /// <summary>
    /// 检查验证码是否正确
    /// </summary>
    /// <param name="accountId">账号id</param>
    /// <param name="validateCode">验证码</param>
    /// <param name="phoneCountryCode">手机国家代码</param>
    Task<Response> CheckValidateCodeAsync(string accountId, string validateCode, string phoneCountryCode);

    /// <summary>
    /// 注册账号
    /// </summary>
    /// <param name="registerInfo">注册信息</param>
    /// <returns>成功后返回账号id</returns>
    Task<Response<RegisterAccountData?>> RegisterAsync(RegisterInfo registerInfo);

    /// <summary>
    /// 重置密码
    /// </summary>
    /// <param name="accountId">使用验证码通道重置密码时为手机号|IGS通道时为易课堂ID</param>
    /// <param name="validateCode">都需要此参数 验证码通道是短信验证码 易课堂是扫码返回心跳字符串</param>
    /// <param name="password">新密码 长度8-16</param>
    /// <param name="phoneCountryCode">手机号对应的国家码  重置密码通道为验证码时需要</param>
    Task<Response> ResetPasswordAsync(string accountId, string validateCode, string password, string phoneCountryCode);

    /// <summary>
    /// 获取本机登录账号的信息
    /// </summary>
    Task<IList<VelsatecUserInfo>> GetSsoInfosAsync();

    /// <summary>
    /// 通过账号id获取账号token
    /// </summary>
    /// <param name="userInfo">登录的账号id</param>
    Task<FlowExecutionResult<string>> GetTokenBySsoInfo(VelsatecUserInfo userInfo);
    
    /// <summary>
    /// 登录账号
    /// </summary>
    /// <param name="userName">用户名/手机号</param>
    /// <param name="password">密码</param>
    /// <param name="phoneCountryCode">手机号对应的国家吗</param>
    /// <param name="capture">验证码数据</param>
    Task<Response<AccountInfo?>> LoginAsync(string userName, string password, string phoneCountryCode, Captcha capture);

    /// <summary>
    /// 退出账户
    /// </summary>
    /// <param name="token">账号token</param>
    Task<Response> LogoutAsync(string token);
    
    /// <summary>
    /// 二维码登录使用的Token
    /// <para>二维码登录成功时取自二维码状态中的Token，获取新二维码时清空</para>
    /// </summary>
    string QrCodeLoginToken { get; }
    
    /// <summary>
    /// 二维码状态变化事件
    /// </summary>
    event EventHandler<QrCodeStateChangedEventArgs> QrCodeStateChanged;

    /// <summary>
    /// 获取二维码信息
    /// </summary>
    Task<QrCodeImageInfo> GetQrCodeImageInfoAsync();
    
    /// <summary>
    /// 等待二维码登录
    /// </summary>
    /// <param name="barCode">二维码字符串</param>
    /// <param name="cancellationTokenSource">取消令牌</param>
    /// <param name="manualResetEvent">暂停事件</param>
    void WaitingLogin(string barCode, CancellationTokenSource cancellationTokenSource, ManualResetEvent manualResetEvent);
    
    /// <summary>
    /// 刷新图片验证
    /// </summary>
    /// <returns>图片验证对象</returns>
    Task<Response<Captcha>> RefreshCaptureAsync();
}
