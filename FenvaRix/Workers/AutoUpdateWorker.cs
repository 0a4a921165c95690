/*
 * Runs a one-shot background job that checks for and installs application updates, choosing a path
 * by operating system. On Windows it builds a production update context and asks the update
 * service for update info using the app version. When a non-empty target version comes back, it
 * requests a silent install into the current version directory and reports each step. On Linux it
 * picks an update channel key from the CPU architecture and runs the auto-updater with the
 * communication context's token on a thread-pool task, routing the updater's logging into the app
 * log. Other systems only log and finish.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Sytazo;
using Sytazo.AutoUpdater.Log;
using Sytazo.NorvavanUpdate3SDK;
using Sytazo.NorvavanUpdate3SDK.Context;
using FenvaRix.Update;
using Microsoft.Extensions.Hosting;
using CalleLio.Context;
using CalleLio.Logging;
using CalleLio.Version;
using ObservationUpdateType = FenvaRix.Update.UpdateType;
using NorvavanUpdateType = Sytazo.NorvavanUpdate3SDK.Context.UpdateType;
using AutoUpdaterRoot = Sytazo.AutoUpdater.AutoUpdater;

namespace FenvaRix.Workers;

internal class AutoUpdateWorker : BackgroundService
{
    /// <summary>
    /// Static, so every worker instance in the process shares this one single-slot semaphore.
    /// </summary>
    private static readonly SemaphoreSlim _semaphoreSlim = new(1);
    private readonly IAppInfo _udiAppInfo;
    private readonly ICalleLioContext _context;
    private readonly IPlatformImplVersionService _versionService;

    public AutoUpdateWorker(IPlatformImplVersionService versionService, ICalleLioContext context)
    {
        _context = context;
        _versionService = versionService;

        // The field is still unset when the constructor runs, so this always creates the app info
        // from the entry assembly.
        _udiAppInfo ??= new AppInfo(System.Reflection.Assembly.GetEntryAssembly());

        Log.Message("[Worker初始化] [AutoUpdateWorker] AutoUpdate后台服务已加载");
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        Log.Message("[Worker] [AutoUpdateWorker] 开始执行");
        // The catch only sees exceptions thrown before a task is returned, such as reading the
        // communication context; failures inside the returned tasks surface through those tasks
        // instead.
        try
        {
            if (OperatingSystem.IsWindows()) return CheckWindowsAutoUpdateAsync(stoppingToken);
            if (OperatingSystem.IsLinux())
            {
                var udiToken = _context.CommunicationContext.UdiToken;
                return LinuxIotOtaHelper.CheckLinuxAutoUpdateAsync(udiToken, stoppingToken);
            }

            Log.Message($"[Worker] [AutoUpdateWorker] 非支持的系统，不执行自动更新");
            return Task.CompletedTask;
        }
        catch (Exception ex)
        {
            Log.Message($"[Worker] [{nameof(AutoUpdateWorker)}] 执行异常：{ex}");
            return Task.CompletedTask;
        }
    }

    private async Task CheckWindowsAutoUpdateAsync(CancellationToken stoppingToken)
    {
        var context = UpdateContextFactory.CreateFenvaRixUpdateContext(ObservationUpdateType.Production);
        Log.Message("[Context] Create update context.", context);

        var produceName = context.ProduceName;
        var norvavanUpdate = new NorvavanUpdate3(produceName, _versionService.AppVersion, context.OtaAppKey);

        var response = await norvavanUpdate.GetUpdateInfoAsync();

        EsReporter.ReportFlowInfoAsync("Update", $"检测升级信息：{response?.Success}；{response?.Data?.Delta ?? "null"} {response?.Data?.SrcVersionCode ?? "null"} {response?.Data?.DstVersionCode ?? "null"}");

        // Proceeds only when Success is true and Data has a non-empty target version; a null
        // response, null Data, or null or empty version code returns without installing.
        if (response is not { Success: true, Data.DstVersionCode.Length: > 0 }) return;

        var dstVersionCode = response.Data.DstVersionCode;
        EsReporter.ReportFlowInfoAsync("Update", "Get new version " + dstVersionCode);

        // Waiting with the stopping token throws OperationCanceledException if the host stops
        // while another holder keeps the slot.
        await _semaphoreSlim.WaitAsync(stoppingToken);
        _semaphoreSlim.Release();
        EsReporter.ReportFlowInfoAsync("Update", "Start RequestInstall");
        // Asks for a silent install into the running version's directory; the returned code and
        // message are only reported, not acted on.
        var respond = await norvavanUpdate.RequestInstallAsync(new InstallInfo
        {
            UpdateType = NorvavanUpdateType.Silent,
            InstallPath = context.AppCurrentVersionDirectory,
        });

        EsReporter.ReportFlowInfoAsync("Update", $"Finish RequestInstall. StateCode={respond.Code};Message={respond.Message}");
    }

    [SupportedOSPlatform("linux")]
    private static class LinuxIotOtaHelper
    {
        #region 升级渠道key定义
        // 研发
        private const string X86AppDebugOtaKey = "<x64-ota-app-key>";
        private const string ArmAppDebugOtaKey = "<arm64-ota-app-key>";
        private const string LoongsonAppDebugOtaKey = "<loongarch64-ota-app-key>";
        #endregion

        public static Task CheckLinuxAutoUpdateAsync(string udiToken, CancellationToken stoppingToken)
        {
            async Task Act()
            {
                // An architecture without a channel key yields false, so no update is attempted.
                if (!TryGetOtaAppKey(out var otaAppKey)) return;

                Log.Message("[Update] [AutoUpdater] Start auto update.");
                // Set before the updater is created so its messages go to the app log.
                AutoUpdaterLogger.SetLogger(new AutoUpdaterILogger());

                using var autoUpdater = new AutoUpdaterRoot(udiToken);

                await autoUpdater.InstallAsync("com.velsatec.fenvarix", otaAppKey);
            }

            // If the token is already cancelled the body never starts; once running, the token is
            // not passed in, so shutdown does not interrupt an install.
            return Task.Run(Act, stoppingToken);
        }
        /// <summary>
        /// Maps the OS architecture to a channel key: for example, Arm64 returns the arm key and
        /// true, while 32-bit Arm or X86 fall through to an empty key and false.
        /// </summary>
        private static bool TryGetOtaAppKey(out string appKey)
        {
            // 根据系统架构应用于不同的升级渠道
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                switch (RuntimeInformation.OSArchitecture)
                {
                    case Architecture.X64:
                        appKey = X86AppDebugOtaKey;
                        return true;
                    case Architecture.Arm64:
                        appKey = ArmAppDebugOtaKey;
                        return true;
                    case Architecture.LoongArch64:
                        appKey = LoongsonAppDebugOtaKey;
                        return true;
                }
            }

            appKey = string.Empty;
            return false;
        }
    }

    /// <summary>
    /// FenvaRix AutoUpdater 日志适配器
    /// </summary>
    private class AutoUpdaterILogger : ILogger
    {
        public void Info(string message)
        {
            Log.Message($"[Update] [AutoUpdater] " + message);
        }

        /// <summary>
        /// Warnings go to Log.Error just like errors, so both appear at error level with the same
        /// prefix.
        /// </summary>
        public void Warn(string message, Exception? ex)
        {
            Log.Error($"[Update] [AutoUpdater] " + message, ex);
        }

        public void Error(string message, Exception? ex)
        {
            Log.Error($"[Update] [AutoUpdater] " + message, ex);
        }
    }
}
