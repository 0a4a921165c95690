/*
 * Sends requests to the CCS agent on a compute box: software activation and activation status,
 * plus the iot-client calls for current versions, update check, update start, update status and
 * reboot. Each public method builds one of the nested request types, which carry only a relative
 * URL and an HTTP method, and sends it through the base class's WebService, expecting a
 * CCSRawDataHttpJsonResponse. It then reports success or failure through EsReporter without
 * awaiting and converts the result to a CCSResponse. The host is exposed and replaced through
 * explicit interface members that forward to the base class.
 */
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;
using System;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Sytazo.Net.Http;
using CalleLio.Logging;

namespace CalleLio.Garvifen;

/// <summary>
///     CCS agent HTTP 请求服务。
/// </summary>
internal class GarvifenCCSAgentHttpService : HttpServiceWithTwoWayAuthentication, IGarvifenCCSAgentHttpService
{
    /// <summary>
    /// Holds no state of its own; the configuration goes to the base class, which owns WebService
    /// and the host.
    /// </summary>
    public GarvifenCCSAgentHttpService(WebServiceConfiguration webServiceConfiguration) : base(webServiceConfiguration)
    {
    }

    /// <summary>
    ///     激活软件服务。
    /// </summary>
    /// <param name="serviceId">服务 id 。</param>
    /// <param name="activationCode">激活码。</param>
    /// <returns>激活服务状态。</returns>
    public async Task<CCSResponse<GarvifenCCSActivationInfo>> ActivateSoftwareServiceAsync(string serviceId, string activationCode)
    {
        // serviceId is sent as SoftwareCode and activationCode as SerialCode.
        var request = new ActivateSoftwareServiceRequest()
        {
            SoftwareCode = serviceId,
            SerialCode = activationCode
        };

        // The response type matches the one bound to ActivateSoftwareServiceRequest through
        // CCSRequest.
        var response = await WebService.SendAsync<CCSRawDataHttpJsonResponse<GarvifenCCSActivationInfo>>(request);
        if (response.Success)
        {
            // None of these reports are awaited. A failure also adds an exception report that
            // includes GetErrorInfo.
            EsReporter.ReportFlowInfoAsync("WebService", $"激活服务{serviceId}状态成功。", response.Data);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"激活服务{serviceId}失败。", response.Data);
            EsReporter.ReportExceptionAsync(["WebService" ,"CCS", "ActivateService"], $"激活服务{serviceId}失败." + $"({response.GetErrorInfo()}");
        }

        return response.ToCCSResponse()!;
    }

    /// <summary>
    ///     获取软件服务的激活状态。
    /// </summary>
    /// <param name="serviceId">服务 id 。</param>
    /// <returns>服务激活状态。</returns>
    public async Task<CCSResponse<GarvifenCCSActivationInfo>> GetSoftwareServiceActivationStatusAsync(string serviceId)
    {
        var request = new GetSoftwareServiceActivationStatusRequest(serviceId);
        // The data here is a wrapper that holds both the activation info and the extend info.
        var response = await WebService.SendAsync<CCSRawDataHttpJsonResponse<GetSoftwareServiceActivationStatusData>>(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"获取服务{serviceId}的激活状态成功。", response.Data);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"获取服务{serviceId}的激活状态服务失败。", response.Data);
            EsReporter.ReportExceptionAsync(["WebService" ,"CCS", "ActivationStatus"], $"获取服务{serviceId}的激活状态服务失败." + $"({response.GetErrorInfo()}");
        }

        // Only the inner activation info is returned; the extend info is dropped, and null passes
        // through when Data is null.
        return response.ToCCSResponse<GarvifenCCSActivationInfo>(response.Data?.ActivationInfo);
    }

    /// <summary>
    ///     查询算力盒子当前应用版本。
    /// </summary>
    /// <returns>当前启用版本信息。</returns>
    public async Task<CCSResponse<object>> GetCurrentVersionsAsync()
    {
        var request = new GetCurrentVersionsRequest();
        // The payload is left untyped as object, so callers get the raw deserialized data.
        var response = await WebService.SendAsync<CCSRawDataHttpJsonResponse<object>>(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"查询算力盒子当前应用版本成功。", response.Data);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"查询算力盒子当前应用版本失败。", response.Data);
            EsReporter.ReportExceptionAsync(["WebService" ,"CCS", "iot-client", "CurrentVersions"], $"查询算力盒子当前应用版本失败." + $"({response.GetErrorInfo()}");
        }

        return response.ToCCSResponse()!;
    }

    /// <summary>
    ///     检查算力盒子应用更新。
    /// </summary>
    /// <returns></returns>
    public async Task<CCSResponse<object?>> CheckUpdateAsync()
    {
        var request = new CheckUpdateRequest();
        var response = await WebService.SendAsync<CCSRawDataHttpJsonResponse<object>>(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"检查算力盒子应用更新成功。", response.Data);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"检查算力盒子应用更新失败。", response.Data);
            EsReporter.ReportExceptionAsync(["WebService" ,"CCS", "iot-client", "CheckUpdate"], $"检查算力盒子应用更新失败." + $"({response.GetErrorInfo()}");
        }

        return response.ToCCSResponse()!;
    }

    /// <summary>
    ///     start_update：请求算力盒子开始资源升级
    /// </summary>
    /// <returns></returns>
    public async Task<CCSResponse<object?>> StartUpdateAsync(string resourceTag)
    {
        var request = new StartUpdateRequest(resourceTag);
        var response = await WebService.SendAsync<CCSRawDataHttpJsonResponse<object>>(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"请求算力盒子开始资源升级成功。", response.Data);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"请求算力盒子开始资源升级失败。", response.Data);
            EsReporter.ReportExceptionAsync(["WebService" ,"CCS", "iot-client", "StartUpdate"], $"请求算力盒子开始资源升级失败." + $"({response.GetErrorInfo()}");
        }

        return response.ToCCSResponse()!;
    }

    /// <summary>
    ///     获取当前应用更新状态
    /// </summary>
    /// <param name="resourceTag">ota资源标识，资源类型_platform</param>
    /// <returns></returns>
    public async Task<CCSResponse<object?>> CheckUpdateStatusAsync(string resourceTag)
    {
        var request = new CheckUpdateStatusRequest(resourceTag);
        var response = await WebService.SendAsync<CCSRawDataHttpJsonResponse<object>>(request);
        // Unlike the other calls, this one reports neither success nor failure.
        return response.ToCCSResponse()!;
    }

    /// <summary>
    ///     算力盒子重启
    /// </summary>
    /// <returns></returns>
    public async Task<CCSResponse<object?>> RebootAsync()
    {
        var request = new RebootRequest();
        var response = await WebService.SendAsync<CCSRawDataHttpJsonResponse<object>>(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"重启算力盒子成功。", response.Data);
        }
        else
        {
            EsReporter.ReportFlowInfoAsync("WebService", $"重启算力盒子失败。", response.Data);
            EsReporter.ReportExceptionAsync(["WebService" ,"CCS", "iot-client", "Reboot"], $"重启算力盒子失败." + $"({response.GetErrorInfo()}");
        }

        return response.ToCCSResponse()!;
    }

    /// <summary>
    /// Explicit interface members that forward to the base class's HostUri and UpdateHost, so the
    /// interface can read and move the target host.
    /// </summary>
    Uri IGarvifenCCSAgentHttpService.HostUri => HostUri;

    void IGarvifenCCSAgentHttpService.UpdateHost(Uri host) => UpdateHost(host);

    /// <summary>
    /// Binds each request to the response type CCSRawDataHttpJsonResponse&lt;TData&gt;; subclasses
    /// supply only the URL and set Method.
    /// </summary>
    internal abstract class CCSRequest<TData> : HttpJsonRequest<CCSRawDataHttpJsonResponse<TData>>
    {
        protected CCSRequest(string url) : base(url)
        {

        }
    }

    internal class ActivateSoftwareServiceRequest : CCSRequest<GarvifenCCSActivationInfo>
    {
        /// <summary>
        /// Uses the same path as the status query below, and only POST versus GET tells the two
        /// apart.
        /// </summary>
        public ActivateSoftwareServiceRequest() : base("/api/ccs/software/activation")
        {
            Method = HttpMethod.Post;
        }

        /// <summary>
        /// The JsonPropertyName attributes give the serialized names serialCode and softwareCode.
        /// </summary>
        [JsonPropertyName("serialCode")]
        public string SerialCode { get; set; } = null!;

        [JsonPropertyName("softwareCode")]
        public string SoftwareCode { get; set; } = null!;
    }

    internal class GetSoftwareServiceActivationStatusRequest : CCSRequest<GetSoftwareServiceActivationStatusData>
    {
        /// <summary>
        /// The code is appended to the query string as given. For example, a software code of abc
        /// yields /api/ccs/software/activation?softwareCode=abc.
        /// </summary>
        public GetSoftwareServiceActivationStatusRequest(string softwareCode) : base("/api/ccs/software/activation?softwareCode=" + softwareCode)
        {
            Method = HttpMethod.Get;
        }
    }

    /// <summary>
    /// Shape of the status data: softwareActivate maps to ActivationInfo and extend maps to
    /// ActivationExtendInfo.
    /// </summary>
    internal class GetSoftwareServiceActivationStatusData
    {
        [JsonPropertyName("softwareActivate")]
        public GarvifenCCSActivationInfo? ActivationInfo { get; set; }

        [JsonPropertyName("extend")]
        public GarvifenCCSActivationExtendInfo? ActivationExtendInfo { get; set; }
    }

    internal class GetCurrentVersionsRequest : CCSRequest<object>
    {
        /// <summary>
        /// The iot-client calls all go through the CCS service invoke path and use GET, including
        /// the calls that start an update or reboot the box.
        /// </summary>
        public GetCurrentVersionsRequest() : base("/api/ccs/service/invoke/iot-client/v1/ota/get_current_versions")
        {
            Method = HttpMethod.Get;
        }
    }

    internal class CheckUpdateRequest : CCSRequest<object>
    {
        public CheckUpdateRequest() : base("/api/ccs/service/invoke/iot-client/v1/ota/check_update")
        {
            Method = HttpMethod.Get;
        }
    }

    internal class StartUpdateRequest : CCSRequest<object>
    {
        /// <summary>
        /// For example, a resourceTag of x yields .../ota/start_update?resourceTag=x.
        /// </summary>
        public StartUpdateRequest(string resourceTag) : base("/api/ccs/service/invoke/iot-client/v1/ota/start_update?resourceTag=" + resourceTag)
        {
            Method = HttpMethod.Get;
        }
    }

    internal class CheckUpdateStatusRequest : CCSRequest<object>
    {
        public CheckUpdateStatusRequest(string resourceTag) : base("/api/ccs/service/invoke/iot-client/v1/ota/check_update_status?resourceTag=" + resourceTag)
        {
            Method = HttpMethod.Get;
            // Only this request adds the local_log header, with the value disable.
            this.Header.Add("local_log", "disable");
        }
    }

    internal class RebootRequest : CCSRequest<object>
    {
        public RebootRequest() : base("/api/ccs/service/invoke/iot-client/v1/ccs/device/reboot")
        {
            Method = HttpMethod.Get;
        }
    }
}
