// Stand-in for the maker's update SDK Sytazo.NorvavanUpdate3SDK (not in this repo): what an install request carries.
namespace Sytazo.NorvavanUpdate3SDK.Context;

/// <summary>
/// How and where a package is installed.
/// </summary>
public class InstallInfo
{
    public UpdateType UpdateType { get; set; }

    public string InstallPath { get; set; } = string.Empty;
}
