/*
 * Resolves per-product data, config, log and temp locations. Every getter starts again from
 * GetServerLocalDataPath, so the whole chain of folders is checked on each call.
 */
namespace CalleLio.Utils;

/// <summary>
/// Every path lives under LocalApplicationData/Velsatec/&lt;product name&gt;, and each getter
/// creates the missing folders on every call.
/// </summary>
public class VelsatecAiPathProvider
{
    private readonly string _produceName;

    public VelsatecAiPathProvider(string produceName)
    {
        _produceName = produceName;
    }
    
    public string GetServerLocalDataPath()
    {
        var localAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        var velsatecDataPath = EnsureDirectoryExisting(Path.Combine(localAppDataPath, "Velsatec"));
        return EnsureDirectoryExisting(Path.Combine(velsatecDataPath, _produceName));
    }

    public string GetConfigFilePath(string configName)
    {
        // Creates the Data folder but not the file, so the returned path may name a file that does
        // not exist yet.
        var dataFolder = EnsureDirectoryExisting(Path.Combine(GetServerLocalDataPath(), "Data"));

        return Path.Combine(dataFolder, configName);
    }

    public string GetLogPath()
    {
        return EnsureDirectoryExisting(Path.Combine(GetServerLocalDataPath(), "Log"));
    }

    public string GetTempPath()
    {
        return EnsureDirectoryExisting(Path.Combine(GetServerLocalDataPath(), "Temp"));
    }

    public void ClearTempPath()
    {
        // GetTempPath creates Temp first, then DeleteFolder removes Temp itself along with its
        // contents. The folder stays absent until a getter recreates it.
        var tempPath = GetTempPath();
        FolderExtension.DeleteFolder(tempPath);
    }

    private static string EnsureDirectoryExisting(string directory)
    {
        return FolderExtension.EnsureDirectoryExisting(directory);
    }
}
