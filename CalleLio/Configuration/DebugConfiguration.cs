/*
 * Debug switches kept in the configuration store. Each flag reads as false when unset, and every
 * setter writes straight through SetValue. Unlike the other sections, this one derives from the
 * plain Configuration base rather than ComplexConfiguration.
 */
using Sytazo.Configurations;

namespace CalleLio.Configuration;

public class DebugConfiguration : Sytazo.Configurations.Configuration
{
    /// <summary>
    /// Mock应用设备列表
    /// </summary>
    public bool OpenAdaptedDeviceMock
    {
        // GetBoolean gives null for a missing value, which ?? turns into false, so every switch
        // here starts off.
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    public bool UseTestEnvironment
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    public bool IsRtspsDisabled
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    public bool IsServerCertificateDisabled
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    public bool IsWssClientCertificateDisabled
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    public bool IpcDebugLogEnabled
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    public bool WsDebugLogEnabled
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    public bool MDnsDebugLogEnabled
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    /// <summary>
    /// Independent of CustomGarvifenDeviceTestHost. Turning this on does not supply a host, so
    /// readers need both values.
    /// </summary>
    public bool IsUseCustomGarvifenDeviceTestHost
    {
        get => GetBoolean() ?? false;
        set => SetValue(value);
    }

    /// <summary>
    /// No default is supplied, so this can be null when unset even if
    /// IsUseCustomGarvifenDeviceTestHost is true.
    /// </summary>
    public string CustomGarvifenDeviceTestHost
    {
        get => GetString();
        set => SetValue(value);
    }
}
