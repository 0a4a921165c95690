/*
 * Sends flow events, exceptions and device lists to an ES collection and writes the same text to
 * the local Log. Initialize sets the app, source type and machine identity on the shared
 * collection. UpdateUserId and UpdateClassId change the user id and class id attached to later
 * reports.
 */
using Sytazo.QOS.Live;
using Sytazo.QOS.Live.Es;
using Sytazo.QOS.Live.Interfaces;

namespace CalleLio.Logging;

public static class EsReporter
{
    private const string EsHost = "https://es-collector.example/";

    public const string DataId = "<ES_DATA_ID>";

    /// <summary>
    /// Created when this type is first used, with whatever Log.Logger holds at that moment, so a
    /// logger set later by Log.Initialize is not passed to it.
    /// </summary>
    public static IEsCollection Es { get; } =
        new EsCollection(DataId, EsHost, Log.Logger);

    private static string _virtualClassId;

    public static void Initialize(string appId, string esSourceType, string macId)
    {
        // A new GUID is generated on every call, so calling Initialize again gives the collection
        // a different one.
        Es.Initialize(appId, esSourceType, string.Empty, Guid.NewGuid().ToString(), macId);
        // Runs on the thread pool without being awaited, so Initialize returns without waiting for
        // the environment report.
        Task.Run(() => Es.ReportEnvironmentSystemAsync(null, null));

        Log.Message("[服务初始化] [EsReporter] ES上报模块已加载");
    }

    public static void UpdateUserId(string userId)
    {
        Es.UserId = userId;
    }

    public static void UpdateClassId(string virtualClassId)
    {
        _virtualClassId = virtualClassId;
    }

    public static Task ReportFlowInfoAsync(string @event, string message, object? param = null)
    {
        Log.Message($"[{@event}] {message}", param);
        return Es.ReportFlowAsync(new EsFlowData
        {
            Event = @event,
            Message = message,
            Params = param.StitchEsParams()
        }, _virtualClassId);
    }
    
    /// <summary>
    /// Differs from ReportFlowInfoAsync only by the [Critical] tag in the local log; the ES payload
    /// is identical.
    /// </summary>
    public static Task ReportCriticalFlowInfoAsync(string @event, string message, object? param = null)
    {
        Log.Message($"[Critical] [{@event}] {message}", param);
        return Es.ReportFlowAsync(new EsFlowData
        {
            Event = @event,
            Message = message,
            Params = param.StitchEsParams()
        }, _virtualClassId);
    }

    public static Task ReportExceptionAsync(string[] types, string message, object needEncryptedData = null)
    {
        // Up to three levels are read from types; missing ones become empty strings and extra ones
        // are ignored. Example: ["Net", "Http"] with message "timeout" logs "[Net] [Http] timeout
        // " and sends Type3 as an empty string.
        var errorType1 = types.Length > 0 ? types[0] : string.Empty;
        var errorType2 = types.Length > 1 ? types[1] : string.Empty;
        var errorType3 = types.Length > 2 ? types[2] : string.Empty;

        var errorType1Prefix = string.IsNullOrWhiteSpace(errorType1) ? string.Empty : $"[{errorType1}] ";
        var errorType2Prefix = string.IsNullOrWhiteSpace(errorType2) ? string.Empty : $"[{errorType2}] ";
        var errorType3Prefix = string.IsNullOrWhiteSpace(errorType3) ? string.Empty : $"[{errorType3}] ";

        Log.Error($"{errorType1Prefix}{errorType2Prefix}{errorType3Prefix}{message} ", needEncryptedData);
        return Es.ReportExceptionAsync(new EsExceptionData
        {
            Type = errorType1,
            Type2 = errorType2,
            Type3 = errorType3,
            Message = message,
            Stacktrace = needEncryptedData.StitchEsParams()
        }, _virtualClassId);
    }

    public static void ReportEnvironmentDeviceInfoAsync(List<DeviceInfo> microphones, List<DeviceInfo> cameras)
    {
        // The report task is neither returned nor awaited, so the method returns as soon as the
        // report starts.
        Es.ReportEnvironmentDeviceAsync(new EsEnvironmentDeviceData
        {
            MicList = microphones,
            CameraList = cameras
        }, _virtualClassId);
    }
}
