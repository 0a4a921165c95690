/*
 * Builds the application's service context: a path provider keyed by the app code clears the temp
 * directory, then supplies the config file, log and temp paths. The reporter's source type is set
 * by the running operating system, and a fixed communication token is attached.
 */
using System;
using CalleLio.Context;
using CalleLio.Utils;

namespace FenvaRix.Initial;

/// <summary>
/// 上下文工厂
/// </summary>
internal static class ContextFactory
{
    /// <summary>
    /// 创建希沃观课的服务上下文
    /// </summary>
    public static ICalleLioContext CreateFenvaRixContext()
    {
        // One code feeds both the path provider and the AppCode and ProduceName fields, so
        // changing it also moves the config, log and temp locations.
        var appCode = "FenvaRix";
        var pathProvider = new VelsatecAiPathProvider(appCode);

        //删除缓存
        pathProvider.ClearTempPath();

        // Temp is cleared before this is built, so every call empties the directory that the
        // returned TempPath names.
        return new CalleLioContext()
        {
            AppCode = appCode,
            ProduceName = appCode,
            ProduceDisplayName = "希沃课堂智能反馈系统",
            //路径上下文
            PathContext = new VelsatecAiPathContext()
            {
                ConfigFilePath = pathProvider.GetConfigFilePath("Configs.coin"),
                LogFilePath = pathProvider.GetLogPath(),
                TempPath = pathProvider.GetTempPath()
            },
            ReporterContext = new VelsatecAiReporterContext()
            {
                EsSourceType = OperatingSystem.IsWindows() ? "windows":"linux",
            },
            CommunicationContext = new VelsatecAiCommunicationContext()
            {
                UdiToken = "YOUR_UDI_TOKEN"
            }
        };
    }
}
