// Stand-in for dotnetCampus.Ipc (not served by NuGet): the JSON message that travels in one pipe frame.
using System.Text;
using dotnetCampus.Ipc.Pipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace dotnetCampus.Ipc.IpcRouteds.DirectRouteds;

/// <summary>
/// A request, notification or response. A request and a notification carry the route path and the
/// argument; the peer answers each with a response of the same id, carrying the result or the error.
/// </summary>
internal sealed class IpcRoutedMessage
{
    public const string RequestKind = "request";
    public const string NotifyKind = "notify";
    public const string ResponseKind = "response";

    private static readonly JsonSerializerSettings Settings = new() { DateParseHandling = DateParseHandling.None };

    [JsonProperty("kind")]
    public string Kind { get; set; } = RequestKind;

    [JsonProperty("id")]
    public long Id { get; set; }

    [JsonProperty("path")]
    public string? Path { get; set; }

    [JsonProperty("payload")]
    public JToken? Payload { get; set; }

    [JsonProperty("error")]
    public string? Error { get; set; }

    public static JToken? ToPayload(object? value) => value is null ? null : JToken.FromObject(value);

    public static T FromPayload<T>(JToken? payload) =>
        payload is null || payload.Type == JTokenType.Null ? default! : payload.ToObject<T>()!;

    public async Task WriteAsync(Stream stream, SemaphoreSlim writeLock)
    {
        var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this, Settings));
        await writeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            await IpcProvider.WriteFrameAsync(stream, body).ConfigureAwait(false);
        }
        finally
        {
            writeLock.Release();
        }
    }

    /// <summary>
    /// Reads the next message; null when the peer closed the pipe.
    /// </summary>
    public static async Task<IpcRoutedMessage?> ReadAsync(Stream stream)
    {
        var body = await IpcProvider.ReadFrameAsync(stream).ConfigureAwait(false);
        return body is null
            ? null
            : JsonConvert.DeserializeObject<IpcRoutedMessage>(Encoding.UTF8.GetString(body), Settings)
              ?? throw new InvalidDataException("An empty IPC message was received.");
    }
}
