// Stand-in for the maker's update SDK Sytazo.NorvavanUpdate3SDK (not in this repo): the update source is a local
// folder, <local application data>/NorvavanUpdate3/<product>/<version>/, one subfolder per full package.
using Sytazo.NorvavanUpdate3SDK.Context;

namespace Sytazo.NorvavanUpdate3SDK;

/// <summary>
/// Checks a product's update source for a newer package and installs it.
/// </summary>
public class NorvavanUpdate3
{
    private readonly string _sourceDirectory;
    private readonly string _appVersion;

    /// <param name="produceName">the product whose packages are looked up</param>
    /// <param name="appVersion">the running version</param>
    /// <param name="appKey">the update channel; the local source has one channel, so it is not used</param>
    public NorvavanUpdate3(string produceName, string appVersion, string appKey)
    {
        _sourceDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorvavanUpdate3", produceName);
        _appVersion = appVersion;
    }

    /// <summary>
    /// The highest package version above the running one, or an empty target version when there is none.
    /// </summary>
    public Task<UpdateInfoResponse> GetUpdateInfoAsync()
    {
        var current = Version.Parse(_appVersion);
        var newest = (Directory.Exists(_sourceDirectory) ? Directory.GetDirectories(_sourceDirectory) : [])
            .Select(Path.GetFileName)
            .Select(name => Version.TryParse(name, out var version) ? version : null)
            .Where(version => version > current)
            .Max();
        return Task.FromResult(new UpdateInfoResponse
        {
            Success = true,
            Data = new UpdateInfo { SrcVersionCode = _appVersion, DstVersionCode = newest?.ToString() ?? string.Empty }
        });
    }

    /// <summary>
    /// Copies the newest package into the install folder; code 0 on success, -1 when there is no newer package.
    /// </summary>
    public async Task<InstallResponse> RequestInstallAsync(InstallInfo installInfo)
    {
        var version = (await GetUpdateInfoAsync()).Data!.DstVersionCode;
        if (version.Length == 0)
            return new InstallResponse { Code = -1, Message = "No newer package" };

        var package = Path.Combine(_sourceDirectory, version);
        foreach (var file in Directory.EnumerateFiles(package, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(installInfo.InstallPath, Path.GetRelativePath(package, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, true);
        }

        return new InstallResponse { Code = 0, Message = $"Installed {version} ({installInfo.UpdateType})" };
    }
}

/// <summary>
/// The answer of an update check.
/// </summary>
public class UpdateInfoResponse
{
    public bool Success { get; set; }

    public UpdateInfo? Data { get; set; }
}

/// <summary>
/// The running and the target version; <see cref="Delta"/> names a delta package, none for full packages.
/// </summary>
public class UpdateInfo
{
    public string? Delta { get; set; }

    public string SrcVersionCode { get; set; } = string.Empty;

    public string DstVersionCode { get; set; } = string.Empty;
}

/// <summary>
/// The answer of an install request.
/// </summary>
public class InstallResponse
{
    public int Code { get; set; }

    public string? Message { get; set; }
}
