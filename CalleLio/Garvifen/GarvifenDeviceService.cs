/*
 * Reports this PC's device status to a remote device service and keeps the locally cached DF16
 * binding in step with the binding stored there. The base class receives a web-service
 * configuration whose host is chosen once, at construction, by Build. Each request path starts
 * with DeviceApi, which rereads the debug configuration on every call. The request methods share
 * one pattern: build a typed request, send it through WebService, report success or failure to
 * EsReporter, and return the outcome as a Response. ConfirmValidityDF16BindingInfoAsync combines
 * the query and bind calls with the local binding store in IDeviceService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Sytazo.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Version;

namespace CalleLio.Garvifen;

/// <summary>
/// Request methods pass relative paths built from DeviceApi; WebService, from the base class, sends
/// them to the host that Build chose.
/// </summary>
class GarvifenDeviceService : HttpServiceBase, IGarvifenDeviceService
{
    readonly IDeviceService _deviceService;
    readonly IPlatformImplVersionService _versionService;
    /// <summary>
    /// Read again on every DeviceApi access, so a debug change after construction can alter the
    /// path prefix while the host stays fixed.
    /// </summary>
    readonly IConfigurationService _configurationService;

    /// <summary>
    /// Build runs as the base-constructor argument, before any field is assigned, so it takes the
    /// configuration service as a parameter instead of reading the field.
    /// </summary>
    public GarvifenDeviceService(IServiceProvider serviceProvider, IDeviceService deviceService,
        IPlatformImplVersionService versionService, IConfigurationService configurationService) : base(
        Build(serviceProvider, configurationService))
    {
        _deviceService = deviceService;
        _versionService = versionService;
        _configurationService = configurationService;
        Log.Message("[服务初始化] [GarvifenDeviceService] GarvifenDevice设备信息上报服务已加载");
    }

    internal static WebServiceConfiguration Build(IServiceProvider serviceProvider, IConfigurationService configurationService)
    {
        // Default host, used unless every debug condition below holds.
        string host = "https://device-report.example";
        var debugConfig = configurationService.Debug;
        // The custom test host replaces the default only when Debug is present, the test
        // environment is on, the custom-host flag is set and the host text is non-blank; a set
        // flag with a blank host keeps the default.
        if (debugConfig is not null && debugConfig.UseTestEnvironment && debugConfig.IsUseCustomGarvifenDeviceTestHost &&
            !string.IsNullOrWhiteSpace(debugConfig.CustomGarvifenDeviceTestHost))
        {
            host = debugConfig.CustomGarvifenDeviceTestHost;
        }

        return WebServiceConfigurationBuilder.Build(serviceProvider, host);
    }

    /// <summary>
    /// Base path for every request. The "/test" suffix applies only in the test environment without
    /// a custom host (the flag unset or the host blank, as in Build). Production and custom test
    /// hosts both use "/api/device".
    /// </summary>
    protected string DeviceApi
    {
        get
        {
            var debug = _configurationService.Debug;
            if (!debug.UseTestEnvironment) return $"/api/device";

            if (!debug.IsUseCustomGarvifenDeviceTestHost || string.IsNullOrWhiteSpace(debug.CustomGarvifenDeviceTestHost))
                return $"/api/device/test";

            return $"/api/device";
        }
    }

    /// <summary>
    /// Collects device, software and firmware details and posts them along with the caller's
    /// discovery list. There is no return value: a failed response is reported to EsReporter, not
    /// passed back.
    /// </summary>
    public async Task UploadDeviceStatusInfoAsync(List<DnsServiceInfo>? localDiscoveryServiceList)
    {
        // 设备信息
        var iot = await _deviceService.GetIotServiceInfoAsync(true);
        // With the test environment on and no custom host, this gives
        // "/api/device/test/pc/upload/localService"; otherwise it gives
        // "/api/device/pc/upload/localService".
        var url = DeviceApi + "/pc/upload/localService";
        // If the IoT info is null, DeviceId and RoomInfo are sent as null, while the MAC address
        // and machine model are still filled from the device service.
        var request = new LocalDeviceStatusInfoRequest(url)
        {
            DeviceId = iot?.DeviceId,
            RoomInfo = iot?.SchoolInfo,
            MacAddress = _deviceService.GetMacFromSystem(),
            MachineModel = _deviceService.MachineModel,
            LocalDiscoveryServiceList = localDiscoveryServiceList,
            SoftwareInfoList = ToGarvifenSoftwareInfos(_versionService.SoftwareInfo),
            PcFirmwareInfoList = ToGarvifenFirmwareInfos(_versionService.PcFirmwareInfoList),
            Df15FirmwareInfoList = ToGarvifenFirmwareInfos(_versionService.Df15FirmwareInfoList),
        };
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            // The report calls are not awaited, so this method does not wait for them.
            EsReporter.ReportFlowInfoAsync("Device", "[GarvifenDevice] 上传设备信息成功", request);
        }
        else
        {
            EsReporter.ReportExceptionAsync(["Device", "GarvifenDevice"],
                "上传设备信息失败：" + response.GetErrorInfo() + ").", response.Error);
        }
    }

    /// <summary>
    /// Queries the bindings recorded for a PC device id. Success logs the unfiltered data, but only
    /// entries with DeviceType 7 are returned.
    /// </summary>
    public async Task<Response<List<GarvifenPcBoundInfo>>> GetDeviceBoundInfoAsync(string deviceId)
    {
        var request = new GarvifenGetDeviceBoundInfoRequest(DeviceApi, deviceId);
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("Device", "[GarvifenDevice] [DeviceBound] 根据pc设备id获取df设备信息列表成功", response.Data);
        }
        else
        {
            EsReporter.ReportExceptionAsync(["Device", "GarvifenDevice", "DeviceBound"],
                "根据pc设备id获取df设备信息列表失败：" + response.GetErrorInfo() + ").", response.Error);
        }

        // Example: returned entries with types 7, 3, 7 give a list of the two type-7 entries in
        // their original order. Null data stays null.
        return response.ToResponse(response.Data?.Where(x => x.DeviceType == 7).ToList());
    }

    /// <summary>
    /// Queries the PC bindings for the given DF16 serials and returns the data unfiltered;
    /// ConfirmValidityDF16BindingInfoAsync relies on each entry's PcDeviceId.
    /// </summary>
    public async Task<Response<List<GarvifenDf16BoundInfo>>> GetDf16BoundInfoAsync(List<string> msnList)
    {
        var request = new GarvifenGetDf16BoundInfoRequest(DeviceApi, msnList);
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("Device", "[GarvifenDevice] [DeviceBound] 根据df设备的msn列表获取设备与pc绑定成功", response.Data);
        }
        else
        {
            EsReporter.ReportExceptionAsync(["Device", "GarvifenDevice", "DeviceBound"],
                "根据df设备的msn列表获取设备与pc绑定失败：" + response.GetErrorInfo() + ").", response.Error);
        }

        return response.ToResponse(response.Data);
    }

    /// <summary>
    /// Posts a binding between a discovered DF16 service and a PC device id. The PC's MAC address
    /// is read from the system on each call. Only success or failure is returned.
    /// </summary>
    public async Task<Response> BindDF16Async(DnsServiceInfo df16Info, string? deviceId)
    {
        var request = new GarvifenBoundDF16InfoRequest(DeviceApi)
        {
            DeviceId = deviceId,
            Df16Info = df16Info,
            MacAddress = _deviceService.GetMacFromSystem()
        };
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("Device", "[GarvifenDevice] [DeviceBound] 绑定df16与PC的关联关系成功", null);
        }
        else
        {
            EsReporter.ReportExceptionAsync(["Device", "GarvifenDevice", "DeviceBound"],
                "绑定df16与PC的关联关系失败：" + response.GetErrorInfo() + ").", response.Error);
        }

        return response.ToResponse();
    }

    /// <summary>
    /// Posts the removal of a DF16-to-PC binding, identified by the DF16 serial and the PC device
    /// id.
    /// </summary>
    public async Task<Response> UnbindDF16InfoAsync(string df16Msn, string? deviceId)
    {
        var request = new GarvifenUnbindDF16InfoRequest(DeviceApi)
        {
            PcDeviceId = deviceId,
            Df16Msn = df16Msn
        };
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("Device", "[GarvifenDevice] [DeviceBound] 解绑df16与PC的关联关系成功", null);
        }
        else
        {
            EsReporter.ReportExceptionAsync(["Device", "GarvifenDevice", "DeviceBound"],
                "解绑df16与PC的关联关系失败：" + response.GetErrorInfo() + ").", response.Error);
        }

        return response.ToResponse();
    }

    /// <summary>
    /// Fetches the discovery services that the remote side holds for one DF16 serial.
    /// </summary>
    public async Task<Response<IList<DnsServiceInfo>>> GetCloudServiceEndPointList(string df16Msn)
    {
        var request = new GetCloudDiscoveryServiceListRequest(DeviceApi, df16Msn);
        var response = await WebService.SendAsync(request);
        if (response.Success)
        {
            EsReporter.ReportFlowInfoAsync("Device", "[GarvifenDevice] [ServiceList] 从云端获取设备列表", response.Data);
        }
        else
        {
            EsReporter.ReportExceptionAsync(["Device", "GarvifenDevice", "ServiceList"],
                "从云端获取设备列表失败：" + response.GetErrorInfo() + ").", response.Error);
        }

        return response.ToResponse(response.Data);
    }

    /// <summary>
    /// Reconciles the local DF16 binding with the remote record. With a local binding, the remote
    /// side decides whether it is kept, updated, cleared or re-sent. Without one, a remote binding
    /// is copied into local storage. A failed query leaves local state unchanged.
    /// </summary>
    public async Task ConfirmValidityDF16BindingInfoAsync(IReadOnlyList<ServiceEndPoint> discoveryItems)
    {
        var bindingInfo = _deviceService.GetDFDeviceBindingInfo();
        var associatedIotDeviceId = bindingInfo.AssociatedIotDeviceId;
        // Both ids are read before branching: the stored associated id and the current IoT id are
        // compared against remote PC ids below.
        var iotDeviceId = await _deviceService.GetIotDeviceIdAsync();
        if (bindingInfo.HasDf16Bound)
        {
            var dfResponse = await GetDf16BoundInfoAsync([bindingInfo.Df16Msn]);
            // A failed query returns early without touching local state, so a network error never
            // clears a binding.
            if (!dfResponse.Success)
            {
                EsReporter.ReportExceptionAsync(["Device", "BindingVerification"],
                    $"获取DF16绑定信息失败，无法确认设备{bindingInfo.Df16Msn}绑定信息的有效性", null);
                return;
            }

            var pcDeviceIds = dfResponse.Data?.Select(x => x.PcDeviceId).ToList();
            if (pcDeviceIds is not null && pcDeviceIds.Count > 0)
            {
                // The stored associated id is checked first, ignoring case; on a match nothing is
                // written locally.
                if (pcDeviceIds.Any(x => x?.Equals(associatedIotDeviceId, StringComparison.OrdinalIgnoreCase) == true))
                {
                    EsReporter.ReportCriticalFlowInfoAsync("Device",
                        $"[BindingVerification] 设备{bindingInfo.Df16Msn}绑定信息有效，绑定场地为{associatedIotDeviceId}", null);
                    return;
                }

                // Example: stored id "A", remote ids ["b"], current IoT id "B": the first check
                // fails, this one matches, and the local cache is rewritten to "B".
                if (pcDeviceIds.Any(x => x?.Equals(iotDeviceId, StringComparison.OrdinalIgnoreCase) == true))
                {
                    EsReporter.ReportCriticalFlowInfoAsync("Device",
                        $"[BindingVerification] 设备{bindingInfo.Df16Msn}绑定信息有效，绑定场地为{iotDeviceId}", null);
                    _deviceService.SetDFDeviceBindingInfo(bindingInfo.Df16Msn, iotDeviceId, bindingInfo.IsCloudDf16,
                        "[云端校验] 更新本地缓存的associatedIotDeviceId");
                    return;
                }

                EsReporter.ReportExceptionAsync(["Device", "BindingVerification"],
                    $"设备{bindingInfo.Df16Msn}绑定信息无效，当前场地为{iotDeviceId}", null);
                // The remote side binds the DF16 only to other PCs, so the local binding is
                // cleared, including the cloud flag.
                _deviceService.SetDFDeviceBindingInfo(null, null, false, "[云端校验] 当前绑定无效，进行解绑");
            }
            else
            {
                // The remote side has no binding for this serial. With a blank current IoT id
                // nothing happens and the local binding stays as it is.
                if (!string.IsNullOrWhiteSpace(iotDeviceId))
                {
                    // The type must equal the exact string, and the serial is compared with ==,
                    // which is case-sensitive; the first matching item is used.
                    var service = discoveryItems.FirstOrDefault(x =>
                        x.Type == "_edgeBox-df16._tcp." && x.GetMsn() == bindingInfo.Df16Msn);
                    if (service is not null)
                    {
                        var response = await BindDF16Async(service.ToDnsServiceInfo(), iotDeviceId);
                        // Local state is rewritten only after the remote bind succeeds, so a
                        // failed bind leaves the old associated id in place.
                        if (response.Success)
                        {
                            EsReporter.ReportCriticalFlowInfoAsync("Device",
                                $"[BindingVerification] 更新设备{bindingInfo.Df16Msn}绑定信息，绑定场地为{iotDeviceId}", null);
                            _deviceService.SetDFDeviceBindingInfo(bindingInfo.Df16Msn, iotDeviceId,
                                bindingInfo.IsCloudDf16, "[云端校验] 云端未存储绑定信息，与云端同步绑定信息");
                        }
                        else
                        {
                            EsReporter.ReportExceptionAsync(["Device", "BindingVerification"],
                                $"更新设备{bindingInfo.Df16Msn}绑定信息失败，当前场地为{iotDeviceId}", null);
                        }
                    }
                    else
                    {
                        EsReporter.ReportExceptionAsync(["Device", "BindingVerification"],
                            $"无法获取到设备{bindingInfo.Df16Msn}对应的服务项，暂时无法更新绑定，当前场地为{iotDeviceId}", null);
                    }
                }
            }
        }
        else
        {
            // Example: associated id blank and IoT id "X" queries "X"; associated id "Y" queries
            // "Y" whatever the IoT id is. If both are blank, no query is made.
            var currentIotDeviceId = string.IsNullOrWhiteSpace(associatedIotDeviceId) ? iotDeviceId : associatedIotDeviceId;
            if (!string.IsNullOrWhiteSpace(currentIotDeviceId))
            {
                var response = await GetDeviceBoundInfoAsync(currentIotDeviceId);
                if (response.Success)
                {
                    // Only the first type-7 entry is adopted; any others are ignored. On a failed
                    // query or an empty result, local state is left unchanged.
                    var item = response.Data?.FirstOrDefault(x => x.DeviceType == 7);
                    if (item is not null)
                    {
                        // The existing IsCloudDf16 value is carried over; only the serial and the
                        // associated id come from this step.
                        _deviceService.SetDFDeviceBindingInfo(item.DeviceMsn, currentIotDeviceId, bindingInfo.IsCloudDf16,
                            "[云端校验] 未发现本地绑定，与云端同步绑定信息");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps known component names to type codes "0", "1" and "2" by exact, case-sensitive name.
    /// Other names are dropped, and a repeated name adds a second entry. Example: names FenvaRix,
    /// Other, VelsatecService give two entries, with codes "0" and "2".
    /// </summary>
    static List<GarvifenSoftwareInfo> ToGarvifenSoftwareInfos(List<VersionInfo>? versionInfos)
    {
        if (versionInfos is null)
        {
            return [];
        }

        var softwareInfos = new List<GarvifenSoftwareInfo>();
        foreach (var versionInfo in versionInfos)
        {
            switch (versionInfo.Name)
            {
                case "FenvaRix":
                    softwareInfos.Add(new GarvifenSoftwareInfo
                    {
                        SoftwareType = "0",
                        SoftwareVersion = versionInfo.Version
                    });
                    break;
                case "ResidentSideBar":
                    softwareInfos.Add(new GarvifenSoftwareInfo
                    {
                        SoftwareType = "1",
                        SoftwareVersion = versionInfo.Version
                    });
                    break;
                case "VelsatecService":
                    softwareInfos.Add(new GarvifenSoftwareInfo
                    {
                        SoftwareType = "2",
                        SoftwareVersion = versionInfo.Version
                    });
                    break;
            }
        }

        return softwareInfos;
    }

    /// <summary>
    /// Returns null for null input, unlike ToGarvifenSoftwareInfos. Every entry is kept, in order.
    /// </summary>
    static List<GarvifenFirmwareInfo>? ToGarvifenFirmwareInfos(List<VersionInfo>? versionInfos)
    {
        if (versionInfos is null) return null;

        return versionInfos
            .Select((versionInfo) =>
                new GarvifenFirmwareInfo { Name = versionInfo.Name, Version = versionInfo.Version }).ToList();
    }

    /// <summary>
    /// POST body for the status upload. The constructor receives the full relative path, and
    /// MacAddress and MachineModel must be set in the object initializer.
    /// </summary>
    public class LocalDeviceStatusInfoRequest : HttpJsonRequest<UpdateLocalDeviceStatusInfoResponse>
    {
        public LocalDeviceStatusInfoRequest(string url) : base(url)
        {
            Method = HttpMethod.Post;
        }

        [JsonPropertyName("roomInfo")] public SchoolInfo? RoomInfo { get; set; }

        [JsonPropertyName("deviceId")] public string? DeviceId { get; set; }

        [JsonPropertyName("localDiscoveryServiceList")]
        public List<DnsServiceInfo>? LocalDiscoveryServiceList { get; set; }

        [JsonPropertyName("macAddress")] public required string MacAddress { get; set; }

        [JsonPropertyName("machineModel")] public required string MachineModel { get; set; }

        [JsonPropertyName("softwareInfoList")] public List<GarvifenSoftwareInfo>? SoftwareInfoList { get; set; }

        [JsonPropertyName("pcFirmwareInfoList")]
        public List<GarvifenFirmwareInfo>? PcFirmwareInfoList { get; set; }

        [JsonPropertyName("df15FirmwareInfoList")]
        public List<GarvifenFirmwareInfo>? Df15FirmwareInfoList { get; set; }
    }


    #region HttpResponse

    /// <summary>
    /// Used by the upload method's failure report.
    /// </summary>
    public class UpdateLocalDeviceStatusInfoResponse : RestfulJsonResponse
    {
        public string GetErrorInfo()
        {
            // Example: status 404 with code "E1" and message "m" gives "(404-NotFound-E1) m "
            // followed by the Error text.
            return $"({(int)StatusCode}-{StatusCode}-{Code}) {Message} {Error}";
        }
    }

    #endregion

    #region 其他类型

    /// <summary>
    /// One firmware component, copied as name and version by ToGarvifenFirmwareInfos.
    /// </summary>
    internal class GarvifenFirmwareInfo
    {
        [JsonPropertyName("name")] public string? Name { get; set; }
        [JsonPropertyName("version")] public string? Version { get; set; }
    }

    /// <summary>
    /// One software component; SoftwareType holds the code chosen in ToGarvifenSoftwareInfos.
    /// </summary>
    internal class GarvifenSoftwareInfo
    {
        [JsonPropertyName("softwareType")] public string? SoftwareType { get; set; }
        [JsonPropertyName("softwareVersion")] public string? SoftwareVersion { get; set; }
    }

    /// <summary>
    /// GET request with the PC device id placed into the path as given.
    /// </summary>
    internal class GarvifenGetDeviceBoundInfoRequest : HttpJsonRequest<GarvifenGetDeviceBoundInfoResponse>
    {
        public GarvifenGetDeviceBoundInfoRequest(string deviceApi, string deviceId) : base(
            $"{deviceApi}/df16/service/query-rel/pc/{deviceId}")
        {
            Method = HttpMethod.Get;
        }
    }

    internal class GarvifenGetDeviceBoundInfoResponse : GarvifenResponse
    {
        [JsonPropertyName("data")] public List<GarvifenPcBoundInfo>? Data { get; set; }
    }

    internal class GarvifenGetDf16BoundInfoRequest : HttpJsonRequest<GarvifenGetDf16BoundInfoResponse>
    {
        /// <summary>
        /// The serials go into the query string as one comma-joined value.
        /// </summary>
        public GarvifenGetDf16BoundInfoRequest(string deviceApi, List<string> msnList) : base(
            $"{deviceApi}/df16/service/query-rel/df?msnList={GetMsnListString(msnList)}")
        {
            Method = HttpMethod.Get;
        }

        static string GetMsnListString(List<string> msnList)
        {
            // Example: ["A1","B2"] gives "A1,B2"; a single serial gives just that serial; an empty
            // list gives an empty value.
            return string.Join(",", msnList);
        }
    }

    internal class GarvifenGetDf16BoundInfoResponse : GarvifenResponse
    {
        [JsonPropertyName("data")] public List<GarvifenDf16BoundInfo>? Data { get; set; }
    }

    /// <summary>
    /// POST request binding a DF16 to a PC.
    /// </summary>
    internal class GarvifenBoundDF16InfoRequest : HttpJsonRequest<GarvifenResponse>
    {
        public GarvifenBoundDF16InfoRequest(string deviceApi) : base($"{deviceApi}/df16/service/bind/df16-pc-rel")
        {
            Method = HttpMethod.Post;
        }

        /// <summary>
        /// Required, so it must appear in the initializer, but it may be null; BindDF16Async passes
        /// its argument through unchanged.
        /// </summary>
        [JsonPropertyName("deviceId")] public required string? DeviceId { get; set; }

        [JsonPropertyName("macAddress")] public required string MacAddress { get; set; }

        [JsonPropertyName("bindDf16Info")] public required DnsServiceInfo Df16Info { get; set; }
    }

    /// <summary>
    /// POST request removing a DF16-to-PC binding; the serial is sent under the name "dfDeviceMsn".
    /// </summary>
    internal class GarvifenUnbindDF16InfoRequest : HttpJsonRequest<GarvifenResponse>
    {
        public GarvifenUnbindDF16InfoRequest(string deviceApi) : base($"{deviceApi}/df16/service/unbind/df16-pc-rel")
        {
            Method = HttpMethod.Post;
        }

        [JsonPropertyName("pcDeviceId")] public required string? PcDeviceId { get; set; }

        [JsonPropertyName("dfDeviceMsn")] public required string Df16Msn { get; set; }
    }

    /// <summary>
    /// GET request with the DF16 serial placed into the path as given.
    /// </summary>
    internal class GetCloudDiscoveryServiceListRequest : HttpJsonRequest<GetCloudDiscoveryServiceListResponse>
    {
        public GetCloudDiscoveryServiceListRequest(string deviceApi, string msn) : base(
            $"{deviceApi}/df16/service/mdns/from/{msn}")
        {
            Method = HttpMethod.Get;
        }
    }

    internal class GetCloudDiscoveryServiceListResponse : GarvifenResponse
    {
        /// <summary>
        /// Declared as IList, matching the return type of GetCloudServiceEndPointList, so the data
        /// passes through without conversion.
        /// </summary>
        [JsonPropertyName("data")] public IList<DnsServiceInfo>? Data { get; set; }
    }

    #endregion
}
