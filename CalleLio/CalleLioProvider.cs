/*
 * Finishes start-up on a built service provider. It hooks console output into the static log, sets
 * up the remote reporter with the app code, a source type and the machine's MAC address, and logs
 * any exception that reaches the app domain unhandled. The public entry point runs these steps in
 * that order and returns the same provider for chaining. It resolves the context and the device
 * service, so AddCalleLio's registrations must already be in the provider.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using CalleLio.Context;
using CalleLio.Device;
using CalleLio.Logging;

namespace CalleLio;

/// <summary>
/// Velsatec Ai 服务提供者
/// </summary>
public static class CalleLioProvider
{
    /// <summary>
    /// 初始化 Velsatec 服务
    /// </summary>
    /// <param name="serviceProvider"></param>
    public static IServiceProvider InitializeVelsatecAiBaseService(this IServiceProvider serviceProvider)
    {
        serviceProvider.InitializeConsoleLogger()
            .InitializeEsReporter();
        
        // Both this handler and the log forwarding are attached with +=, so calling the entry
        // point twice would log each event and each unhandled exception twice.
        DealUnhandledException();
        
        return serviceProvider;
    }

    /// <summary>
    /// 初始化控制台日志输出
    /// </summary>
    /// <param name="serviceProvider"></param>
    private static IServiceProvider InitializeConsoleLogger(this IServiceProvider serviceProvider)
    {
        // Each entry is written on one line with scopes and a millisecond timestamp, for example
        // [14:05:09:123] followed by the message.
        using var factory = LoggerFactory.Create(builder => builder.AddSimpleConsole(options =>
        {
            options.IncludeScopes = true;
            options.SingleLine = true;
            options.TimestampFormat = "[HH:mm:ss:fff] ";
        }));
        var logger = factory.CreateLogger<string>();
        
        // Each event raised by the static log is forwarded to the console logger with its own
        // level and message.
        Log.LogEvent += (_, args) => logger.Log(args.Level, args.Message);
        Log.Message($"[Debug] 已开启控制台日志输出");
        return serviceProvider;
    }

    private static IServiceProvider InitializeEsReporter(this IServiceProvider serviceProvider)
    {
        var context = serviceProvider.GetRequiredService<ICalleLioContext>();
        var deviceService = serviceProvider.GetRequiredService<IDeviceService>();

        // The source type from the reporter context is used as is on adapted devices. On any other
        // device "-light" is appended, so a source type S is reported as S-light.
        var esSourceType = context.ReporterContext.EsSourceType;
        if (!deviceService.IsAdaptedDevice)
        {
            esSourceType += "-light";
        }
        
        EsReporter.Initialize(context.AppCode, esSourceType, deviceService.GetMacFromSystem());

        return serviceProvider;
    }

    /// <summary>
    /// 接收或报告未在应用程序代码中处理的异常。
    /// </summary>
    private static void DealUnhandledException()
    {
        // ExceptionObject is typed as object and need not be an Exception. Both branches log its
        // text form, and only the Exception case passes the exception itself along.
        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            var logMsg = $"AppDomain.CurrentDomain.UnhandledException: {e.ExceptionObject} ";
            if (e.ExceptionObject is Exception ex)
            {
                Log.Error($"[ReportType.UnhandledException] " + logMsg, ex);
            }
            else
            {
                Log.Error($"[ReportType.UnhandledException] " + logMsg);
            }
        };
    }
}
