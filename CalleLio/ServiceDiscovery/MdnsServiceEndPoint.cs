/*
 * Builds an endpoint from a DNS service record and keeps the record itself, so converting back
 * yields the same object.
 */
using CalleLio.Ipc;

namespace CalleLio.ServiceDiscovery;

[IpcDataContract]
public class MdnsServiceEndPoint : ServiceEndPoint
{
    public static MdnsServiceEndPoint CreateMdnsServiceEndPoint(DnsServiceInfo dnsServiceInfo)
    {
        var hostAddress = dnsServiceInfo.HostInfo?.Address;
        var hostName = dnsServiceInfo.Host ?? string.Empty;
        // Port must be a decimal integer. A missing port becomes an empty string, which int.Parse
        // rejects with a FormatException.
        var portStr = dnsServiceInfo.Port ?? string.Empty;

        return new MdnsServiceEndPoint
        {
            DnsServiceInfo = dnsServiceInfo,
            Type = dnsServiceInfo.Type ?? string.Empty,
            Name = dnsServiceInfo.Name ?? string.Empty,
            HostInfo = new ServiceEndPointHostInfo
            {
                Host = hostName,
                Address = hostAddress,
                Port = int.Parse(portStr),
            },
            Properties = dnsServiceInfo.Properties.Select(p => new ServiceEndPointProperty
            {
                Key = p.Key,
                Value = p.Value,
            }).ToList(),
        };
    }

    /// <summary>
    /// Returned unchanged by ToDnsServiceInfo.
    /// </summary>
    public required DnsServiceInfo DnsServiceInfo { get; init; }
}
