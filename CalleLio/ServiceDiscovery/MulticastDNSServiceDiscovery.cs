/*
 * Discovers services on the local network over multicast DNS for a fixed list of service types,
 * and caches one record item per service instance. Starting a MulticastService subscribes two
 * handlers. An interface-discovered event sends a query for every service type, and each received
 * answer is merged into the cache through the record builder. Adding a new id or removing an
 * expired one raises EndPointsChanged with a freshly built endpoint list. Refresh recreates the
 * multicast service and then prunes expired items, and once Dispose has set the flag, the start,
 * stop, refresh and query methods return without doing anything.
 */
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using Makaretu.Dns;
using CalleLio.Configuration;
using CalleLio.Logging;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// MDNS 服务发现类型
/// </summary>
internal class MulticastDNSServiceDiscovery : IServiceDiscoveryAgency
{
    /// <summary>
    /// Keyed by the id the builder makes from the instance name and serial. A later answer for the
    /// same id replaces the stored item instead of adding a second one.
    /// </summary>
    private readonly ConcurrentDictionary<string, IMulticastDNSServiceDiscoveryRecordItem> _recordItemsCache = new();
    /// <summary>
    /// Serializes UpdateRecordsCache across concurrent answer callbacks. RemoveExpiredItems and
    /// GetAllDiscoveredServiceEndPoints read the cache without it and rely on ConcurrentDictionary
    /// alone.
    /// </summary>
    private readonly object _lock = new();
    private readonly bool _debugLogEnabled;

    /// <summary>
    /// Each type ends with a dot so that appending "local" gives the query name, e.g.
    /// "_camera._tcp." becomes "_camera._tcp.local". The builder matches PTR names against the same
    /// concatenation.
    /// </summary>
    private readonly IReadOnlyList<string> _serviceTypes = new List<string>
    {
        "_edgeBox._tcp.",
        "_edgeBox-df16._tcp.",
        "_edgeBox-media._tcp.",
        "_norvavanInsight._tcp.",
        "_camera._tcp.",
        "_edgeBoxAgent._tcp."
    };

    /// <summary>
    /// MDNS 多播服务
    /// </summary>
    private MulticastService? _mdns;

    /// <summary>
    /// 是否已经释放
    /// </summary>
    private bool _hasDisposed;

    /// <summary>
    /// 初始化服务发现
    /// </summary>
    public MulticastDNSServiceDiscovery(IConfigurationService configurationService)
    {
        // Read once here, so changing the setting later does not change logging in this instance.
        _debugLogEnabled = configurationService.Debug.MDnsDebugLogEnabled;
        Log.Message("[服务初始化] [MulticastDNSServiceDiscovery] MDNS服务发现服务已加载");
    }

    /// <summary>
    /// 服务发现的类型列表信息发生改变
    /// </summary>
    public event EventHandler<ServiceEndPointsChangedEventArgs>? EndPointsChanged;

    /// <summary>
    /// 初始化服务发现
    /// </summary>
    public void Initialize()
    {
        StartNewMulticastService();
        Log.Message("[服务初始化] [MulticastDNSServiceDiscovery] MDNS服务发现服务已初始化，正在进行服务发现");
    }

    /// <summary>
    /// 更新当前的所有发现的服务项信息
    /// </summary>
    public void Refresh()
    {
        if (_hasDisposed) return;
        // The old instance is discarded rather than restarted. Queries are sent again once the new
        // instance raises NetworkInterfaceDiscovered.
        StopAndDisposeMulticastService();
        StartNewMulticastService();
        // Expiry is only pruned here, so a stale item stays cached until the next refresh.
        // CreateDnsServiceInfo already leaves it out of endpoint lists.
        RemoveExpiredItems();
    }

    /// <summary>
    /// 获取所有发现的服务实例点
    /// </summary>
    /// <returns>服务实例点数据</returns>
    public IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints()
    {
        var data = new List<ServiceEndPoint>();
        foreach (var serviceDiscoveryRecordItem in _recordItemsCache.Values)
        {
            // An expired item yields null here and is skipped, but it stays in the cache.
            var serviceEndPoint = serviceDiscoveryRecordItem.CreateDnsServiceInfo()?.ToMdnsServiceEndPoint(ServiceEndPointPriority.MDNS);
            if (serviceEndPoint != null) data.Add(serviceEndPoint);
        }

        // 没有数据尝试直接刷新一次
        if (data.Count == 0)
        {
            // The list returned is still the empty one built above, because answers to the
            // restarted service arrive later through the event.
            Refresh();
        }

        return data;
    }

    /// <summary>
    /// 开始一个全新的多播服务
    /// </summary>
    private void StartNewMulticastService()
    {
        if (_hasDisposed) return;

        // IPv4 only, matching the builder's need for an A record. Duplicate messages are not
        // ignored, so repeated answers keep replacing the cached item.
        _mdns = new MulticastService(filter: null)
        {
            UseIpv4 = true,
            UseIpv6 = false,
            IgnoreDuplicateMessages = false
        };
        // Subscribing before Start lets events raised while the service starts reach the handlers.
        _mdns.NetworkInterfaceDiscovered += OnNetworkInterfaceDiscovered;
        _mdns.AnswerReceived += OnMessageReceived;
        _mdns.Start();
    }

    /// <summary>
    /// 停止并释放多播服务
    /// </summary>
    private void StopAndDisposeMulticastService()
    {
        if (_hasDisposed || _mdns == null) return;
        // Detached first, so callbacks from the old instance stop reaching this object before it
        // is stopped.
        _mdns.NetworkInterfaceDiscovered -= OnNetworkInterfaceDiscovered;
        _mdns.AnswerReceived -= OnMessageReceived;
        try
        {
            _mdns.Stop();
            _mdns.Dispose();
        }
        catch (Exception e)
        {
            // Failures while stopping are reported and swallowed. The finally block still clears
            // the field, so the next start builds a fresh instance.
            EsReporter.ReportExceptionAsync(new[] { "ServiceDiscovery", "mDNS" }, "停止MulticastService服务时发生异常", e);
        }
        finally
        {
            _mdns = null;
        }
    }


    /// <summary>
    /// 收到消息
    /// </summary>
    private void OnMessageReceived(object? sender, MessageEventArgs e)
    {
        var message = e.Message;
        var answers = new List<ResourceRecord>();
        // All three sections are combined because the builder looks up the SRV, TXT and A records
        // by name in one flat list, wherever the responder put them.
        answers.AddRange(message.Answers);
        answers.AddRange(message.AdditionalRecords);
        answers.AddRange(message.AuthorityRecords);
        UpdateRecordsCache(answers);
    }

    /// <summary>
    /// 网卡发现
    /// </summary>
    private void OnNetworkInterfaceDiscovered(object? sender, NetworkInterfaceEventArgs e)
    {
        if (_debugLogEnabled)
        {
            Log.Message("[ServiceDiscovery] [mDNS] 发现网络接口", e.NetworkInterfaces);
        }

        // Every interface event re-sends the queries for all service types.
        CheckServices();
    }

    /// <summary>
    /// 检查服务列表
    /// </summary>
    private void CheckServices()
    {
        if (_hasDisposed || _mdns == null) return;
        foreach (var serviceType in _serviceTypes)
        {
            // ReSharper disable once StringLiteralTypo
            _mdns.SendQuery(serviceType + "local", DnsClass.IN, DnsType.ANY);
        }
    }

    /// <summary>
    /// 更新解析记录缓存
    /// </summary>
    private void UpdateRecordsCache(List<ResourceRecord> answers)
    {
        lock (_lock)
        {
            // On failure the cache is left unchanged, and the reason is logged only when debug
            // logging is on.
            if (MulticastDNSServiceDiscoveryRecordBuilder.TryBuildRecordItems(_serviceTypes, answers, out var items,
                    out var message))
            {
                foreach (var item in items)
                {
                    if (_debugLogEnabled)
                    {
                        Log.Message($"[ServiceDiscovery] [mDNS] 解析记录 [{item.Id}] [{item.SrvRecord.Name}] {item}");
                    }

                    // Checked before AddOrUpdate to tell a new id from a replacement. Only a new
                    // id raises a change event, and a replacement is silent.
                    var hasKey = _recordItemsCache.ContainsKey(item.Id);
                    _recordItemsCache.AddOrUpdate(item.Id, item, (_, _) => item);
                    if (hasKey)
                    {
                        if (_debugLogEnabled)
                        {
                            Log.Message(
                                $"[ServiceDiscovery] [mDNS] 更新解析记录缓存 [{item.Id}] [{item.SrvRecord.Name}] {item}");
                        }
                    }
                    else
                    {
                        Log.Message(
                            $"[ServiceDiscovery] [mDNS] 更新解析记录缓存，新增服务 [{item.Id}] [{item.SrvRecord.Name}] {item}");
                        // Raised while _lock is held, so EndPointsChanged subscribers run inside
                        // the lock.
                        RaiseServiceChanged();
                    }
                }
            }
            else
            {
                if (_debugLogEnabled)
                {
                    Log.Message($"[ServiceDiscovery] [mDNS] 无法解析记录（{message}） " +
                                string.Join(", ", answers.Select(x => x.ToString())));
                }
            }
        }
    }

    /// <summary>
    /// 移除所有过期的项目
    /// </summary>
    private void RemoveExpiredItems()
    {
        // Snapshotted with ToList before removing. Each removal raises its own event, so three
        // expired items produce three change events.
        foreach (var serviceDiscoveryRecordItem in _recordItemsCache.Values.Where(x => x.IsExpired).ToList())
        {
            _recordItemsCache.TryRemove(serviceDiscoveryRecordItem.Id, out _);
            Log.Message(
                $"[ServiceDiscovery] [mDNS] 更新解析记录缓存，服务 [{serviceDiscoveryRecordItem.Id}] [{serviceDiscoveryRecordItem.Name}] 已过期 {serviceDiscoveryRecordItem}");
            RaiseServiceChanged();
        }
    }

    /// <summary>
    /// 发起服务变化事件
    /// </summary>
    private void RaiseServiceChanged()
    {
        var allDiscoveredServiceEndPoints = GetAllDiscoveredServiceEndPoints();
        Log.Message($"[ServiceDiscovery] [mDNS] 服务发现变更，当前服务: ", allDiscoveredServiceEndPoints);
        EndPointsChanged?.Invoke(this, new ServiceEndPointsChangedEventArgs(allDiscoveredServiceEndPoints));
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public void Dispose()
    {
        StopAndDisposeMulticastService();
        // Set only after stopping, because StopAndDisposeMulticastService returns early once the
        // flag is true.
        _hasDisposed = true;
    }
}
