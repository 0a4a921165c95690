/*
 * Wraps the Garvifen classroom-analysis HTTP endpoints. Each public method builds one of the
 * nested request objects and sends it through the WebService supplied by the two-way-authenticated
 * base. It then reports the outcome to EsReporter and turns the reply into a Response, a bool or a
 * health record. The create call stores the new class uid in EsReporter, and the calls that follow
 * take a recordUid. The test-class flag goes into each request constructor, where it adds a check
 * header. None of the reporting calls is awaited, so a method does not wait for them before
 * returning.
 */
using Sytazo.Net.Http;
using CalleLio.Classroom.Models;
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Utils;
using System.Net.Http;
using System.Text.Json.Serialization;

namespace CalleLio.Garvifen;

internal class GarvifenLocalService : HttpServiceWithTwoWayAuthentication, IGarvifenLocalService
{
    /// <summary>
    /// The configuration goes to the base class, which provides the WebService used by every call
    /// below.
    /// </summary>
    public GarvifenLocalService(WebServiceConfiguration webServiceConfiguration)
        : base(webServiceConfiguration)
    {
    }

    /// <summary>
    /// Copies the teacher, school, subject and stage fields from the strategy's AccountInfo into
    /// the request. When AccountInfo is null, each of those fields stays null.
    /// </summary>
    public async Task<Response<GarvifenCreateClassroomResult>> CreateVirtualClassAsync(CreateVirtualClassParams createVirtualClassParams)
    {
        var strategyConfig = createVirtualClassParams.AiStrategyConfig;
        var account = strategyConfig.AccountInfo;
        var request = new GarvifenCreateVirtualClassRequest(strategyConfig.IsTestClass)
        {
            TeacherId = account?.UserId,
            TeacherName = account?.Nickname,
            SchoolId = account?.UnitId,
            SchoolName = account?.UnitName,
            SubjectCode = account?.SubjectId,
            StageCode = account?.StageId,
            BizCode = strategyConfig.BizCode,
            ExtraParam = createVirtualClassParams.ExtraParam,
            RecordingClassroomInfo = createVirtualClassParams.ClassroomConfigDto,
        };
        // BizCode is cleared after the initializer has set it. Because that property is ignored
        // when null, bizCode is left out of the JSON body for test classes.
        if (createVirtualClassParams.AiStrategyConfig.IsTestClass)
        {
            request.BizCode = null; // 检测课堂隐藏上报
        }
        EsReporter.ReportCriticalFlowInfoAsync("WebService", "发起创建课堂Web请求", request);
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            // A missing uid is passed as an empty string, so UpdateClassId always receives a
            // non-null value.
            EsReporter.UpdateClassId(response.Data?.VirtualClassUid ?? string.Empty);
            EsReporter.ReportCriticalFlowInfoAsync("WebService", "创建课堂成功。", response.Data);
        }
        else
        {
            EsReporter.ReportExceptionAsync(new[] { "WebService", "GarvifenService", "CreateClass", }, $"创建课堂失败.({response.GetErrorInfo()})", response.Error);
        }

        // When the server sent no data, a default result is wrapped instead, with VirtualClassUid
        // null and MaxDuration 0.
        return response.ToResponse(response.Data is not null ? response.Data : new());
    }

    /// <summary>
    /// Returns only whether the server accepted the start. The ServerTime in the reply sets the
    /// clock offset in DateTimeHelper and is not passed back to the caller.
    /// </summary>
    public async Task<bool> StartClassroomRecordingAsync(string recordUid, bool isTestClass)
    {
        var request = new GarvifenStartClassroomRequest(recordUid, isTestClass);
        var response = await WebService.SendAsync(request);
        if (!response.Success)
        {
            EsReporter.ReportExceptionAsync(new[] { "WebService", "GarvifenService", "StartRecording", }, $"开启课堂录制失败.({response.GetErrorInfo()})", response.Error);
        }
        else
        {
            // The offset is set only when a successful reply carries data. Otherwise
            // InitializeServerTimestampOffset is not called.
            if (response.Data is not null)
            {
                DateTimeHelper.InitializeServerTimestampOffset(response.Data.ServerTime);
            }
            EsReporter.ReportCriticalFlowInfoAsync("WebService", "开启课堂录制成功。", response.Data);
        }

        return response.Success;
    }

    /// <summary>
    /// Turns the end reply into display data: the duration comes from the two timestamps, and the
    /// speech figures are copied from AlgorithmData.
    /// </summary>
    public async Task<Response<AiClassroomAlgorithmData>> StopClassroomRecordingAsync(string recordUid, bool isTestClass)
    {
        var request = new GarvifenStopClassroomRequest(recordUid, isTestClass);
        var response = await WebService.SendAsync(request);
        // A null response, a failure, or a success without data all produce an empty
        // AiClassroomAlgorithmData instead of an exception.
        if (response is null || !response.Success || response.Data is null)
        {
            EsReporter.ReportExceptionAsync(new[] { "WebService", "GarvifenService", "StopRecording", }, $"结束课堂录制失败.({response.GetErrorInfo()})", response?.Error);
            return response.ToResponse(new AiClassroomAlgorithmData());
        }

        EsReporter.ReportCriticalFlowInfoAsync("WebService", "结束课堂录制成功。", response.Data);
        var responseData = response.Data;
        // Both timestamps are taken as milliseconds. For example, a start of 1,000,000 and an end
        // of 3,701,500 give 2,701,500 ms, which is 2701.5 s and is truncated to 2701 by the cast.
        // Speech values fall back to 0, and LandingShowUrl to null, when AlgorithmData is null.
        var algorithmShow = new AiClassroomAlgorithmData()
        {
            TotalTime = (long)TimeSpan.FromMilliseconds(responseData.ClassEndTime - responseData.ClassStartTime).TotalSeconds,
            SpeechTotalTime = responseData.AlgorithmData?.SpeechTotalTime ?? 0,
            SpeechWordCount = responseData.AlgorithmData?.SpeechWordCount ?? 0,
            SpeechRate = responseData.AlgorithmData?.SpeechRate ?? 0,
            LandingShowUrl = responseData.AlgorithmData?.LandingShowUrl
        };
        return response.ToResponse(algorithmShow);
    }

    /// <summary>
    /// Only the success state changes the path taken: the reply data is logged, and both paths
    /// return response.ToResponse(), which passes Data through.
    /// </summary>
    public async Task<Response<object>> CheckClassReportValidityAsync(string recordUid, bool isTestClass)
    {
        var request = new CheckClassReportValidityRequest(recordUid, isTestClass);
        var response = await WebService.SendAsync(request);
        if (response is null || !response.Success || response.Data is null)
        {
            EsReporter.ReportExceptionAsync(new[] { "WebService", "GarvifenService", "CheckClassReportValidity", }, $"获取报告状态失败.({response.GetErrorInfo()})", response?.Error);
            return response.ToResponse();
        }

        EsReporter.ReportCriticalFlowInfoAsync("WebService", "获取报告状态成功。", response.Data);
        return response.ToResponse();
    }

    /// <summary>
    /// Health is true only for a non-null, successful reply whose Data.Health is true. For example,
    /// a successful reply with Health false gets CheckStrategyException. Message comes from the
    /// reply, or from a fixed text when the reply or its message is null.
    /// </summary>
    public async Task<GarvifenClassroomHealthInfo> CheckClassroomHealthAsync(string recordUid, bool isTestClass)
    {
        try
        {
            var request = new GarvifenCheckClassroomHealthRequest(recordUid, isTestClass);
            var response = await WebService.SendAsync(request);
            var isHealth = response is not null && response.Success && response.Data?.Health == true;
            return new GarvifenClassroomHealthInfo
            {
                Health = isHealth,
                ErrorCode = isHealth ? ErrorCodes.Success : ErrorCodes.CheckStrategyException,
                Message = response?.Message ?? "检测后台课堂健康状态返回异常",
            };
        }
        catch (Exception)
        {
            // 超时，非预期
            Log.Message("[WebService] 检测课堂健康度失败（超时）");
            // Any exception thrown while building or sending the request ends here, not only a
            // timeout, and is reported as CheckStrategyHealthTimeout.
            return new GarvifenClassroomHealthInfo
            {
                Health = false,
                ErrorCode = ErrorCodes.CheckStrategyHealthTimeout,
                Message = "检测后台课堂健康状态超时",
            };
        }
    }

    /// <summary>
    /// Derives from the non-generic base, so its reply is a GarvifenResponse with no data. It posts
    /// one event to the course's businessPoint path.
    /// </summary>
    internal class ReportBusinessPointRequest : GarvifenRequest
    {
        public ReportBusinessPointRequest(string recordUid, bool isTestClass) : base($"/api/analyse/course/{recordUid}/businessPoint", isTestClass)
        {
            Method = HttpMethod.Post;
        }

        [JsonPropertyName("eventData")]
        public object? EventData { get; set; }

        /// <summary>
        /// Serialized as eventTime, although the property is named EventStartTime.
        /// </summary>
        [JsonPropertyName("eventTime")]
        public long EventStartTime { get; set; }

        [JsonPropertyName("eventType")]
        public string? EventType { get; set; }
    }

    /// <summary>
    /// Always sends with the test flag false, so no check header is added whatever the class type,
    /// and eventId becomes eventType. The whole request is logged on both outcomes, and the failure
    /// text also includes response.Error.
    /// </summary>
    public async Task<bool> ReportBusinessPointAsync(string recordUid, long startTime, string eventId, object eventData)
    {
        var request = new ReportBusinessPointRequest(recordUid, false)
        {
            EventStartTime = startTime,
            EventType = eventId,
            EventData = eventData,
        };
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("BehaviourData", "向服务器推送埋点信息成功。", request);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("BehaviourData", "向服务器推送埋点信息失败。", request);
            EsReporter.ReportExceptionAsync(new[] { "WebService", "GarvifenService", "BehaviourData", }, $"向服务器推送埋点信息上报埋点失败.({response.GetErrorInfo()}) {response.Error}");
        }

        return response.Success;
    }

    /// <summary>
    /// Fetches the device services from the split unit and converts each DnsServiceInfo into an
    /// mDNS endpoint with LocalAreaNetwork priority.
    /// </summary>
    internal async Task<Response<List<ServiceEndPoint>>> GetSplitDiscoveryServiceAsync()
    {
        var request = new GetSplitDiscoveryServiceRequest();
        var response = await WebService.SendAsync(request);

        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("WebService", "获取分体式上的设备服务成功。", response.Data);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("WebService", "获取分体式上的设备服务失败。", response.Data);
            EsReporter.ReportExceptionAsync(new[] { "WebService", "GarvifenService", "DF16", }, $"获取分体式上的设备服务失败.({response.GetErrorInfo()})", response.Error);
        }
        // When Data is null, the converted list is null too, so the caller receives a null list
        // rather than an empty one.
        return response.ToResponse(response.Data?.Select(x => x.ToMdnsServiceEndPoint(ServiceEndPointPriority.LocalAreaNetwork)).ToList());
    }


    /// <summary>
    /// Body of the create call. Its values are filled in by CreateVirtualClassAsync.
    /// </summary>
    private class GarvifenCreateVirtualClassRequest : GarvifenRequest<GarvifenCreateClassroomResult>
    {
        public GarvifenCreateVirtualClassRequest(bool isTestClass) : base("/api/analyse/course/create_virtual_class", isTestClass)
        {
            Method = HttpMethod.Post;
        }

        [JsonPropertyName("teacherId")]
        public string? TeacherId { get; set; }

        [JsonPropertyName("teacherName")]
        public string? TeacherName { get; set; }

        [JsonPropertyName("schoolId")]
        public string? SchoolId { get; set; }

        [JsonPropertyName("schoolName")]
        public string? SchoolName { get; set; }

        [JsonPropertyName("subjectCode")]
        public string? SubjectCode { get; set; }

        [JsonPropertyName("stageCode")]
        public string? StageCode { get; set; }

        [JsonPropertyName("classroomConfigDto")]
        public GarvifenClassroomConfigDto? RecordingClassroomInfo { get; set; }

        /// <summary>
        /// BizCode and ExtraParam are left out of the JSON when null, while classroomConfigDto has
        /// no such condition.
        /// </summary>
        [JsonPropertyName("bizCode")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? BizCode { get; set; }

        [JsonPropertyName("extraParam")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Dictionary<string, object>? ExtraParam { get; set; }
    }

    /// <summary>
    /// Start and end both use PATCH with the recordUid in the path, and neither declares body
    /// fields of its own.
    /// </summary>
    private class GarvifenStartClassroomRequest : GarvifenRequest<GarvifenStartClassroomResult>
    {
        public GarvifenStartClassroomRequest(string recordUid, bool isTestClass) : base($"/api/analyse/course/{recordUid}/start", isTestClass)
        {
            Method = HttpMethod.Patch;
        }
    }

    private class GarvifenStopClassroomRequest : GarvifenRequest<GarvifenStopClassroomResult>
    {
        public GarvifenStopClassroomRequest(string recordUid, bool isTestClass) : base($"/api/analyse/course/{recordUid}/end", isTestClass)
        {
            Method = HttpMethod.Patch;
        }
    }

    /// <summary>
    /// The reply data is typed as object, so its contents are not interpreted here.
    /// </summary>
    private class CheckClassReportValidityRequest : GarvifenRequest<object>
    {
        public CheckClassReportValidityRequest(string recordUid, bool isTestClass) : base($"/api/analyse/course/check/effective/{recordUid}", isTestClass)
        {
            Method = HttpMethod.Get;
        }
    }

    /// <summary>
    /// The reply data is read straight into GarvifenClassroomHealthInfo, whose Health flag
    /// CheckClassroomHealthAsync checks.
    /// </summary>
    private class GarvifenCheckClassroomHealthRequest : GarvifenRequest<GarvifenClassroomHealthInfo>
    {
        public GarvifenCheckClassroomHealthRequest(string recordUid, bool isTestClass) : base($"/api/analyse/course/{recordUid}/healthCheck", isTestClass)
        {
            Method = HttpMethod.Get;
        }
    }

    /// <summary>
    /// Always built with the test flag false, so the check header is never sent.
    /// </summary>
    internal class GetSplitDiscoveryServiceRequest : GarvifenRequest<List<DnsServiceInfo>>
    {
        public GetSplitDiscoveryServiceRequest() : base("/api/analyse/service/discovery", false)
        {
            Method = HttpMethod.Get;
        }
    }
}
