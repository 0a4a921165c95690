// Stand-in for the maker's Sytazo library (not in this repo): the application's identity read from its assembly.
using System.Reflection;

namespace Sytazo;

/// <summary>
/// The application's identity.
/// </summary>
public interface IAppInfo
{
    string? Version { get; }
}

/// <summary>
/// Reads the version of an assembly: its informational version without the "+commit" suffix, else its
/// assembly version; null when there is no assembly.
/// </summary>
public class AppInfo : IAppInfo
{
    public AppInfo(Assembly? assembly)
    {
        var informational = assembly?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        Version = informational?.Split('+')[0] ?? assembly?.GetName().Version?.ToString();
    }

    public string? Version { get; }
}
