/*
 * Describes a discovered network service as JSON-serializable type, name, host and key/value
 * properties, and classifies endpoints by their service type and identifying properties. The
 * matching helpers read sn, msn and other properties through GetProperty. IsServiceChanged
 * combines the sn check with the derived https address to tell whether a tracked service was
 * replaced or moved. ToDnsServiceInfo turns any endpoint back into a DNS record.
 */
using System.Text.Json.Serialization;

namespace CalleLio.ServiceDiscovery;

public class ServiceEndPoint
{
    [JsonPropertyName("priority")]
    public int Priority { get; set; }

    [JsonPropertyName("type")]
    public required string Type { get; set; }

    [JsonPropertyName("name")]
    public required string Name { get; set; }

    [JsonPropertyName("hostInfo")]
    public required ServiceEndPointHostInfo HostInfo { get; set; }

    [JsonPropertyName("properties")]
    public List<ServiceEndPointProperty> Properties { get; set; } = new ();

    public string? GetProperty(string key)
    {
        // Keys compare case-sensitively and the first match wins; an absent key gives null.
        return Properties.FirstOrDefault(p => p.Key == key)?.Value;
    }

    public virtual Uri GetServiceUri()
    {
        // The address is preferred over the host name, and a zero port is left out of the URI.
        // Example: Address A with Port 8443 gives an https URI for host A on port 8443. Address
        // null, Host box1 and Port 0 give an https URI for box1 with no port.
        var hostAddress = HostInfo.Address ?? HostInfo.Host;

        if (HostInfo.Port != 0)
        {
            return new Uri($"https://{hostAddress}:{HostInfo.Port}");
        }

        return new Uri($"https://{hostAddress}");
    }
}

public static class ServiceEndPointExtension
{
    public const string DiscoverSourceKey = "discoverSource";
    public const string DiscoverSourceValue = "Registry";
    
    public static bool IsSameService(this ServiceEndPoint serviceItem1, ServiceEndPoint serviceItem2)
    {
        // Identity is the sn property alone, so two endpoints that both lack sn count as the same
        // service.
        return serviceItem1.GetSn() == serviceItem2.GetSn();
    }
    
    public static bool IsServiceChanged(this ServiceEndPoint? oldService, ServiceEndPoint? newService)
    {
        // Both null means no change, and exactly one null means a change. Otherwise a different sn
        // or a different https address, such as a new port, counts as a change, while other name
        // or property differences do not.
        if (oldService == null && newService == null)
        {
            return false;
        }

        if ((oldService == null && newService != null) || (oldService != null && newService == null))
        {
            return true;
        }

        if (oldService != null && newService != null)
        {
            if (!oldService.IsSameService(newService))
                return true;

            if (oldService.GetServiceUri().ToString() != newService.GetServiceUri().ToString())
                return true;
        }

        return false;
    }

    public static DnsServiceInfo ToDnsServiceInfo(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint is MdnsServiceEndPoint mDnsServiceEndPoint)
        {
            // An endpoint built from mDNS returns its original record, so nothing is rebuilt.
            return mDnsServiceEndPoint.DnsServiceInfo;
        }


        // For other endpoints a record is assembled in the local domain, and a zero port becomes
        // the string "0". FullName concatenates name, type and "local."; for example, Name box1
        // and Type _edgeBox._tcp. give box1._edgeBox._tcp.local.
        return new DnsServiceInfo
        {
            Name = serviceEndPoint.Name,
            Type = serviceEndPoint.Type,
            Host = serviceEndPoint.HostInfo.Host,
            Port = serviceEndPoint.HostInfo.Port.ToString(),
            Domain = "local",
            FullName = $"{serviceEndPoint.Name}.{serviceEndPoint.Type}local.",
            HostInfo = new DnsServiceHostInfo()
            {
                Host = serviceEndPoint.HostInfo.Host,
                Address = serviceEndPoint.HostInfo.Address,
            },
            Properties = serviceEndPoint.Properties.Select(p => new DnsServicePropertyInfo()
            {
                Key = p.Key,
                Value = p.Value,
            }).ToList(),
        };
    }

    public static bool IsDF15Service(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        // Service types compare exactly and case-sensitively, trailing dot included; the other
        // type checks below work the same way.
        return serviceEndPoint.Type == "_edgeBox._tcp.";
    }

    public static bool IsDF16Service(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        return serviceEndPoint.Type == "_edgeBox-df16._tcp.";
    }

    public static bool IsMatchedDF16Service(this ServiceEndPoint serviceEndPoint, string df16Msn)
    {
        if (serviceEndPoint == null) return false;
        if (string.IsNullOrWhiteSpace(df16Msn))
            return false;

        // Needs the DF16 type and an msn property equal to the non-blank df16Msn.
        return serviceEndPoint.IsDF16Service() && serviceEndPoint.GetMsn() == df16Msn;
    }

    public static bool IsMediaProxyService(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        return serviceEndPoint.Type == "_edgeBox-media._tcp.";
    }

    public static bool IsMatchedMediaProxyService(this ServiceEndPoint serviceEndPoint, string msn)
    {
        if (serviceEndPoint == null)
            return false;
        if (string.IsNullOrWhiteSpace(msn))
            return false;

        return serviceEndPoint.IsMediaProxyService() && serviceEndPoint.GetMsn() == msn;
    }

    public static bool IsAgentService(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        return serviceEndPoint.Type == "_edgeBoxAgent._tcp.";
    }

    public static bool IsMatchedAgentService(this ServiceEndPoint serviceEndPoint, string? sn, string? msn)
    {
        if (serviceEndPoint == null)
            return false;
        if (string.IsNullOrWhiteSpace(msn) && string.IsNullOrWhiteSpace(sn))
            return false;

        // A match on either sn or msn is enough; a blank one is not compared, so null never
        // equals null.
        return serviceEndPoint.IsAgentService() &&
               (!string.IsNullOrWhiteSpace(sn) && serviceEndPoint.GetSn() == sn ||
                !string.IsNullOrWhiteSpace(msn) && serviceEndPoint.GetMsn() == msn);
    }

    public static bool IsNorvavanInsightService(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        return serviceEndPoint.Type == "_norvavanInsight._tcp.";
    }

    public static bool IsMatchedNorvavanInsightService(this ServiceEndPoint serviceEndPoint, string machineSn)
    {
        if (serviceEndPoint == null)
            return false;
        if (string.IsNullOrWhiteSpace(machineSn))
            return false;
        if (!serviceEndPoint.IsNorvavanInsightService())
            return false;

        // Once the type matches, an endpoint whose discovery-source property equals Registry
        // matches any non-blank machineSn. Otherwise the andrSn property must equal machineSn.
        return serviceEndPoint.GetProperty("andrSn") == machineSn ||
                serviceEndPoint.GetProperty(DiscoverSourceKey) == DiscoverSourceValue;
    }

    public static bool IsCameraService(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        return serviceEndPoint.Type == "_camera._tcp.";
    }

    public static bool IsTeacherCameraService(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        // Matching is by lowercase substring of the name, so a name containing both tc and sc
        // counts as both a teacher and a student camera.
        return serviceEndPoint.IsCameraService() && serviceEndPoint.Name.ToLower().Contains("tc");
    }

    public static bool IsStudentCameraService(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;

        return serviceEndPoint.IsCameraService() && serviceEndPoint.Name.ToLower().Contains("sc");
    }

    public static bool IsForwardableStreamService(this ServiceEndPoint serviceEndPoint)
    {
        if (serviceEndPoint == null)
            return false;
        if (!serviceEndPoint.IsCameraService())
            return false;

        // Only camera names containing tc15 get a version check; any other camera is forwardable.
        if (serviceEndPoint.Name.ToLower().Contains("tc15"))
        {
            // 启用视频编码的客户端版本是1.27.0
            var version = serviceEndPoint.GetProperty("version");
            if (string.IsNullOrWhiteSpace(version))
                return false;

            if (System.Version.TryParse(version, out var clientVersion))
                return clientVersion >= new System.Version(1, 27, 0);

            // TC15可能会收到非标准的版本号，如"1.27.0ROMPRO_SA", 因此提供一种兼容的判断方式
            var match = System.Text.RegularExpressions.Regex.Match(version, @"\d+\.\d+\.\d+");
            // The first three-part number found in the string is used; text with none returns
            // false.
            return match.Success && System.Version.TryParse(match.Value, out clientVersion) &&
                   clientVersion >= new System.Version(1, 27, 0);
        }

        return true;
    }

    public static string? GetSn(this ServiceEndPoint serviceEndPoint)
    {
        return serviceEndPoint.GetProperty("sn");
    }

    public static string? GetMsn(this ServiceEndPoint serviceEndPoint)
    {
        return serviceEndPoint.GetProperty("msn");
    }
}

/// <summary>
/// Carries the current endpoint list for a change notification; the constructor stores the list it
/// is given rather than a copy.
/// </summary>
public class ServiceEndPointsChangedEventArgs : EventArgs
{
    public ServiceEndPointsChangedEventArgs(IReadOnlyList<ServiceEndPoint> serviceEndPoints)
    {
        ServiceEndPoints = serviceEndPoints;
    }

    public IReadOnlyList<ServiceEndPoint> ServiceEndPoints { get; }
}
