/*
 * Contract for disposable recording begin/end notifications that report success as bool.
 */
using System;
using System.Threading.Tasks;

namespace CalleLio.Platforms.Device;

public interface IPlatformImplIwbRecordingButtonService : IDisposable
{
    Task<bool> NotifyRecordBeginStateAsync();

    Task<bool> NotifyRecordEndStateAsync();
}
