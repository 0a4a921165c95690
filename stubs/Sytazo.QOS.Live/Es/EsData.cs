// Stand-in for the maker's Sytazo.QOS.Live.Es (not in this repo): the report records of the ES collection.
namespace Sytazo.QOS.Live.Es;

public class EsFlowData
{
    public string? Event { get; set; }

    public string? Message { get; set; }

    public string? Params { get; set; }
}

public class EsExceptionData
{
    public string? Type { get; set; }

    public string? Type2 { get; set; }

    public string? Type3 { get; set; }

    public string? Message { get; set; }

    public string? Stacktrace { get; set; }
}

public class EsEnvironmentDeviceData
{
    public List<DeviceInfo>? MicList { get; set; }

    public List<DeviceInfo>? CameraList { get; set; }
}

public class EsEnvironmentVersionData
{
    public List<VersionInfo>? VersionInfos { get; set; }
}

public class DeviceInfo
{
    public string? Id { get; set; }

    public string? Name { get; set; }
}

public class VersionInfo
{
    public string Name { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;
}
