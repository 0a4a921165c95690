// Stand-in for the maker's Sytazo.QOS.Live.Es (not in this repo): the telemetry (ES) collection. It sends nothing
// to its host; each report is recorded locally (see QosRecorder) with the ids set by Initialize.
using System.Runtime.InteropServices;
using Sytazo.QOS.Live.Interfaces;
using Walterlv.Logging;

namespace Sytazo.QOS.Live.Es;

public class EsCollection : IEsCollection
{
    private readonly string _dataId;
    private readonly string _host;
    private string _appId = string.Empty;
    private string _sourceType = string.Empty;
    private string _sessionId = string.Empty;
    private string _macId = string.Empty;

    public EsCollection(string dataId, string host, ILogger? logger)
    {
        _dataId = dataId;
        _host = host;
        if (logger != null)
        {
            QosRecorder.Logger = logger;
        }
    }

    public string UserId { get; set; } = string.Empty;

    public void Initialize(string appId, string sourceType, string userId, string sessionId, string macId)
    {
        _appId = appId;
        _sourceType = sourceType;
        UserId = userId;
        _sessionId = sessionId;
        _macId = macId;
    }

    /// <summary>
    /// A null name or version is taken from the running system.
    /// </summary>
    public Task ReportEnvironmentSystemAsync(string? systemName, string? systemVersion)
    {
        return Report("environment-system", new
        {
            SystemName = systemName ?? RuntimeInformation.OSDescription,
            SystemVersion = systemVersion ?? System.Environment.OSVersion.VersionString
        }, null);
    }

    public Task ReportEnvironmentDeviceAsync(EsEnvironmentDeviceData data, string? classId = null) => Report("environment-device", data, classId);

    public Task ReportEnvironmentVersionAsync(EsEnvironmentVersionData data, string? classId = null) => Report("environment-version", data, classId);

    public Task ReportFlowAsync(EsFlowData data, string? classId = null) => Report("flow", data, classId);

    public Task ReportExceptionAsync(EsExceptionData data, string? classId = null) => Report("exception", data, classId);

    private Task Report(string kind, object data, string? classId)
    {
        QosRecorder.Record(kind, new
        {
            DataId = _dataId,
            Host = _host,
            AppId = _appId,
            SourceType = _sourceType,
            UserId,
            SessionId = _sessionId,
            MacId = _macId,
            ClassId = classId,
            Data = data
        });
        return Task.CompletedTask;
    }
}
