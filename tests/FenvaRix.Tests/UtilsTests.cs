/*
 * Tests two utilities against real inputs. The first is the command-line parser's lookups of bare
 * flags and of name=value arguments. The second is the path provider's folder creation and temp
 * clearing, run in a uniquely named folder under local application data that is deleted
 * afterwards.
 */
using CalleLio.Utils;

namespace FenvaRix.Tests;

public class UtilsTests
{
    [Fact]
    public void CommandLineParser_ReadsFlagsAndValues()
    {
        // The first element stands for the program name. The other entries cover a bare flag, a
        // quoted value, an empty value and a path value.
        string[] args = ["FenvaRix", "--toolkit", "--device-type=\"IFP-75\"", "--empty=", "--log-path=/Tmp/Logs"];

        Assert.True(CommandLineParser.TryGetArgument(args, "toolkit"));
        // The name may carry a leading "--" and matches in any case only when isOrdinalIgnoreCase
        // is set.
        Assert.True(CommandLineParser.TryGetArgument(args, "--TOOLKIT", isOrdinalIgnoreCase: true));
        Assert.False(CommandLineParser.TryGetArgument(args, "service-mode"));

        Assert.True(CommandLineParser.TryGetArgument(args, "device-type", out var model));
        // The surrounding quotes of the argument are not part of the returned value.
        Assert.Equal("IFP-75", model);
        // An argument with nothing after "=" counts as not found, yet the out value is still set
        // to an empty string.
        Assert.False(CommandLineParser.TryGetArgument(args, "empty", out var empty));
        Assert.Equal(string.Empty, empty);
        // A bare flag has no value, so the value-reading overload returns false for it.
        Assert.False(CommandLineParser.TryGetArgument(args, "toolkit", out _));
        Assert.True(CommandLineParser.TryGetArgument(args, "--LOG-PATH", out var logPath, isOrdinalIgnoreCase: true));
        Assert.Equal("/Tmp/Logs", logPath);
    }

    [Fact]
    public void VelsatecAiPathProvider_MakesFoldersUnderTheDataFolderAndClearsTemp()
    {
        // The "N" format gives 32 hex digits without hyphens, so each run gets its own product
        // folder, and the final delete removes only that folder.
        var product = "Test" + Guid.NewGuid().ToString("N");
        var provider = new VelsatecAiPathProvider(product);
        var root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Velsatec", product);
        try
        {
            // Asking for a config file path also creates the Data folder, which the next line
            // checks.
            Assert.Equal(Path.Combine(root, "Data", "Configs.coin"), provider.GetConfigFilePath("Configs.coin"));
            Assert.True(Directory.Exists(Path.Combine(root, "Data")));
            Assert.True(Directory.Exists(provider.GetLogPath()));

            var temp = provider.GetTempPath();
            File.WriteAllText(Path.Combine(temp, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(temp, "sub"));
            // The temp folder itself is removed, even while it holds a file and a subfolder.
            provider.ClearTempPath();
            Assert.False(Directory.Exists(temp));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
