/*
 * Starts the desktop app. Main returns early when the update check reports true. Otherwise the
 * first instance builds a generic host with its services and hosted workers and runs the Avalonia
 * desktop lifetime, while any later instance only notifies the first through
 * SingletonProcessTransfer. The host is started inside the Avalonia platform-setup callback, so
 * the workers begin only after platform services exist, and the host's stopping event posts a
 * desktop shutdown to the UI thread. A failure from the UI run is captured, the host is stopped
 * and disposed, and then the failure is rethrown.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Avalonia.Win32;
using Sytazo.QOS.Live.Interfaces;
using FenvaRix.Account;
using FenvaRix.Avalonia;
using FenvaRix.Avalonia.Utils;
using FenvaRix.Friday;
using FenvaRix.Initial;
using FenvaRix.Services;
using FenvaRix.Workers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using CalleLio;
using CalleLio.Context;
using CalleLio.Platforms;

namespace FenvaRix;

internal class Program
{
    /// <summary>
    /// 获取应用程序启动器
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();

    /// <summary>
    /// 应用程序主入口点
    /// </summary>
    [STAThread]
    public static async Task Main(string[] args)
    {
        // When this returns true the process ends without building the host or UI, and the socket
        // and mutex cleanup below is never reached.
        if (StartupManager.CheckUpdateFix())
        {
            return;
        }

        // 首实例则启动本应用
        if (StartupManager.IsFirstInstance())
        {
            // 结束时释放 Socket / Mutex
            try
            {
                await StartAppAsync(args);
            }
            finally
            {
                StartupManager.DisposeSocket();
                StartupManager.DisposeMutex();
            }
        }
        else
        {
            // 若不是，则通知第一实例打开新窗口
            SingletonProcessTransfer transfer = new();
            // Only the notification is sent; this process then returns from Main without creating
            // a host or any window.
            await transfer.NotifyMasterWorkerAsync();
        }
    }

    /// <summary>
    /// 异步启动应用程序
    /// </summary>
    private static async Task StartAppAsync(string[] args)
    {
        // 初始化构建器
        HostApplicationBuilder builder = Host.CreateApplicationBuilder(args);
        ICalleLioContext context = ContextFactory.CreateFenvaRixContext();

        // 配置服务
        builder.Services
            .AddCalleLio(context)
            .AddVelsatecAiPlatformDependentService()
            .AddSingleton<ISidebarIpcService, SidebarIpcService>()
            .AddSingleton<IVelsatecAccountService, VelsatecAccountService>()
            .AddSingleton<IEventCollection, InfoCollection>()
            .AddSingleton<VelsatecAccountConfiguration>()
            .AddSingleton<IndependentRunnerService>();
        builder.Services
            .AddHostedService<AutoUpdateWorker>() // 注册自动更新工具
            .AddHostedService<SidebarAgencyWorker>() // 注册侧边栏代理工具
            .AddHostedService<SingletonProcessMasterWorker>() // 注册单例主进程监听工具
            .AddHostedService<VelsatecAiBackgroundServiceWorker>(); // 注册 AI 后台服务

        // 构建服务
        IHost host = builder.Build();
        // The built service provider is handed over before the UI runs, and so before host.Start
        // is called in the callback below.
        CalleLioProvider.InitializeVelsatecAiBaseService(host.Services);

        // Holds a failure from the UI run so that stopping and disposing the host in finally
        // completes before it is rethrown.
        ExceptionDispatchInfo? capturedException = null;

        try
        {
            // This call blocks until the desktop lifetime ends; with OnExplicitShutdown, closing
            // windows does not end it, only an explicit Shutdown such as the one posted when the
            // host stops.
            BuildAvaloniaApp()
                .AfterPlatformServicesSetup(appBuilder =>
                {
                    // Software rendering is chosen only when Windows 7 compatibility is needed;
                    // the options are added to the builder inside this callback.
                    if (OperatingSystemExtension.IsNeedCompatibleWin7())
                    {
                        appBuilder.With(new Win32PlatformOptions
                        {
                            RenderingMode = [Win32RenderingMode.Software]
                        });
                    }

                    // 平台服务初始化后，立即启动托管服务
                    host.Start();
                    // The host's console lifetime takes Ctrl+C and SIGTERM as a stop of the host; the stop
                    // ends the desktop lifetime, so this call returns and the host is stopped below.
                    host.Services.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping.Register(() =>
                        Dispatcher.UIThread.Post(() => ((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).Shutdown()));

                    // Runs after host.Start(), so the hosted workers are already started when
                    // the runner initializes.
                    IndependentRunnerService independentRunnerService = host.Services.GetRequiredService<IndependentRunnerService>();
                    independentRunnerService.Initialize();
                    // The first instance's own command-line arguments go through the same static
                    // method of the master worker, after the runner has been initialized.
                    SingletonProcessMasterWorker.ShowWindowForCommandLines(args);
                })
                .StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);
        }
        catch (Exception ex)
        {
            capturedException = ExceptionDispatchInfo.Capture(ex);
        }
        finally
        {
            // Stopped first, so the hosted workers stop and the lifetime's stopping events fire.
            await host.StopAsync().ConfigureAwait(false);

            // 使用异步释放
            if (host is IAsyncDisposable asyncDisposable)
            {
                // An async-disposable host is released with DisposeAsync; otherwise the
                // synchronous Dispose below is used.
                await asyncDisposable.DisposeAsync().ConfigureAwait(false);
            }
            else
            {
                host.Dispose();
            }
        }

        // Rethrows with the original stack trace once cleanup is done, and does nothing when the
        // run ended normally.
        capturedException?.Throw();
    }
}
