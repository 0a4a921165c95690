// Stand-in for the maker's Sytazo.Configurations (not in this repo): the settings file behind the configuration
// sections, kept as one plain JSON object whose keys are "<Section>.<Property>".
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Sytazo.Configurations;

/// <summary>
/// A settings file. Values are read once when it is opened and the whole file is written on every change.
/// </summary>
public class ConfigurationFile
{
    private readonly string _filePath;
    private readonly JsonObject _values;
    private readonly object _locker = new();

    public ConfigurationFile(string filePath)
    {
        _filePath = filePath;
        _values = File.Exists(filePath)
            ? JsonNode.Parse(File.ReadAllText(filePath))!.AsObject()
            : new JsonObject();
    }

    /// <summary>
    /// Creates a configuration section whose values are stored under "<paramref name="section"/>.".
    /// </summary>
    public T Of<T>(string section) where T : Configuration, new()
    {
        return new T { File = this, Section = section };
    }

    internal JsonNode? Get(string key)
    {
        lock (_locker)
        {
            return _values[key]?.DeepClone();
        }
    }

    internal void Set(string key, JsonNode? value)
    {
        lock (_locker)
        {
            if (value is null)
            {
                _values.Remove(key);
            }
            else
            {
                _values[key] = value;
            }

            File.WriteAllText(_filePath, _values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
