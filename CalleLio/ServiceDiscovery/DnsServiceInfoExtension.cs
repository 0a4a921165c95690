/*
 * Converts a discovered DNS service record to an endpoint and stamps its priority as the enum's
 * integer value.
 */
namespace CalleLio.ServiceDiscovery;

public static class DnsServiceInfoExtension
{
    public static ServiceEndPoint ToMdnsServiceEndPoint(this DnsServiceInfo dnsServiceInfo, ServiceEndPointPriority priority)
    {
        var mdnsServiceEndPoint = MdnsServiceEndPoint.CreateMdnsServiceEndPoint(dnsServiceInfo);
        mdnsServiceEndPoint.Priority = (int) priority;
        return mdnsServiceEndPoint;
    }
}
