/*
 * Holds six nullable text values for a device status view; each setter goes through SetProperty so
 * bound views refresh on change.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.Toolkit;

public class DeviceStatusControlViewModel : ObservableObject
{
    private string? _deviceId;
    public string? DeviceId
    {
        get => _deviceId;
        // SetProperty raises PropertyChanged only when the new value differs from the stored one,
        // so assigning the same value again notifies nothing.
        set => SetProperty(ref _deviceId, value);
    }

    private string? _boundDf16Msn;
    public string? BoundDf16Msn
    {
        get => _boundDf16Msn;
        set => SetProperty(ref _boundDf16Msn, value);
    }

    private string? _schoolName;
    public string? SchoolName
    {
        get => _schoolName;
        set => SetProperty(ref _schoolName, value);
    }

    private string? _schoolCode;
    public string? SchoolCode
    {
        get => _schoolCode;
        set => SetProperty(ref _schoolCode, value);
    }

    private string? _machineModel;
    public string? MachineModel
    {
        get => _machineModel;
        set => SetProperty(ref _machineModel, value);
    }

    /// <summary>
    /// Starts with a fixed non-empty default, while the other fields start null.
    /// </summary>
    private string? _developmentEnvironment = "正式环境";

    public string? DevelopmentEnvironment
    {
        get => _developmentEnvironment;
        set => SetProperty(ref _developmentEnvironment, value);
    }
}
