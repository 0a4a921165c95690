using System;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// A discovered mDNS service record; IsExpired marks it as no longer valid.
/// </summary>
interface IMulticastDNSServiceDiscoveryRecordItem
{
    /// <summary>
    /// 服务Uid
    /// </summary>
    string Id { get; }

    /// <summary>
    /// 实例名称
    /// </summary>
    string Name { get; }

    /// <summary>
    /// 服务类型
    /// </summary>
    string Type { get; }

    /// <summary>
    /// 是否过期
    /// </summary>
    bool IsExpired { get; }

    /// <summary>
    /// 创建实例对象
    /// </summary>
    DnsServiceInfo CreateDnsServiceInfo();
}
