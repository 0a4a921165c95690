// Stand-in for the maker's update SDK Sytazo.NorvavanUpdate3SDK (not in this repo): how an update is installed.
namespace Sytazo.NorvavanUpdate3SDK.Context;

/// <summary>
/// How an update is installed.
/// </summary>
public enum UpdateType
{
    /// <summary>
    /// Without asking the user.
    /// </summary>
    Silent,
}
