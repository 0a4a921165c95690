/*
 * Reads the machine's network adapters. GetMacFromSystem filters them with GetCompatibleAdapters,
 * matches the requested address through GetIPv4Address and formats the chosen adapter's physical
 * address. Each call queries the system again.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using CalleLio.Logging;

namespace CalleLio.Device.Providers;

/// <summary>
/// 从系统的网卡读取 MAC 地址和 IPv4 地址
/// </summary>
internal class MacInfoProvider
{
    /// <summary>
    /// 优先取绑定了指定 IPv4 地址的网卡，没有则取第一块可用网卡；MAC 地址形如 "00:1A:2B:3C:4D:5E"，没有可用网卡时为 null
    /// </summary>
    public string? GetMacFromSystem(IPAddress? ipAddress)
    {
        var adapters = GetCompatibleAdapters();
        // With a null address, or an address that no adapter holds, the first search finds nothing
        // and the first compatible adapter is used instead.
        var adapter = adapters.FirstOrDefault(x => ipAddress != null && GetIPv4Address(x).ContainsKey(ipAddress))
                      ?? adapters.FirstOrDefault();
        if (adapter == null)
        {
            Log.Error("[Device] [MAC地址检测] 没有找到可用的网卡");
            return null;
        }

        // Each byte becomes two uppercase hex digits joined by colons, so a six-byte address gives
        // 12 digits plus 5 colons, 17 characters.
        return string.Join(":", adapter.GetPhysicalAddress().GetAddressBytes().Select(x => x.ToString("X2")));
    }

    /// <summary>
    /// 已启用、有 MAC 地址和 IPv4 地址的网卡，回环和隧道网卡除外
    /// </summary>
    public List<NetworkInterface> GetCompatibleAdapters()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(x => x.OperationalStatus == OperationalStatus.Up
                        && x.NetworkInterfaceType is not (NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel)
                        && x.GetPhysicalAddress().GetAddressBytes().Length > 0
                        && GetIPv4Address(x).Count > 0)
            .ToList();
    }

    /// <summary>
    /// 网卡上的 IPv4 地址及其子网掩码
    /// </summary>
    public Dictionary<IPAddress, IPAddress> GetIPv4Address(NetworkInterface adapter)
    {
        return adapter.GetIPProperties().UnicastAddresses
            .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
            .ToDictionary(x => x.Address, x => x.IPv4Mask);
    }
}
