/*
 * Looks up --name flags and --name=value options, either in the process arguments read once at
 * type initialization or in an array the caller passes.
 */
using System.Text.RegularExpressions;

namespace CalleLio.Utils;

/// <summary>
/// 命令行参数解析
/// 使用内置的正则表达式匹配参数，匹配规则为 --&lt;name&gt;(=&lt;args&gt;)? 其中 &lt;name&gt; 为参数名，参数名前的 -- 可选
/// </summary>
public static class CommandLineParser
{
    private static readonly string[] CommandLineArgs;

    static CommandLineParser()
    {
        // Read once; the first element is the program path, which is matched like any other
        // argument.
        CommandLineArgs = System.Environment.GetCommandLineArgs();
    }

    public static bool TryGetArgument(string name, bool isOrdinalIgnoreCase = false)
    {
        return TryGetArgument(CommandLineArgs, name, isOrdinalIgnoreCase);
    }

    public static bool TryGetArgument(string name, out string args, bool isOrdinalIgnoreCase = false)
    {
        return TryGetArgument(CommandLineArgs, name, out args, isOrdinalIgnoreCase);
    }

    public static bool TryGetArgument(string[] commandLineArgs, string name, bool isOrdinalIgnoreCase = false)
    {
        
        // Ignoring case lowercases both the name and each argument before matching.
        if (isOrdinalIgnoreCase)
            name = name.ToLower();

        // The name goes into the pattern unescaped, so it is read as regular-expression syntax.
        // Only the start is anchored, so --debug also matches --debugger and --debug=1.
        var regex = new Regex(name.StartsWith("--")
            ? $@"^{name}"
            : $@"^--{name}");
        
        foreach (var commandLineArg in commandLineArgs)
        {
            var matchText = commandLineArg;
            if (isOrdinalIgnoreCase)
                matchText = matchText.ToLower();

            var match = regex.Match(matchText);
            if (match.Success)
                return true;
        }

        return false;
    }

    public static bool TryGetArgument(string[] commandLineArgs, string name, out string args, bool isOrdinalIgnoreCase = false)
    {
        args = string.Empty;

        if (isOrdinalIgnoreCase)
            name = name.ToLower();

        // The value must be non-empty, so --port= does not match.
        var regex = new Regex(name.StartsWith("--")
            ? $@"^{name}=(?<args>.+)$"
            : $@"^--{name}=(?<args>.+)$");

        foreach (var commandLineArg in commandLineArgs)
        {
            var matchText = commandLineArg;
            if (isOrdinalIgnoreCase)
                matchText = matchText.ToLower();

            var match = regex.Match(matchText);
            if (match.Success)
            {
                // The value is taken from the argument as given, so ignoring case keeps its case.
                args = commandLineArg.Substring(match.Groups["args"].Index, match.Groups["args"].Length);

                // Surrounding quotes are stripped repeatedly while more than two characters
                // remain. For example, ""x"" becomes x, but a bare pair of quotes is kept.
                while (args.Length > 2 && args.StartsWith("\"") && args.EndsWith("\""))
                {
                    args = args[1..^1];
                }
                return true;
            }
        }

        return false;
    }
}
