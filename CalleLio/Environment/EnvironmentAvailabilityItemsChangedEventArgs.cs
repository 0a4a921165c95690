/*
 * Event data that carries the available services and exposes them converted to DNS service
 * entries.
 */
using CalleLio.Device;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Environment;

public class EnvironmentAvailabilityItemsChangedEventArgs : EventArgs
{
    public EnvironmentAvailabilityItemsChangedEventArgs(AvailabilityServiceInfo serviceInfo)
    {
        ServiceInfo = serviceInfo;
    }

    public AvailabilityServiceInfo ServiceInfo { get; }
    /// <summary>
    /// Converted again on every read, so a caller reading it repeatedly may want to keep the
    /// result.
    /// </summary>
    public IReadOnlyList<DnsServiceInfo> DnsServiceInfos => DeviceConverter.ToDnssdServiceItems(ServiceInfo);
}
