using System.Text.Json.Serialization;
using Sytazo.AutoUpdater.Udi;

namespace Sytazo.AutoUpdater.Models;

/// <summary>
/// Source-generated JSON for the UDI event bodies the updater reads and the event lists it sends.
/// </summary>
[JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
[JsonSerializable(typeof(UdiEventObject<UpdateInfo>))]
[JsonSerializable(typeof(ProgressInfo))]
[JsonSerializable(typeof(UdiEventListObject))]
public partial class AutoUpdaterJsonContext : JsonSerializerContext;
