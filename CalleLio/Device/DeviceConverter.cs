/*
 * Turns service-discovery endpoints and platform capture data into the Garvifen, StreamMedia and
 * generic device records, and picks the preferred microphone or camera from capture lists. A
 * camera endpoint is first mapped to GarvifenCameraInfo, and the StreamMedia form is built from
 * that result rather than from the endpoint again, so both forms share one set of stream rules.
 * Microphone and camera selection in SupportDevices ranks candidates by an ordered list of names
 * or patterns, where a pattern's position outranks a device's position in the list. The converters
 * keep no state, and the pattern lists are built once at type initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CalleLio.Garvifen.Models;
using CalleLio.Environment;
using CalleLio.Logging;
using CalleLio.Platforms;
using CalleLio.Platforms.Media;
using CalleLio.ServiceDiscovery;
using CalleLio.Utils;

namespace CalleLio.Device;

internal static class DeviceConverter
{
    /// <summary>
    /// MediaAutoDetect 的 ServiceFound 识别到的摄像头服务对象，转换为交互识别的 <see cref="GarvifenCameraInfo"/> 对象。
    /// </summary>
    /// <param name="webcamItem">摄像头设备信息。</param>
    /// <returns></returns>
    public static GarvifenCameraInfo WebcamItemToGarvifenCameraInfo(ServiceEndPoint webcamItem)
    {
        // Each stream address is optional, and a null, empty or whitespace value leaves that
        // channel out. StreamList therefore holds zero, one or two entries, with index 1 for the
        // playback stream and 2 for the algorithm stream whichever is present. For example, with
        // only rtsp-alg set the list has a single entry with ChannelIndex 2.
        string? rtspStream = webcamItem.GetProperty("rtsp");
        string? rtspAlgStream = webcamItem.GetProperty("rtsp-alg");

        List<GarvifenCameraStreamInfo> streamList = new();

        if (!string.IsNullOrWhiteSpace(rtspStream))
        {
            streamList.Add(new GarvifenCameraStreamInfo
            {
                ChannelIndex = 1,
                StreamProtocol = "rtsp",
                ChannelName = "回放流",
                StreamAddress = rtspStream,
                HasAudio = true
            });
        }

        if (!string.IsNullOrWhiteSpace(rtspAlgStream))
        {
            streamList.Add(new GarvifenCameraStreamInfo
            {
                ChannelIndex = 2,
                StreamProtocol = "rtsp",
                ChannelName = "算法流",
                StreamAddress = rtspAlgStream,
                HasAudio = true
            });
        }

        // A true result places the camera at FRONT; anything else places it at BACK, and there is
        // no third location.
        bool isInnerCameraService = webcamItem.IsStudentCameraService();

        // HasStream follows the list built above, so an endpoint with neither address gives an
        // empty StreamList and HasStream false, not a null list.
        return new GarvifenCameraInfo
        {
            Id = webcamItem.GetSn(),
            Name = webcamItem.Name,
            StreamList = streamList,
            HasStream = streamList.Any(),
            Location = isInnerCameraService
                ? "FRONT"
                : "BACK"
        };
    }

    /// <summary>
    /// 转换 MediumMediaDetect 提供的设备信息数据结构为 StreamMedia 服务数据接口的返回形式
    /// </summary>
    public static StreamMediaDeviceInfo WebcamItemToStreamMediaDeviceInfo(ServiceEndPoint webcamItem)
    {
        // Reuses the Garvifen mapping so both forms select streams the same way; HasAudio and
        // HasStream are not carried into the StreamMedia record.
        GarvifenCameraInfo garvifenCameraInfo = WebcamItemToGarvifenCameraInfo(webcamItem);

        // When no serial number is found, the Id becomes "Random-" plus a 32-hex-digit GUID
        // without hyphens, made fresh on each call, so converting the same endpoint twice gives
        // two different ids.
        return new StreamMediaDeviceInfo
        {
            Id = garvifenCameraInfo.Id ?? $"Random-{Guid.NewGuid():N}",
            Name = garvifenCameraInfo.Name,
            Location = garvifenCameraInfo.Location,
            StreamList = garvifenCameraInfo.StreamList?.Select(y => new StreamMediaDeviceStreamInfo
            {
                ChannelName = y.ChannelName,
                ChannelIndex = y.ChannelIndex,
                StreamAddress = y.StreamAddress,
                StreamProtocol = y.StreamProtocol,
            }).ToList(),
        };
    }

    /// <summary>
    /// 将Media平台麦克风信息转换为Garvifen平台麦克风信息
    /// </summary>
    /// <returns></returns>
    public static GarvifenMicrophoneInfo ToGarvifenMicrophoneInfo(MediaCaptureMicrophoneInfo mediaCaptureMicrophoneInfo)
    {
        // Console marks the built-in microphone, which gets DeviceTypeCode 0; every other device
        // gets -1.
        bool isInnerMicrophone = mediaCaptureMicrophoneInfo.Console;

        var name = mediaCaptureMicrophoneInfo.Name ?? mediaCaptureMicrophoneInfo.Id ?? string.Empty;

        // The lazy prefix stops at the first opening parenthesis and the greedy group runs to the
        // last closing one, so "Microphone (USB Audio)" gives DeviceName "(USB Audio)" with the
        // parentheses kept. A name with no parenthesized part is kept whole, and Name always keeps
        // the full text.
        var regex = new Regex(@".*?(\(.*\))");
        var match = regex.Match(name);
        if (match.Success) name = match.Groups[1].Value;

        return new GarvifenMicrophoneInfo
        {
            Name = mediaCaptureMicrophoneInfo.Name ?? mediaCaptureMicrophoneInfo.Id ?? string.Empty,
            Id = mediaCaptureMicrophoneInfo.Id,
            DeviceName = name,
            DeviceTypeCode = isInnerMicrophone ? 0 : -1, // 与之前的逻辑保持一致
        };
    }

    /// <summary>
    /// Maps one to one in input order; webcamItems must be non-null.
    /// </summary>
    public static IReadOnlyList<GarvifenCameraInfo> WebcamItemsToGarvifenCameraInfos(
        IList<ServiceEndPoint> webcamItems)
    {
        return webcamItems.Select(WebcamItemToGarvifenCameraInfo).ToList();
    }

    public static IReadOnlyList<StreamMediaDeviceInfo> WebcamItemsToWebcamDeviceInfos(
        this IList<ServiceEndPoint> webcamItems)
    {
        return webcamItems.Select(WebcamItemToStreamMediaDeviceInfo).ToList();
    }


    /// <summary>
    /// 转换 MediaCaptureMicrophoneInfo 为 GarvifenMicrophoneInfo
    /// </summary>
    /// <param name="mediaCaptureMicrophoneInfos"></param>
    /// <returns></returns>
    public static IReadOnlyList<GarvifenMicrophoneInfo>? ToGarvifenMicrophoneInfos(
        this List<MediaCaptureMicrophoneInfo>? mediaCaptureMicrophoneInfos)
    {
        // A null input gives null rather than an empty list, so callers can tell missing data from
        // an empty device list.
        if (mediaCaptureMicrophoneInfos == null) return null;

        return mediaCaptureMicrophoneInfos.Select(ToGarvifenMicrophoneInfo).ToList();
    }


    /// <summary>
    /// Microphones come before cameras, each group in source order; a null list adds nothing, so a
    /// device list with neither gives an empty result.
    /// </summary>
    public static IReadOnlyList<UniversalMediaDevice> ToUniversalMediaDevices(this MediaCaptureDeviceList deviceList)
    {
        var mediaDevices = new List<UniversalMediaDevice>();
        deviceList.MicrophoneList?.ForEach(x => mediaDevices.Add(new UniversalMediaDevice
        {
            Id = x.Id,
            Name = x.Name,
            Type = UniversalMediaDeviceType.Microphone
        }));

        deviceList.CameraList?.ForEach(x => mediaDevices.Add(new UniversalMediaDevice
        {
            Id = x.Id,
            Name = x.Name,
            Type = UniversalMediaDeviceType.Camera
        }));

        return mediaDevices;
    }
    
    /// <summary>
    /// Collects every mDNS endpoint from the DF15, DF16 and NorvavanInsight groups into one flat list,
    /// keeping group order and then service, agent, proxy, cameras within each group.
    /// </summary>
    public static List<DnsServiceInfo> ToDnssdServiceItems(
        this AvailabilityServiceInfo serviceInfo)
    {
        var dnssdServiceItems = new List<DnsServiceInfo>();

        Handle(serviceInfo.DF15);
        Handle(serviceInfo.DF16);
        Handle(serviceInfo.NorvavanInsight);

        return dnssdServiceItems;

        // Only MdnsServiceEndPoint instances are emitted; other endpoint types and null entries
        // are skipped, so the result can be shorter than the number of configured services.
        void Handle(AvailabilityServiceGroup? serviceGroup)
        {
            if (serviceGroup is null) return;
            
            Add(serviceGroup.Garvifen);
            Add(serviceGroup.Agent);
            Add(serviceGroup.MediaProxy);
            AddWebcams(serviceGroup.Cameras);
            return;

            void Add(ServiceEndPoint? serviceEndPoint)
            {
                if (serviceEndPoint is null) return;
                
                if (serviceEndPoint is MdnsServiceEndPoint mdnsServiceEndPoint)
                    dnssdServiceItems.Add(mdnsServiceEndPoint.ToDnsServiceInfo());
            }

            void AddWebcams(IList<ServiceEndPoint>? serviceEndPoints)
            {
                if (serviceEndPoints is null) return;

                foreach (var serviceEndPoint in serviceEndPoints)
                    if (serviceEndPoint is MdnsServiceEndPoint mdnsServiceEndPoint)
                        dnssdServiceItems.Add(mdnsServiceEndPoint.ToDnsServiceInfo());
            }
        }
    }
}

/// <summary>麦克风设备相关的静态工具类。</summary>
public static class SupportDevices
{
    #region 常量

    /// <summary>
    /// 麦克风的链接属性
    /// </summary>
    private const string SourceLink = "Source/Sink";

    /// <summary>
    /// 麦克风的怪诞属性
    /// </summary>
    private const string BuiltInAudio = "Built-in Audio";

    /// <summary>
    /// MC15 设备
    /// </summary>
    private const string Mc15 = "MC15";

    /// <summary>
    /// Linux 麦克风设备名称
    /// </summary>
    private const string LinuxMicDevice = "MIC DEVICE";

    /// <summary>
    /// MC15 支持的麦克风设备名称模式
    /// </summary>
    public static string Mc15MicrophoneNamePattern = @".* \(.*MC15\)";

    /// <summary>
    /// AsrHid 的Id
    /// </summary>
    public static string AsrHidId { get; } = "sytazo_ASR_HID_interface";
    #endregion

    #region 字段

    /// <summary>
    /// Windows 支持的麦克风设备名称模式列表
    /// </summary>
    private static readonly List<string> WindowsMicrophoneNamePatterns =
    [
        @"Capture Input terminal \(.*Source/Sink\)",
        @"麦克风阵列 \(.*Built-in Audio\)",
        Mc15MicrophoneNamePattern,
        SourceLink,
        BuiltInAudio,
        Mc15
    ];

    /// <summary>
    /// Linux 支持的麦克风设备名称模式列表
    /// </summary>
    private static readonly List<string> LinuxMicrophoneNamePatterns =
    [
        LinuxMicDevice,
        Mc15
    ];
    #endregion

    /// <summary>
    /// 获取对应的推流的麦克风
    /// </summary>
    /// <param name="microphoneList"></param>
    /// <returns></returns>
    public static MediaCaptureMicrophoneInfo? GetPlaybackStreamMicrophoneInfo(
        List<MediaCaptureMicrophoneInfo>? microphoneList)
    {
        // 根据平台选择匹配的麦克风设备
        var microphoneNamePatterns =
            OperatingSystem.IsWindows() ? WindowsMicrophoneNamePatterns : LinuxMicrophoneNamePatterns;

        // Patterns are tried in list order and each one scans the whole list, so an earlier
        // pattern wins even over a device listed before the match. The Windows list copies
        // Mc15MicrophoneNamePattern's value when the type initializes, so later assignments to
        // that field do not change matching.
        foreach (var namePattern in microphoneNamePatterns)
        {
            // Both the name and the pattern are lowercased and used as a regular expression that
            // may match anywhere, so plain entries such as "MC15" act as case-insensitive
            // substring tests; devices with a null Name never match here.
            var matchedMicrophone = microphoneList?.FirstOrDefault(x =>
                x.Name != null && Regex.IsMatch(x.Name.ToLower(), namePattern.ToLower()));
            if (matchedMicrophone != null)
            {
                return matchedMicrophone;
            }
        }

        // 根据 ASR 的 HID，直接拿到麦克风阵列的依据
        var asrHidMicrophone = microphoneList?.FirstOrDefault(x => x.Id == AsrHidId);
        // Reached only when no pattern matched; the id must equal AsrHidId exactly, case included.
        if (asrHidMicrophone != null)
        {
            return asrHidMicrophone;
        }

        // 未匹配到特定麦克风，按优先级选择
        EsReporter.ReportFlowInfoAsync("Device", "未找到匹配的麦克风，将使用系统默认麦克风");
        // Falls back to the first Console device, then Multimedia, then Communications, then the
        // first device of any kind. The result is null only for a null or empty list, and the
        // report above is sent even then.
        return microphoneList?.FirstOrDefault(x => x.Console)
               ?? microphoneList?.FirstOrDefault(x => x.Multimedia)
               ?? microphoneList?.FirstOrDefault(x => x.Communications)
               ?? microphoneList?.FirstOrDefault()
               ?? microphoneList?.FirstOrDefault();
    }

    #region 摄像头

    /// <summary>
    /// 1080P 设备
    /// 支持的摄像头设备名称列表
    /// </summary>
    public static readonly IReadOnlyList<string> FhdCameraNames = new List<string>
    {
        "Recorded Camera",
        "Smart Camera : Recorded Camera",
        "Smart Camera",
        "Smart Camera : Smart Camera",
    };


    /// <summary>
    /// 2160P 设备
    /// 支持的摄像头设备名称列表
    /// </summary>
    public static readonly IReadOnlyList<string> FUhdCameraNames = new List<string>
    {
        "AI Camera",
        "Smart Camera : AI Camera",
    };

    /// <summary>
    /// 获取对应的摄像头信息
    /// </summary>
    /// <param name="cameraInfos"></param>
    /// <param name="isFUhd"></param>
    /// <returns></returns>
    public static MediaCaptureCameraInfo? GetMatchCameraInfo(IList<MediaCaptureCameraInfo> cameraInfos,
        bool isFUhd)
    {
        // Names are tried in list order, so for 1080P "Recorded Camera" is preferred over "Smart
        // Camera" when both are present; cameraInfos must be non-null.
        foreach (var name in isFUhd ? FUhdCameraNames : FhdCameraNames)
        {
            // This is a whole-name comparison that ignores case, not a pattern match, so "Smart
            // Camera 2" does not match "Smart Camera".
            var cameraInfo = cameraInfos.FirstOrDefault(x => x.Name != null
                                                             && x.Name.ToLower().Equals(name.ToLower()));
            if (cameraInfo != null)
            {
                return cameraInfo;
            }
        }

        return null;
    }
    #endregion
}
