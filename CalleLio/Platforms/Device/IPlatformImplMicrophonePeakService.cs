/*
 * Contract for disposable microphone capture that raises data events between Start/Stop.
 */
using System;

namespace CalleLio.Platforms.Device;

public interface IPlatformImplMicrophonePeakService : IDisposable
{
    event EventHandler<MicrophoneDataReceivedEventArgs> DataReceived;

    void Start(string deviceId);

    void Stop();
}
