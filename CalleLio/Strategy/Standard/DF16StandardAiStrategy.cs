/*
 * Picks an ASR microphone on DF16 devices, creates its stream through the media capture service
 * and builds an RTSP address from whichever local IPv4 address shares a subnet with the Garvifen
 * server host. The address is built by JointRtspUrl, which calls GetMatchingIp; that scans adapter
 * groups with TryGetSameSubnetIp, and each candidate is tested by IsInSameSubnet. When the
 * strategy config lists an sc12s camera service, local camera stream creation and the local
 * capture health check are skipped and reported as successful. The remote health check compares
 * the configured student and teacher camera services with the cameras that service discovery
 * reports for the configured server.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using CalleLio.Configuration;
using CalleLio.Device;
using CalleLio.Garvifen;
using CalleLio.Garvifen.Models;
using CalleLio.Logging;
using CalleLio.Platforms.Media;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CalleLio.Strategy.Standard
{
    /// <summary>
    /// DF16 variant of the standard strategy; only the microphone, URL, camera stream and health
    /// steps are overridden here, and the rest of the flow comes from the base class.
    /// </summary>
    internal class DF16StandardAiStrategy : DFStandardAiStrategy
    {
        public DF16StandardAiStrategy(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        public override AiStrategyType StrategyType => AiStrategyType.DF16;

        /// <summary>
        /// Ends in one of three results: no microphone found gives success with null Content; a
        /// null stream result gives CreateStreamFailed; a created stream gives success only if a
        /// non-empty RTSP address could be built.
        /// </summary>
        protected override async Task<FlowExecutionResult<MicAudioStreamConfig>> GetMicAudioStream(IDeviceService deviceService, IPlatformImplMediaCaptureService mediaCaptureService, MediaCaptureDeviceList captureDeviceList)
        {
            MediaCaptureMicrophoneInfo asrMicrophoneInfo = null;
            // The device list or its microphone list may be null; every lookup below uses
            // null-conditional access, so a null list simply means no microphone is selected.
            List<MediaCaptureMicrophoneInfo> microphoneList = captureDeviceList?.MicrophoneList;

            // 获取配置的ASR麦克风ID
            var configService = ServiceProvider.GetRequiredService<IConfigurationService>();
            var asrMicrophoneId = configService.Device.AsrMicrophoneId;

            // 优先使用配置中指定的麦克风ID
            if (!string.IsNullOrWhiteSpace(asrMicrophoneId))
            {
                // Exact Id match only; if the configured Id is absent from the list, the variable
                // stays null and the fallback lookups run.
                asrMicrophoneInfo = microphoneList?.FirstOrDefault(x => x.Id == asrMicrophoneId);
            }

            // 如果没有指定或未找到，优先查找专用ASR麦克风
            asrMicrophoneInfo ??= microphoneList?.FirstOrDefault(x => x.Id == SupportDevices.AsrHidId);
            // 回退到MC1.5麦克风
            asrMicrophoneInfo ??= microphoneList?.FirstOrDefault(x => x.Name != null && Regex.IsMatch(x.Name.ToLower(), SupportDevices.Mc15MicrophoneNamePattern.ToLower()));

            // Selection order is the configured Id, then SupportDevices.AsrHidId, then the first
            // microphone whose lowercased name matches the lowercased Mc15 pattern; at each step
            // the first hit in list order wins.
            if (asrMicrophoneInfo != null)
            {
                var param = new CreateMicrophoneStreamParam { Id = asrMicrophoneInfo.Id };
                var createStreamResult = await mediaCaptureService.CreateStreamAsync(null, param);
                if (createStreamResult != null)
                {
                    // The address is built against the local IP on the server's subnet, so it is
                    // empty when no adapter matches.
                    var rtspUrl = JointRtspUrl(deviceService, createStreamResult);
                    bool success = !string.IsNullOrWhiteSpace(rtspUrl);
                    if (success)
                    {
                        // Stream info is recorded as a local, non-forwarded stream on channel 2,
                        // and only when an address was actually built.
                        RecordLocalMicrophoneInfo(asrMicrophoneInfo, new StreamMediaDeviceStreamInfo
                        {
                            IsForwarded = false,
                            ChannelIndex = 2,
                            ChannelName = "算法流",
                            StreamProtocol = "rtsp",
                            StreamAddress = rtspUrl
                        });
                    }
                    // With an empty address the result fails with GetIpAddressFailed, yet Content
                    // is still filled in and carries the empty address.
                    return new FlowExecutionResult<MicAudioStreamConfig>()
                    {
                        Success = success,
                        ErrorCode = success ? ErrorCodes.Success : ErrorCodes.GetIpAddressFailed,
                        Content = new MicAudioStreamConfig
                        {
                            StreamProtocol = "rtsp",
                            StreamAddress = rtspUrl
                        },
                    };
                }
                else
                {
                    EsReporter.ReportExceptionAsync(new[] { "Strategy", "MediaCapture", "ASRStream" }, "从媒体服务中创建ASR音频流失败", null);
                    return new FlowExecutionResult<MicAudioStreamConfig>()
                    {
                        Success = false,
                        Message = "从媒体服务中创建ASR音频流失败",
                        ErrorCode = ErrorCodes.CreateStreamFailed
                    };
                }
            }
            else
            {
                // A missing ASR microphone is not treated as an error; callers get success with
                // null Content.
                return new FlowExecutionResult<MicAudioStreamConfig>()
                {
                    Success = true,
                    Content = null,
                    ErrorCode = ErrorCodes.Success,
                    Message = "未找到ASR音频设备，不处理"
                };
            }
        }

        protected override string JointRtspUrl(IDeviceService deviceService, CreateStreamResult data)
        {
            // An empty IP makes the whole URL empty, which GetMicAudioStream reads as failure.
            var serverIp = GetMatchingIp(deviceService);
            if (string.IsNullOrWhiteSpace(serverIp))
            {
                return string.Empty;
            }
            var protocol = data.EnableSSL ? "rtsps" : "rtsp";
            return $"{protocol}://{data.User}:{data.Password}@{serverIp}:{data.Port}{data.Url}";
        }

        private string GetMatchingIp(IDeviceService deviceService)
        {
            // If the host info or its address is null, parsing fails in TryGetSameSubnetIp, all
            // three passes return false, and the result is an empty string.
            var df16Ip = GarvifenServer?.HostInfo?.Address;
            var localAdapters = deviceService.GetCompatibleAdapters();
            // Ethernet is tried first, so a wired address wins when both wired and wireless
            // adapters sit on the server's subnet.
            var ethernetAdapters = localAdapters.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
            // 同子网检测(以太网)
            if (TryGetSameSubnetIp(deviceService, df16Ip, ethernetAdapters, out var matchingIp))
            {
                EsReporter.ReportFlowInfoAsync("Device", "获取到匹配的以太网适配器地址", matchingIp);
                return matchingIp;
            }
            // Wireless is the second pass; a final pass over every compatible adapter, whatever
            // its type, runs only after both typed passes fail.
            var wirelessAdapters = localAdapters.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
            // 同子网检测(无线)
            if (TryGetSameSubnetIp(deviceService, df16Ip, wirelessAdapters, out matchingIp))
            {
                EsReporter.ReportFlowInfoAsync("Device", "获取到匹配的无线适配器地址", matchingIp);
                return matchingIp;
            }
            // 如果没有匹配的以太网和无线适配器，尝试匹配任何适配器
            if (TryGetSameSubnetIp(deviceService, df16Ip, localAdapters, out matchingIp))
            {
                EsReporter.ReportFlowInfoAsync("Device", "获取到匹配的适配器地址", matchingIp);
                return matchingIp;
            }
            // 没匹配到，就不展示
            EsReporter.ReportFlowInfoAsync("Device", "未获取到匹配的适配器地址", null);
            return string.Empty;
        }

        private bool TryGetSameSubnetIp(IDeviceService deviceService, string df16Ip, IEnumerable<NetworkInterface> adapters, out string ip)
        {
            // ip starts out empty so that every false return leaves it empty.
            ip = string.Empty;
            // A null or unparseable server address returns false before any adapter is scanned.
            IPAddress.TryParse(df16Ip, out var df16IpAddress);
            if (df16IpAddress == null) return false;
            foreach (var adapter in adapters)
            {
                // Each pair from GetIPv4Address is used as address (Key) and mask (Value); the
                // filter is lazy and is evaluated by Any and again by First.
                var matchingAddresses = deviceService.GetIPv4Address(adapter).Where(address => IsInSameSubnet(df16IpAddress, address.Key, address.Value));
                if (matchingAddresses != null && matchingAddresses.Any())
                {
                    // The first matching address of the first matching adapter, in enumeration
                    // order, is returned.
                    ip = matchingAddresses.First().Key.ToString();
                    return true;
                }
            }
            return false;
        }

        private static bool IsInSameSubnet(IPAddress ipAddress1, IPAddress ipAddress2, IPAddress iPv4Mask)
        {
            IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
            {
                byte[] addressBytes = address.GetAddressBytes();
                byte[] maskBytes = subnetMask.GetAddressBytes();

                // Mixing address families, such as an IPv6 server address with an IPv4 mask, gives
                // byte arrays of 16 and 4 bytes and throws here; the catch below turns that into a
                // mismatch.
                if (addressBytes.Length != maskBytes.Length)
                {
                    throw new ArgumentException("Length of IP address and subnet mask do not match.");
                }

                byte[] networkBytes = new byte[addressBytes.Length];
                for (int i = 0; i < networkBytes.Length; i++)
                {
                    // Bytewise AND: 20 & 255 = 20 keeps the host byte, while 20 & 0 = 0 clears it.
                    networkBytes[i] = (byte)(addressBytes[i] & maskBytes[i]);
                }

                return new IPAddress(networkBytes);
            }

            try
            {
                var networkAddress1 = GetNetworkAddress(ipAddress1, iPv4Mask);
                var networkAddress2 = GetNetworkAddress(ipAddress2, iPv4Mask);

                if (networkAddress1.Equals(networkAddress2))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Every exception is logged and counted as a mismatch, so the caller simply moves
                // on to the next address or adapter.
                Log.Error("[Device] [IP地址] 比较IP地址是否在同一子网时出现异常", ex);
                return false;
            }
        }

        /// <summary>
        /// 检测是否存在 sc12s 摄像头设备
        /// DF16 设备存在摄像头设备驱动写入异常，导致和 sc12s 摄像头驱动冲突，导致 sc12s Ai 服务链接 DF16 摄像头画面（DF16版本写死设备名称为 sc12s），导致客户机下线弹窗
        /// 这里做兼容判断，如果存在 sc12s 则不下发 rtsp url
        /// </summary>
        private bool IsSc12SCameraExist => StrategyConfig?.Webcams?.Any(x => x.IsCameraService() && x.Name.Contains("sc12s", StringComparison.OrdinalIgnoreCase)) == true;

        /// <summary>
        /// When an sc12s camera service is configured, returns success with no Content and never
        /// calls the base implementation.
        /// </summary>
        protected override async Task<FlowExecutionResult<GarvifenCameraInfo>> GetCameraRtspStream(IDeviceService deviceService, IPlatformImplMediaCaptureService mediaCaptureService, MediaCaptureDeviceList captureDeviceList)
        {
            if (IsSc12SCameraExist)
            {
                EsReporter.ReportFlowInfoAsync("CameraStream", "DF16策略检测到SC12S，跳过本地摄像头流创建", null);
                return new FlowExecutionResult<GarvifenCameraInfo>()
                {
                    Success = true,
                    ErrorCode = ErrorCodes.Success,
                    Message = "DF16策略检测到SC12S，跳过本地摄像头流创建"
                };
            }
            return await base.GetCameraRtspStream(deviceService, mediaCaptureService, captureDeviceList);
        }

        /// <summary>
        /// With an sc12s camera configured, the device is reported healthy without inspecting the
        /// local capture devices.
        /// </summary>
        protected override async Task<GarvifenClassroomHealthInfo> CheckLocalMediaCaptureDeviceHealthAsync()
        {
            if (IsSc12SCameraExist)
            {
                return new GarvifenClassroomHealthInfo()
                {
                    Health = true,
                    Message = "DF16策略检测到SC12S，跳过本地设备健康性检测",
                };
            }
            return await base.CheckLocalMediaCaptureDeviceHealthAsync();
        }

        /// <summary>
        /// Checks run in order: initialization, configured webcams, student cameras online, teacher
        /// cameras configured, teacher cameras online; the first failure is returned.
        /// </summary>
        protected override async Task<GarvifenClassroomHealthInfo> CheckRemoteDeviceHealthAsync()
        {
            if (!Initialized || DeviceService == null || StrategyConfig == null || ServiceDiscoveryManager == null)
            {
                return new GarvifenClassroomHealthInfo { Health = false, Message = "策略未初始化", ErrorCode = ErrorCodes.AiStrategyNotInitialize };
            }
            var cameraServiceItems = StrategyConfig.Webcams;
            if (cameraServiceItems == null)
            {
                return new GarvifenClassroomHealthInfo
                {
                    Health = false,
                    ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline,
                    Message = "开课时没有外接摄像机",
                };
            }
            // Discovered cameras are fetched for the server named in the strategy config and are
            // reused for both the student and the teacher comparison.
            var df16Cameras = await ServiceDiscoveryManager.GetDF16CameraInfosAsync(StrategyConfig.GarvifenServer);
            // Every configured student camera service must match a discovered camera; with no
            // student services All passes, while a null discovery result fails as soon as any
            // student service exists.
            if (!cameraServiceItems.Where(x => x.IsStudentCameraService()).All(current => df16Cameras?.Any(camera => camera.IsSameService(current)) == true))
            {
                return new GarvifenClassroomHealthInfo
                {
                    ErrorCode = ErrorCodes.RecordingRemoteScCameraDeviceOffline,
                    Message = "外部学生机摄像头掉线",
                };
            }
            // An empty Webcams list passes the null check and the student check but stops here,
            // because at least one teacher camera service is required.
            var teacherCameraServiceItems = cameraServiceItems.Where(x => x.IsTeacherCameraService()).ToList();
            if (!teacherCameraServiceItems.Any())
            {
                return new GarvifenClassroomHealthInfo
                {
                    Health = false,
                    ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline,
                    Message = "开课时没有外接教师机",
                };
            }
            if (!teacherCameraServiceItems.All(current => df16Cameras?.Any(camera => camera.IsSameService(current)) == true))
            {
                return new GarvifenClassroomHealthInfo
                {
                    ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline,
                    Message = "外部教师机摄像头掉线",
                };
            }
            // Reached only when every configured student and teacher camera service was found
            // among the discovered cameras.
            return new GarvifenClassroomHealthInfo
            {
                Health = true,
                ErrorCode = ErrorCodes.Success,
                Message = "外部设备健康性检测通过",
            };
        }
    }
}
