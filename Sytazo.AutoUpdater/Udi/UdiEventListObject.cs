using System.Collections.Immutable;
using System.Text.Json;
using Sytazo.AutoUpdater.Models;

namespace Sytazo.AutoUpdater.Udi;

/// <summary>
/// The body of a UDI event add or remove request: the event stream's id and the event paths.
/// </summary>
public class UdiEventListObject
{
    public string? Uuid { get; set; }

    public ImmutableArray<string> Events { get; set; }

    public static string ToJson(string uuid, ImmutableArray<string> events) =>
        JsonSerializer.Serialize(new UdiEventListObject { Uuid = uuid, Events = events },
            AutoUpdaterJsonContext.Default.UdiEventListObject);
}
