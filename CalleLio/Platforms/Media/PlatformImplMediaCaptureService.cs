/*
 * Wraps the local media capture HTTP service for device listing, stream creation, camera firmware
 * parameters and device info reporting. Before each request it gets a client through
 * GetCaptureServiceInstance, which reads the current host from LocalServiceManager, creates the
 * client on first use with debug settings, and later moves it when the host changes. Device lists
 * are bounded by the HTTP timeout and, on timeout or failure, fall back to the last good list if
 * it is under 30 seconds old. The firmware parameter is fetched once and then served from memory
 * while it is non-blank.
 */
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using Sytazo.QOS.Live.Es;
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Configuration;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.Platforms.ServiceManager;
using CalleLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalleLio.Platforms.Media;

internal sealed class PlatformImplMediaCaptureService : IPlatformImplMediaCaptureService
{
    /// <summary>
    /// Null until the first request with a known host; afterwards the same instance is reused and
    /// re-pointed.
    /// </summary>
    private IMediaCaptureHttpService _httpService;

    private readonly IConfigurationService _configuration;

    /// <summary>
    /// Kept for the life of the service once a non-blank value has been fetched.
    /// </summary>
    private string _cameraFirmwareParam;

    /// <summary>
    /// Holds the last non-null device list and when it was stored; read only by the failure
    /// fallbacks.
    /// </summary>
    private CaptureDeviceListCache _mediaCaptureDeviceListCache;

    public PlatformImplMediaCaptureService(IConfigurationService configuration)
    {
        _configuration = configuration;
        Log.Message("[服务初始化] [PlatformImplMediaCaptureService] 媒体捕获服务已加载");
    }

    public Task<bool> GetServiceAvailabilityAsync()
    {
        return LocalServiceManager.GetMediaCaptureServiceEnabledAsync();
    }

    public async Task<MediaCaptureDeviceList> GetMediaCaptureDeviceList()
    {
        try
        {
            var serviceEnabled = await GetServiceAvailabilityAsync();
            // A disabled service returns null straight away; the cache fallback applies only to
            // timeouts and exceptions below.
            if (!serviceEnabled)
            {
                Log.Error("[MediaCapture] 创建RTSP流失败！请检查本地注册表信息是否缺失，并确认媒体采集程序是否正常运行");
                return null;
            }
            // WaitAsync throws TimeoutException after HttpTimeOut while the request itself keeps
            // running, and a late result can still update the cache.
            return await GetAndUpdateMediaCaptureDeviceAsync().WaitAsync(DateTimeHelper.HttpTimeOut);
        }
        catch (TimeoutException)
        {
            // Null when nothing was cached or the cached list is 30 seconds old or more.
            var mediaCaptureDeviceList = GetMediaCaptureDeviceListFromCache();
            if (mediaCaptureDeviceList != null)
            {
                Log.Message("[MediaCapture] 获取媒体列表超时，将尝试使用缓存", mediaCaptureDeviceList);
                return mediaCaptureDeviceList;
            }
            Log.Error("[MediaCapture] 获取媒体列表超时，并且没有可使用的缓存");
            return mediaCaptureDeviceList;
        }
        catch (Exception e)
        {
            var mediaCaptureDeviceList = GetMediaCaptureDeviceListFromCache();
            if (mediaCaptureDeviceList != null)
            {
                Log.Message("[MediaCapture] 获取媒体列表失败，出现未知异常：" + e.Message + "，将尝试使用缓存", mediaCaptureDeviceList);
                return mediaCaptureDeviceList;
            }
            Log.Error("[MediaCapture] 获取媒体列表失败，出现未知异常，并且没有可使用的缓存", e);
            return mediaCaptureDeviceList;
        }
    }

    public async Task<string> GetCameraFirmwareParamAsync()
    {
        try
        {
            // On timeout or failure the caller gets null and any stored parameter stays as it was.
            return await GetCameraFirmwareParamInternalAsync().WaitAsync(DateTimeHelper.HttpTimeOut);
        }
        catch (TimeoutException) { Log.Error("[MediaCapture] 获取摄像头固件参数超时"); }
        catch (Exception e) { Log.Error("[MediaCapture] 获取摄像头固件参数失败，出现未知异常", e); }
        return null;
    }

    private async Task<MediaCaptureDeviceList> GetAndUpdateMediaCaptureDeviceAsync()
    {
        var serviceInstance = await GetCaptureServiceInstance();
        if (serviceInstance == null)
        {
            return null;
        }
        var deviceList = await serviceInstance.GetMediaCaptureDeviceList();
        // A null list is not cached, so an earlier good list stays available to the fallback.
        if (deviceList == null)
        {
            return null;
        }
        // Only this path refreshes the cache, so every successful device list resets its 30-second
        // window.
        UpdateMediaCaptureDeviceListCache(deviceList);
        return deviceList;
    }

    public async Task<CreateStreamResult> CreateStreamAsync(CreateCameraStreamParam cameraParam, CreateMicrophoneStreamParam microphoneParam)
    {
        var enabled = await GetServiceAvailabilityAsync();
        if (!enabled)
        {
            Log.Error("[MediaCapture] 创建RTSP流失败！请检查本地注册表信息是否缺失，并确认媒体采集程序是否正常运行");
            return null;
        }
        var instance = await GetCaptureServiceInstance();
        // Null when the local service has no host; otherwise the client's result is returned as
        // is.
        return instance == null ? null : await instance.CreateStreamAsync(cameraParam, microphoneParam);
    }

    public async Task<CreateStreamResult> CreateScreenStreamAsync(CreateScreenStreamParam screenStreamParam)
    {
        var enabled = await GetServiceAvailabilityAsync();
        if (!enabled)
        {
            Log.Error("[MediaCapture] 创建屏幕流失败！请检查本地注册表信息是否缺失，并确认媒体采集程序是否正常运行");
            return null;
        }
        var instance = await GetCaptureServiceInstance();
        return instance == null ? null : await instance.CreateScreenStreamAsync(screenStreamParam);
    }

    public void ReportMediaCaptureDeviceInfoAsync(List<MediaCaptureMicrophoneInfo> microphones, List<MediaCaptureCameraInfo> cameras)
    {
        // Keeps only Id and Name of each device; a null list is passed on as null.
        EsReporter.ReportEnvironmentDeviceInfoAsync(microphones?.Select(x => new DeviceInfo { Id = x.Id, Name = x.Name }).ToList(), cameras?.Select(y => new DeviceInfo { Id = y.Id, Name = y.Name }).ToList());
    }

    private async Task<IMediaCaptureHttpService> GetCaptureServiceInstance()
    {
        var serverUri = await LocalServiceManager.GetMediaCaptureServiceHostAsync();
        if (serverUri == null)
        {
            return null;
        }
        // An existing client is reused only while it has a host; otherwise a new client replaces
        // it.
        if (_httpService?.HostUri != null)
        {
            // The compared absolute URIs differ on any change of scheme, host or port, and that
            // moves the client.
            if (serverUri.AbsoluteUri != _httpService.HostUri.AbsoluteUri)
            {
                Log.Message($"[MediaCapture] Host地址发生变化，将更新服务地址 {serverUri}， 原有地址 {_httpService.HostUri.Host}:{_httpService.HostUri.Port}");
                _httpService.UpdateHost(serverUri);
            }
            return _httpService;
        }
        var debugConfiguration = _configuration.Debug;
        // The certificate and RTSPS debug flags are read only when the client is created; changing
        // them later has no effect on the existing client.
        var requestConfig = new WebServiceConfiguration { Host = serverUri, IsServerCertificateDisabled = debugConfiguration.IsServerCertificateDisabled };
        _httpService = new PlatformImplMediaCaptureHttpService(requestConfig, debugConfiguration.IsRtspsDisabled);
        return _httpService;
    }

    private MediaCaptureDeviceList GetMediaCaptureDeviceListFromCache()
    {
        if (_mediaCaptureDeviceListCache?.DeviceList != null)
        {
            var totalSeconds = DateTime.Now.Subtract(_mediaCaptureDeviceListCache.CacheTime).TotalSeconds;
            // A list cached at 12:00:00 is returned up to 12:00:29.9; from 12:00:30 this returns
            // null.
            if (totalSeconds < 30)
            {
                return _mediaCaptureDeviceListCache.DeviceList;
            }
        }
        return null;
    }

    private void UpdateMediaCaptureDeviceListCache(MediaCaptureDeviceList deviceList)
    {
        if (_mediaCaptureDeviceListCache == null)
        {
            _mediaCaptureDeviceListCache = new CaptureDeviceListCache();
        }
        _mediaCaptureDeviceListCache.CacheTime = DateTime.Now;
        _mediaCaptureDeviceListCache.DeviceList = deviceList;
    }

    private async Task<string> GetCameraFirmwareParamInternalAsync()
    {
        // A null or whitespace answer counts as not cached, so the next call asks the service
        // again.
        if (string.IsNullOrWhiteSpace(_cameraFirmwareParam))
        {
            var serviceInstance = await GetCaptureServiceInstance();
            if (serviceInstance == null)
            {
                return null;
            }
            _cameraFirmwareParam = await serviceInstance.GetCameraFirmwareParamAsync();
            return _cameraFirmwareParam;
        }
        Log.Message("[MediaCapture] 从缓存中获取到摄像头固件参数信息成功。", _cameraFirmwareParam);
        return _cameraFirmwareParam;
    }

    /// <summary>
    /// Mutable holder that is created once and then overwritten in place on every refresh.
    /// </summary>
    private class CaptureDeviceListCache
    {
        public DateTime CacheTime { get; set; }
        public MediaCaptureDeviceList DeviceList { get; set; }
    }
}

public class MediaCaptureSpeakerInfo : MediaCaptureInfoBase
{
    [JsonPropertyName("console")]
    public bool Console { get; set; }
    [JsonPropertyName("communications")]
    public bool Communications { get; set; }
    [JsonPropertyName("multimedia")]
    public bool Multimedia { get; set; }
}
