// Stand-in for the maker's Sytazo.QOS.Live (not in this repo): the telemetry (ES) collection the program reports to.
using Sytazo.QOS.Live.Es;

namespace Sytazo.QOS.Live.Interfaces;

public interface IEsCollection
{
    string UserId { get; set; }

    void Initialize(string appId, string sourceType, string userId, string sessionId, string macId);

    Task ReportEnvironmentSystemAsync(string? systemName, string? systemVersion);

    Task ReportEnvironmentDeviceAsync(EsEnvironmentDeviceData data, string? classId = null);

    Task ReportEnvironmentVersionAsync(EsEnvironmentVersionData data, string? classId = null);

    Task ReportFlowAsync(EsFlowData data, string? classId = null);

    Task ReportExceptionAsync(EsExceptionData data, string? classId = null);
}
