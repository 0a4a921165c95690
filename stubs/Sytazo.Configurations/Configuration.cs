// Stand-in for the maker's Sytazo.Configurations (not in this repo): a configuration section whose properties
// read and write their value in the settings file under the property's name.
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Sytazo.Configurations;

/// <summary>
/// A section of the settings file; an unset value reads as null.
/// </summary>
public abstract class Configuration
{
    internal ConfigurationFile File { get; init; } = null!;

    internal string Section { get; init; } = string.Empty;

    protected bool? GetBoolean([CallerMemberName] string key = "") => GetJsonValue<bool?>(key);

    protected string? GetString([CallerMemberName] string key = "") => GetJsonValue<string>(key);

    protected int? GetInt32([CallerMemberName] string key = "") => GetJsonValue<int?>(key);

    protected long? GetInt64([CallerMemberName] string key = "") => GetJsonValue<long?>(key);

    /// <summary>
    /// Stores the value; null removes the setting.
    /// </summary>
    protected void SetValue<T>(T? value, [CallerMemberName] string key = "") => SetJsonValue(value, key);

    protected T? GetJsonValue<T>([CallerMemberName] string key = "")
    {
        var node = File.Get($"{Section}.{key}");
        return node is null ? default : node.Deserialize<T>();
    }

    protected void SetJsonValue<T>(T? value, [CallerMemberName] string key = "")
    {
        File.Set($"{Section}.{key}", value is null ? null : JsonSerializer.SerializeToNode(value));
    }
}

/// <summary>
/// A section whose values may be whole objects, kept as JSON in the settings file.
/// </summary>
public abstract class ComplexConfiguration : Configuration
{
}
