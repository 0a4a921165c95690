/*
 * Adds the platform-dependent services to a dependency injection collection, each as a singleton,
 * so one instance of each serves the whole container.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Platforms.Device;
using CalleLio.Platforms.WebSocket;
using CalleLio.Platforms.Media;
using CalleLio.Platforms.Version;
using CalleLio.Version;

namespace CalleLio.Platforms;

public static class PlatformImplServiceBuilder
{
    /// <summary>
    /// Returns the same collection so that calls can be chained. Calling it twice adds each
    /// registration again, and the later registration is the one resolved for a single service.
    /// </summary>
    public static IServiceCollection AddVelsatecAiPlatformDependentService(this IServiceCollection serviceCollection)
    {
        serviceCollection.AddSingleton<IPlatformImplVersionService, PlatformImplVersionService>();
        serviceCollection.AddSingleton<IPlatformImplIotInfoService, PlatformImplIotInfoService>();
        serviceCollection.AddSingleton<IPlatformImplMediaCaptureService, PlatformImplMediaCaptureService>();
        serviceCollection.AddSingleton<IPlatformImplWebSocketRecordService, PlatformImplWebSocketRecordService>();
        serviceCollection.AddSingleton<IPlatformImplIwbRecordingButtonService, PlatformImplIwbRecordingButtonService>();
        serviceCollection.AddSingleton<IPlatformImplMicrophonePeakService, PlatformImplMicrophonePeakService>();
        return serviceCollection;
    }
}
