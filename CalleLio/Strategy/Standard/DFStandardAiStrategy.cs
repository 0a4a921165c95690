/*
 * Builds the classroom configuration for this machine strategy from the media capture devices, the
 * configured external cameras and the device identity. It lists capture devices and reports them,
 * then checks that some camera source and a microphone exist before creating the microphone audio
 * stream and the camera stream. A failed audio stream ends the method. A failed camera stream is
 * reported and is fatal only when no external camera is configured. Machine info, microphones and
 * cameras are then merged into one successful result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleLio.Device;
using CalleLio.Garvifen.Models;
using CalleLio.Logging;
using CalleLio.Platforms.Media;
using CalleLio.Strategy.Models;

namespace CalleLio.Strategy.Standard;

/// <summary> 标准学堂(08D705D5)机型策略 </summary>
internal abstract class DFStandardAiStrategy : StandardAiStrategyBase
{
    protected DFStandardAiStrategy(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <summary> 获取教室配置的内部实现 </summary>
    /// <param name="deviceService">设备服务</param>
    /// <param name="mediaCaptureService">媒体服务</param>
    /// <param name="strategyConfig">策略配置</param>
    /// <returns>教室配置</returns>
    protected override async Task<FlowExecutionResult<GarvifenClassroomConfigDto>> GetClassroomConfigAsync(IDeviceService deviceService,
        IPlatformImplMediaCaptureService mediaCaptureService, AiStrategyConfig strategyConfig)
    {
        var deviceInfo = await mediaCaptureService.GetMediaCaptureDeviceList();
        // The device report starts before any check, so it runs even when the method later fails
        // for missing devices.
        mediaCaptureService.ReportMediaCaptureDeviceInfoAsync(deviceInfo?.MicrophoneList, deviceInfo?.CameraList);

        // External cameras come from the strategy config, so they satisfy the camera check even
        // when the device list has no camera.
        var externalCameraInfo = AiStrategyConfigHelper.GetExternalCameraInfo(strategyConfig);

        // 检查是否当前有外接摄像头或者设备列表
        if (!externalCameraInfo.Any() && deviceInfo?.CameraList?.Any() != true)
            return new FlowExecutionResult<GarvifenClassroomConfigDto>
            {
                Success = false,
                Message = "未能从设备发现服务找到可供使用的摄像头",
                ErrorCode = ErrorCodes.CameraNotExist
            };
        // 检查是否设备可用
        if (deviceInfo?.MicrophoneList?.Any() != true)
            return new FlowExecutionResult<GarvifenClassroomConfigDto>
            {
                Success = false,
                Message = "未能从设备发现服务找到可供使用的麦克风",
                ErrorCode = ErrorCodes.MicrophoneNotExist
            };

        // 获取音频流
        var micAudioStreamResult = await GetMicAudioStream(deviceService, mediaCaptureService, deviceInfo);
        // The audio stream's message and error code are passed through unchanged.
        if (!micAudioStreamResult.Success)
            return new FlowExecutionResult<GarvifenClassroomConfigDto>
            {
                Success = false,
                Message = micAudioStreamResult.Message,
                ErrorCode = micAudioStreamResult.ErrorCode
            };

        // 获取视频视频流
        var cameraRtspStreamResult = await GetCameraRtspStream(deviceService, mediaCaptureService, deviceInfo);
        if (!cameraRtspStreamResult.Success)
        {
            // The report is not awaited. A fixed text stands in when the stream result has no
            // message.
            _ = EsReporter.ReportExceptionAsync(
                [ReportLogModule.Strategy, "MediaCapture", "CameraStream"],
                cameraRtspStreamResult.Message ?? "流媒体服务异常，无法创建流服务", cameraRtspStreamResult);
            // 如果没有外接摄像头，则无法继续
            if (!externalCameraInfo.Any())
                return new FlowExecutionResult<GarvifenClassroomConfigDto>
                {
                    Success = false,
                    Message = cameraRtspStreamResult.Message,
                    ErrorCode = cameraRtspStreamResult.ErrorCode
                };
        }

        // 获取设备信息
        var iotServiceInfo = await deviceService.GetIotServiceInfoAsync(true);

        // When the IoT service info is null, DeviceId and SchoolInfo are left null rather than
        // failing.
        var machineInfo = new GarvifenMachineConfigDto
        {
            MacAddress = deviceService.GetMacFromSystem(),
            DeviceId = iotServiceInfo?.DeviceId,
            SchoolInfo = iotServiceInfo?.SchoolInfoStr,
            MachineType = new MachineTypeDto
            {
                IsSeventhMachine = deviceService.Is7GenMachine, IsVelsatecMachine = deviceService.IsVelsatecMachine,
                MachineModel = deviceService.MachineModel
            }
        };

        // deviceInfo is non-null here because the microphone check above returned on null.
        var microphoneInfos = DeviceConverter.ToGarvifenMicrophoneInfos(deviceInfo.MicrophoneList)?.ToList();

        var classroomInfo = new GarvifenClassroomConfigDto
        {
            MicrophoneInfos = microphoneInfos,
            MicAudioStreamConfig = micAudioStreamResult.Content,
            MachineConfigDto = machineInfo
        };

        // The null-coalescing assignment makes sure the list exists before AddRange. External
        // cameras go first and the stream camera is appended last, so two external cameras plus a
        // working stream give three entries.
        classroomInfo.CameraInfos ??= [];
        classroomInfo.CameraInfos.AddRange(externalCameraInfo);

        var cameraInfo = cameraRtspStreamResult.Content;
        // Content is null when the camera stream failed but external cameras let the method
        // continue.
        if (cameraInfo is not null)
        {
            classroomInfo.CameraInfos.Add(cameraInfo);
        }
        
        return new FlowExecutionResult<GarvifenClassroomConfigDto>
        {
            Success = true,
            ErrorCode = ErrorCodes.Success,
            Content = classroomInfo
        };
    }
}
