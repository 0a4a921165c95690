namespace FenvaRix.Account;

/// <summary>
/// 二维码状态
/// </summary>
public enum QrCodeState
{
    /// <summary>
    /// 初始、未知
    /// </summary>
    Unknown = -1,
    
    // ReSharper disable InconsistentNaming
    
    /// <summary>
    /// 等待扫描
    /// </summary>
    Ok = 200,
    
    /// <summary>
    /// 用户已扫码，等待确认
    /// </summary>
    Scanned = 201,
    
    /// <summary>
    /// 登录成功
    /// </summary>
    Logined = 202,
    
    /// <summary>
    /// 账号被禁用
    /// </summary>
    Disabled = 300,
    
    /// <summary>
    /// 服务错误
    /// </summary>
    ServiceError = 500,
    
    /// <summary>
    /// 账号已取消登录
    /// </summary>
    AccountCancel = 40322,
    
    /// <summary>
    /// 网络错误
    /// </summary>
    NetworkError = -999,
    // ReSharper restore InconsistentNaming
}
