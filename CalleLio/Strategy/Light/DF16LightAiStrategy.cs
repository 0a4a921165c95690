/*
 * Extends the light strategy's classroom health check with a check of external cameras for
 * all-in-one large-screen devices. The base check runs first, and its failure is returned as is.
 * Only when it passes are the configured webcams compared with the DF16 camera list, which is
 * fetched through ServiceDiscoveryManager for the Garvifen server.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Device;
using CalleLio.Garvifen;
using CalleLio.Garvifen.Models;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy.Models;

namespace CalleLio.Strategy.Light;

/// <summary>
/// 大屏端轻量策略，此策略用于大屏一体化设备，如CUV-DF16产品
/// </summary>
internal class DF16LightAiStrategy : LightAiStrategyBase
{
    public DF16LightAiStrategy(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    public override AiStrategyType StrategyType => AiStrategyType.DF16Light;

    protected override async Task<GarvifenClassroomHealthInfo> CheckClassroomHealthAsync()
    {
        var healthInfo = await base.CheckClassroomHealthAsync();
        if (!healthInfo.Health)
        {
            return healthInfo;
        }
        return await CheckRemoteDeviceHealthAsync();
    }

    protected virtual async Task<GarvifenClassroomHealthInfo> CheckRemoteDeviceHealthAsync()
    {
        if (!Initialized || StrategyConfig == null || DeviceService == null || ServiceDiscoveryManager == null)
        {
            return new GarvifenClassroomHealthInfo { Health = false, Message = "策略未初始化", ErrorCode = ErrorCodes.AiStrategyNotInitialize };
        }

        var cameraServiceItems = StrategyConfig.Webcams;
        if (cameraServiceItems == null)
        {
            return new GarvifenClassroomHealthInfo { Health = false, ErrorCode = ErrorCodes.RecordingRemoteScCameraDeviceOffline, Message = "开课时没有外接摄像机" };
        }

        // A null result makes every camera below count as missing, because the null-conditional
        // yields null and "is true" then fails.
        var df16Cameras = await ServiceDiscoveryManager.GetDF16CameraInfosAsync(StrategyConfig.GarvifenServer);

        // Student cameras are checked before teacher cameras, so a setup that has neither returns
        // the student error code.
        var studentCameras = cameraServiceItems.Where(x => x.IsStudentCameraService()).ToList();
        if (!studentCameras.Any())
        {
            return new GarvifenClassroomHealthInfo { Health = false, ErrorCode = ErrorCodes.RecordingRemoteScCameraDeviceOffline, Message = "外部学生机摄像头掉线" };
        }

        // 同设备脱机，则提示设备已脱机，进入待机
        if (!studentCameras.All(current => df16Cameras?.Any(camera => camera.IsSameService(current)) is true))
        {
            // Every configured student camera needs a match by IsSameService; with two configured
            // and only one found in the DF16 list, this branch returns.
            return new GarvifenClassroomHealthInfo { Health = false, ErrorCode = ErrorCodes.RecordingRemoteScCameraDeviceOffline, Message = "外部学生机摄像头掉线" };
        }

        var teacherCameras = cameraServiceItems.Where(x => x.IsTeacherCameraService()).ToList();
        if (!teacherCameras.Any())
        {
            return new GarvifenClassroomHealthInfo { Health = false, ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline, Message = "外部教师机摄像头掉线" };
        }

        // 同设备脱机，则提示设备已脱机，进入待机
        if (!teacherCameras.All(current => df16Cameras?.Any(camera => camera.IsSameService(current)) is true))
        {
            return new GarvifenClassroomHealthInfo { Health = false, ErrorCode = ErrorCodes.RecordingRemoteTcCameraDeviceOffline, Message = "外部教师机摄像头掉线" };
        }

        // Reached only when every student and every teacher camera, with at least one of each, is
        // matched in the DF16 list.
        return new GarvifenClassroomHealthInfo { Health = true, ErrorCode = ErrorCodes.Success, Message = "外部设备健康性检测通过" };
    }
}
