/*
 * Runs once at host start: it refreshes device information from the process command line,
 * optionally restores an interrupted classroom recording, and then initializes the sidebar IPC
 * service. ExecuteAsync has no await and returns a task that is already complete, so all of this
 * runs synchronously while the host starts the background service, and the worker does nothing
 * afterwards. Any recovery attempt happens before the IPC service is initialized.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FenvaRix.Initial;
using FenvaRix.Services;
using Microsoft.Extensions.Hosting;
using CalleLio.Classroom;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.Utils;

namespace FenvaRix.Workers
{
    /// <summary>
    /// 侧边栏代理 Worker
    /// 处理侧边栏IPC服务及容灾恢复
    /// </summary>
    class SidebarAgencyWorker : BackgroundService
    {
        private readonly IDeviceService deviceService;
        private readonly ISidebarIpcService sidebarIpcService;
        private readonly IAiClassroomService classroomService;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="deviceService">设备服务</param>
        /// <param name="sidebarIpcService">侧边栏IPC服务</param>
        /// <param name="classroomService">课堂服务</param>
        public SidebarAgencyWorker(
            IDeviceService deviceService, ISidebarIpcService sidebarIpcService, IAiClassroomService classroomService)
        {
            this.deviceService = deviceService;
            this.sidebarIpcService = sidebarIpcService;
            this.classroomService = classroomService;
            Log.Message("[Worker初始化] [SidebarAgencyWorker] SidebarAgency后台服务已加载");
        }

        /// <summary>
        /// 后台服务执行逻辑
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Log.Message("[Worker] [SidebarAgencyWorker] 开始执行");

            // 检查启动参数更新设备信息
            this.deviceService.UpdateDeviceInfoFromCommandLines(Environment.GetCommandLineArgs());

            // 容灾恢复
            if (CommandLineParser.TryGetArgument(StartupManager.HostRecording, out var hostRecording, false))
            {
                // ToLower makes the check case-insensitive, so "True" or "TRUE" also trigger
                // recovery. Any other value skips recovery without writing a log, unlike a missing
                // argument, which reaches the else branch below.
                if (hostRecording.ToLower() == "true")
                {
                    var recoverySaveInfo = this.classroomService.GetRecoverySaveInfo();
                    // The recovery data is read once, and that same object is validated and then
                    // passed to the reporter in either branch, so each report carries the data
                    // that was judged.
                    if (this.classroomService.IsValidRecoverySaveInfo(recoverySaveInfo))
                    {
                        // 此日志被前端依赖
                        EsReporter.ReportFlowInfoAsync("Recovery", "启动时检测到容灾数据，尝试恢复", recoverySaveInfo);
                        this.classroomService.TryRestoreRecoveryClassroom(recoverySaveInfo);
                    }
                    else
                    {
                        EsReporter.ReportFlowInfoAsync("Recovery", "启动时未检测到有效的容灾数据", recoverySaveInfo);
                    }
                }
            }
            else
            {
                Log.Message("[侧边栏] 侧边栏未处于录制状态，无需容灾");
            }

            // 初始化侧边栏 IPC 服务
            this.sidebarIpcService.Initialize();

            return Task.CompletedTask;
        }
    }
}
