/*
 * Worker that lasts for the host's lifetime: it registers the toolkit window command, then starts
 * the platform services in a fixed order. Version initialization comes first, then the WebSocket
 * server, behaviour IPC and service discovery, and finally a device information lookup whose
 * result is reported. Services are resolved from the injected provider inside ExecuteAsync instead
 * of being injected directly. The toolkit command runs on the UI thread and keeps one launcher in
 * a field, replacing it each time it is invoked.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.Toolkit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using CalleLio.Behaviour;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Version;
using CalleLio.WebSocket;

namespace FenvaRix.Workers
{
    /// <summary>
    /// VelsatecAi后台服务 Worker
    /// 始终运行，提供IPC服务，支持Toolkit窗口启动
    /// </summary>
    class VelsatecAiBackgroundServiceWorker : BackgroundService
    {
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Most recent toolkit launcher. It is null until the command first runs and is read and
        /// written only inside the UI-thread callback.
        /// </summary>
        private ToolkitLauncher? toolkitLauncher;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="serviceProvider">服务提供程序</param>
        public VelsatecAiBackgroundServiceWorker(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
            Log.Message("[Worker初始化] [VelsatecAiBackgroundServiceWorker] VelsatecAi后台服务已加载");
        }

        /// <summary>
        /// 后台服务执行逻辑
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Log.Message("[Worker] [VelsatecAiBackgroundServiceWorker] 开始执行");
            // Assigned before the first await, so the command is usable while the version and
            // service startup below are still pending.
            UICommands.ShowToolkitWindow = new RelayCommand(this.OnShowToolkitWindow);

            // 初始化小组件需要的内容，需要先让版本状态机转移到WaitForUpdate
            var versionService = this.serviceProvider.GetRequiredService<IPlatformImplVersionService>();
            await versionService.InitializeVersionAsync();

            // 初始化WebSocket服务
            var webSocketService = this.serviceProvider.GetRequiredService<IVelsatecAiWebSocketServer>();
            webSocketService.Initialize();

            // 启动IPC行为服务
            var behaviourService = this.serviceProvider.GetRequiredService<IBehaviourIpcService>();
            behaviourService.Initialize();

            // 启动服务发现服务
            var serviceDiscoveryManager = this.serviceProvider.GetRequiredService<IServiceDiscoveryManager>();
            serviceDiscoveryManager.Initialize();

            // 获取设备信息并上报
            var deviceService = this.serviceProvider.GetRequiredService<IDeviceService>();
            var deviceInfo = await deviceService.GetIotServiceInfoAsync(false);
            EsReporter.ReportFlowInfoAsync("DEVICE", "获取到管家的设备信息", deviceInfo);
        }

        /// <summary>
        /// 显示工具窗口
        /// </summary>
        private void OnShowToolkitWindow()
        {
            App.UIThreadInvokeAsync(() =>
            {
                // Comparing with false skips both a null launcher and one that is already closed,
                // so only a window that is still open gets closed before it is replaced.
                if (this.toolkitLauncher?.IsClosed == false)
                {
                    this.toolkitLauncher?.Close();
                }

                // ActivatorUtilities builds the provider with constructor arguments resolved from
                // the service provider, so each opened window gets a fresh instance.
                var toolkitProvider = ActivatorUtilities.CreateInstance<ToolkitProvider>(this.serviceProvider);
                this.toolkitLauncher = new ToolkitLauncher(toolkitProvider);
                this.toolkitLauncher.Show();
            });
        }
    }
}
