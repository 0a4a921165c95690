/*
 * Turns the flat list of DNS records from one mDNS response into service record items, each able
 * to produce a DnsServiceInfo. For each PTR record whose name equals a supported type plus
 * "local", the builder takes the SRV record named by the PTR target, the A record named by that
 * SRV's target, and an optional TXT record under the instance name. An item holds those records.
 * It counts as expired when its SRV or A record has expired, and it converts them into name, host,
 * port, address and key/value properties.
 */
using System.Text.Json.Serialization;
using Makaretu.Dns;
using CalleLio.Logging;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 记录项建造
/// </summary>
internal static class MulticastDNSServiceDiscoveryRecordBuilder
{
    /// <summary>
    /// 尝试构建记录项
    /// </summary>
    public static bool TryBuildRecordItems(IReadOnlyList<string> supportServiceTypes, List<ResourceRecord> answers,
        out IList<MulticastDNSServiceDiscoveryRecordItem> items, out string? message)
    {
        message = null;
        items = new List<MulticastDNSServiceDiscoveryRecordItem>();

        // A response with fewer than four records is rejected outright, even one holding a PTR,
        // SRV and A record but no TXT.
        if (answers.Count < 4)
        {
            message = "缺少必要的应答信息";
            return false;
        }

        var ptrRecords = answers.OfType<PTRRecord>().ToArray();
        if (!ptrRecords.Any())
        {
            message = "缺少PTR信息";
            return false;
        }

        foreach (var ptrRecord in ptrRecords)
        {
            // The PTR target is the instance name. It is used to find the SRV and TXT records and
            // forms the first part of the id.
            var serviceDomainName = ptrRecord.DomainName.ToString();
            foreach (var serviceType in supportServiceTypes)
            {
                // fix: `_edgeBox-df16._tcp.local` 前缀问题
                if (ptrRecord.Name.ToString().Equals(serviceType + "local", StringComparison.OrdinalIgnoreCase))
                {
                    // A missing SRV or A record for any matching PTR fails the whole response. The
                    // caller then drops any items already built from earlier PTR records.
                    if (answers.FirstOrDefault(x => x is SRVRecord srv && srv.Name == serviceDomainName) is
                        not SRVRecord srvRecord)
                    {
                        message = "缺少SRV信息";
                        return false;
                    }

                    // The A record is matched on the SRV target host, not on the instance name.
                    if (answers.FirstOrDefault(x => x is ARecord a && a.Name == srvRecord.Target) is not
                        ARecord aRecord)
                    {
                        message = "缺少IPv4信息";
                        return false;
                    }

                    var txtRecord =
                        answers.FirstOrDefault(x => x is TXTRecord txt && txt.Name == serviceDomainName) as
                            TXTRecord;
                    // "sn=" is matched case-sensitively and only the text between the first and
                    // a second '=' is kept. Without a TXT record or an sn entry, the SRV canonical
                    // name serves as the id suffix.
                    var sn = txtRecord?.Strings.FirstOrDefault(x => x.StartsWith("sn="))?.Split('=')[1] ??
                             srvRecord.CanonicalName;
                    // Example: instance name N with a TXT entry "sn=ABC" gives Id "[N]-[ABC]".
                    // Without that entry the SRV canonical name replaces ABC.
                    items.Add(new MulticastDNSServiceDiscoveryRecordItem
                    {
                        Id = $"[{serviceDomainName}]-[{sn}]",
                        Type = serviceType,
                        ARecord = aRecord,
                        SrvRecord = srvRecord,
                        TxtRecord = txtRecord
                    });
                }
            }
        }

        // Returns false with message left null when no PTR name matched a supported type.
        return items.Any();
    }
}

/// <summary>
/// 服务发现记录项
/// </summary>
internal class MulticastDNSServiceDiscoveryRecordItem : IMulticastDNSServiceDiscoveryRecordItem
{
    /// <summary>
    /// 记录ID
    /// </summary>
    public required string Id { get; init; }

    /// <summary>
    /// 服务类型
    /// </summary>
    public required string Type { get; init; }

    /// <summary>
    /// 记录名称
    /// </summary>
    public string Name => SrvRecord.Name.ToString();

    /// <summary>
    /// A记录
    /// </summary>
    [JsonIgnore]
    public required ARecord ARecord { get; init; }

    /// <summary>
    /// SRV记录
    /// </summary>
    [JsonIgnore]
    public required SRVRecord SrvRecord { get; init; }

    /// <summary>
    /// TXT记录
    /// </summary>
    [JsonIgnore]
    public required TXTRecord? TxtRecord { get; init; }

    /// <summary>
    /// 是否过期
    /// </summary>
    [JsonIgnore]
    public bool IsExpired => SrvRecord.IsExpired() || ARecord.IsExpired();

    /// <summary>
    /// 对象转字符串
    /// </summary>
    public override string ToString()
    {
        // A null TxtRecord interpolates as empty text, leaving the last brackets empty.
        return $"[{ARecord}] [{SrvRecord}] [{TxtRecord}]";
    }

    /// <summary>
    /// 构建DnsServiceInfo
    /// </summary>
    public DnsServiceInfo? CreateDnsServiceInfo()
    {
        // Logs an error and returns null, which GetAllDiscoveredServiceEndPoints skips.
        if (IsExpired)
        {
            Log.Error($"[MulticastDNS] 服务 {Type} {SrvRecord.Name} 已过期");
            return null;
        }

        // Example: Name "Box 1._camera._tcp.local" with Type "_camera._tcp." has
        // "._camera._tcp.local" removed, leaving "Box 1". The match is case-sensitive.
        var serviceName = Name.Replace("." + Type + "local", string.Empty);
        // Host, FullName and HostInfo.Host get a trailing dot appended, Domain is fixed to
        // "local.", and the port is stored as text.
        var dnsServiceInfo = new DnsServiceInfo
        {
            Name = serviceName,
            Type = Type,
            Domain = "local.",
            Host = $"{SrvRecord.Target}.",
            Port = SrvRecord.Port.ToString(),
            FullName = $"{SrvRecord.Name}.",
            HostInfo = new DnsServiceHostInfo
            {
                Host = $"{ARecord.Name}.",
                Address = ARecord.Address.ToString()
            },
            Properties = new List<DnsServicePropertyInfo>()
        };

        if (TxtRecord != null)
        {
            foreach (var pair in TxtRecord.Strings)
            {
                // Splits at the first '=' only, so "a=b=c" gives key "a" and value "b=c". Entries
                // without '=' are skipped.
                var index = pair.IndexOf('=');
                if (index == -1) continue;
                var key = pair[..index];
                var value = pair[(index + 1)..];
                dnsServiceInfo.Properties.Add(new DnsServicePropertyInfo
                {
                    Key = key,
                    Value = value
                });
            }
        }

        return dnsServiceInfo;
    }
}
