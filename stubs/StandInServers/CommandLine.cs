// The command line of the stand-in servers (Program.cs): each stand-in reads its own --name=value options.
namespace StandInServers;

/// <summary>
/// Reads <c>--name=value</c> options.
/// </summary>
internal static class CommandLine
{
    /// <summary>
    /// The value of the first <c>name=value</c> in <paramref name="args"/>; null when there is none.
    /// </summary>
    public static string? Option(this string[] args, string name) =>
        args.FirstOrDefault(a => a.StartsWith(name + "="))?[(name.Length + 1)..];
}
