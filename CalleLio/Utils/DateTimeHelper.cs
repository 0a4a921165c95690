using CalleLio.Logging;

namespace CalleLio.Utils;

/// <summary>
/// 时间转换及DateTime超时时间常量
/// </summary>
public static class DateTimeHelper
{
    /// <summary>
    /// 供外部调用： 获取服务器时间戳与本地时间戳的差值
    /// 方法： 服务器时间戳 = ServerTimeStampOffset + 本地时间戳
    /// </summary>
    public static long ServerTimeStampOffset { get; private set; } = 0;

    /// <summary>
    /// 供外部调用： 初始化 ServerTimeStampOffset
    /// 调用时机： GetCalleLioApi() 和 GetCalleLioHttpApi() 之前
    /// </summary>
    /// <param name="serverUtcTimeNowTimestamp"></param>
    public static void InitializeServerTimestampOffset(long serverUtcTimeNowTimestamp)
    {
        // Offset is server minus local in Unix milliseconds; e.g. server 1000500 and local 1000000
        // give +500, so ToServerTimeStamp(2000000) is 2000500.
        ServerTimeStampOffset = serverUtcTimeNowTimestamp - DateTimeOffset.Now.ToUnixTimeMilliseconds();
        Log.Message("Time", $"The current server timestamp is {serverUtcTimeNowTimestamp}, The local time offset is {ServerTimeStampOffset}");
    }

    /// <summary>
    /// 供外部调用： 将本地时戳转换为服务器时戳
    /// </summary>
    /// <returns></returns>
    public static long ToServerTimeStamp(long localTimeStamp)
    {
        // Before InitializeServerTimestampOffset is called the offset is 0, so the local value is
        // returned unchanged.
        return localTimeStamp + ServerTimeStampOffset;
    }

    /// <summary>
    /// Agent API最小超时时间常量
    /// </summary>
    public static TimeSpan MinTimeOut { get; } = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Agent API最大超时时间常量
    /// </summary>
    public static TimeSpan MaxTimeOut { get; } = TimeSpan.FromSeconds(30);

    /// <summary>
    /// IPC超时时间约定
    /// IPCTimeOutConst 只作用于 GetNorvavanInsightApis, GetCalleLioHttpApi, GetSseAuthenticateApis, GetMediaProxHttpApi, GetCameraApis, GetStreamingApis
    /// 其余IPC请求使用默认值8秒
    /// </summary>
    public static TimeSpan IpcTimeOut { get; } = TimeSpan.FromSeconds(8);
    
    /// <summary>
    /// Http请求超时时间，默认为15秒
    /// </summary>
    public static TimeSpan HttpTimeOut { get; }  = TimeSpan.FromSeconds(15);
}
