// Stand-in for dotnetCampus.Ipc (not served by NuGet): one named-pipe endpoint that listens under its own
// name and connects to peers by theirs.
using System.Buffers.Binary;
using System.IO.Pipes;
using dotnetCampus.Ipc.Context;
using dotnetCampus.Ipc.Threading;
using dotnetCampus.Ipc.Utils.Logging;

namespace dotnetCampus.Ipc.Pipes;

/// <summary>
/// The pipe transport of one process: listens on the pipe named <c>pipeName</c> (on Linux and macOS a unix
/// socket) and connects to the pipes of peers. Messages on a pipe are frames of a 4-byte little-endian
/// length followed by the body.
/// </summary>
public class IpcProvider
{
    /// <summary>
    /// How long a connect waits for the peer's pipe to appear.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(10);

    private readonly object _scheduleLock = new();
    private Task _oneByOneTail = Task.CompletedTask;

    public IpcProvider(string pipeName, IpcConfiguration ipcConfiguration)
    {
        PipeName = pipeName;
        IpcConfiguration = ipcConfiguration;
        Logger = ipcConfiguration.IpcLoggerProvider?.Invoke(pipeName) ?? new IpcLogger(pipeName);
    }

    internal string PipeName { get; }

    internal IpcConfiguration IpcConfiguration { get; }

    internal IpcLogger Logger { get; }

    /// <summary>
    /// Creates the pipe at once (so a peer may connect as soon as this returns), then accepts peers for
    /// the life of the process and hands each connection to <paramref name="serveConnection"/>.
    /// </summary>
    internal void StartServer(Func<PipeStream, Task> serveConnection)
    {
        var server = CreateServerStream();
        Logger.Log(LogLevel.Information, $"Listening on pipe {PipeName}.");
        _ = AcceptAsync(server, serveConnection);
    }

    private async Task AcceptAsync(NamedPipeServerStream server, Func<PipeStream, Task> serveConnection)
    {
        try
        {
            while (true)
            {
                await server.WaitForConnectionAsync().ConfigureAwait(false);
                Logger.Log(LogLevel.Debug, $"A peer connected to pipe {PipeName}.");
                var connected = server;
                server = CreateServerStream();
                _ = serveConnection(connected);
            }
        }
        catch (Exception e)
        {
            server.Dispose();
            Logger.Log(LogLevel.Error, $"Pipe {PipeName} stopped accepting peers.", e);
        }
    }

    private NamedPipeServerStream CreateServerStream() => new(PipeName, PipeDirection.InOut,
        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

    /// <summary>
    /// Connects to the pipe of <paramref name="peerName"/>, waiting up to <see cref="ConnectTimeout"/> for it
    /// to appear; throws <see cref="TimeoutException"/> when it does not.
    /// </summary>
    internal async Task<PipeStream> ConnectAsync(string peerName)
    {
        var client = new NamedPipeClientStream(".", peerName, PipeDirection.InOut, PipeOptions.Asynchronous);
        try
        {
            await client.ConnectAsync((int)ConnectTimeout.TotalMilliseconds).ConfigureAwait(false);
        }
        catch
        {
            await client.DisposeAsync().ConfigureAwait(false);
            throw;
        }

        Logger.Log(LogLevel.Information, $"Connected from {PipeName} to pipe {peerName}.");
        return client;
    }

    /// <summary>
    /// Runs the handling of an incoming message as <see cref="IpcTaskScheduling"/> says.
    /// <paramref name="work"/> must not throw.
    /// </summary>
    internal void Schedule(Func<Task> work)
    {
        if (IpcConfiguration.IpcTaskScheduling == IpcTaskScheduling.LocalOneByOne)
        {
            lock (_scheduleLock)
            {
                _oneByOneTail = _oneByOneTail.ContinueWith(_ => work(), TaskScheduler.Default).Unwrap();
            }
        }
        else
        {
            _ = Task.Run(work);
        }
    }

    /// <summary>
    /// Writes one frame; callers serialise writes to the same stream.
    /// </summary>
    internal static async Task WriteFrameAsync(Stream stream, byte[] body)
    {
        var frame = new byte[4 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, body.Length);
        body.CopyTo(frame, 4);
        await stream.WriteAsync(frame).ConfigureAwait(false);
        await stream.FlushAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Reads one frame; null when the peer closed the pipe between frames.
    /// </summary>
    internal static async Task<byte[]?> ReadFrameAsync(Stream stream)
    {
        var header = new byte[4];
        if (await stream.ReadAtLeastAsync(header, header.Length, false).ConfigureAwait(false) < header.Length)
        {
            return null;
        }

        var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
        await stream.ReadExactlyAsync(body).ConfigureAwait(false);
        return body;
    }
}
