/*
 * Exposes at most one local endpoint, built from a URI that LocalServiceManager reports while its
 * insight service is enabled. EndPointsChanged is raised when that URI appears, changes or goes
 * away. Refresh starts UpdateServiceEndPointAsync without awaiting it.
 * GetAllDiscoveredServiceEndPoints builds the endpoint from the stored URI on every call instead
 * of caching it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleLio.Logging;
using CalleLio.Platforms.ServiceManager;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 本地服务发现，支持发现慧学寻迹基础版
/// </summary>
internal class LocalServiceDiscovery : IServiceDiscoveryAgency, IDisposable
{
    /// <summary>
    /// Null until an update sees the service enabled with a non-null host; an enabled service that
    /// reports a null host leaves the previous value in place.
    /// </summary>
    private Uri? _norvavanInsightUri;

    public const string DiscoverSourceKey = "discoverSource";

    /// <summary>
    /// Stored under DiscoverSourceKey in the built endpoint's properties to mark where the endpoint
    /// came from.
    /// </summary>
    public const string DiscoverSourceValue = "Registry";

    public void Initialize()
    {
        Refresh();
    }

    public void Refresh()
    {
        _ = UpdateServiceEndPointAsync();
    }

    public IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints()
    {
        if (_norvavanInsightUri == null)
        {
            Refresh();
            return [];
        }

        var localHostServiceEndPoint = GetLocalHostServiceEndPoint();
        if (localHostServiceEndPoint != null)
        {
            return [localHostServiceEndPoint];
        }

        return [];
    }

    public event EventHandler<ServiceEndPointsChangedEventArgs>? EndPointsChanged;

    private async Task UpdateServiceEndPointAsync()
    {
        if (await LocalServiceManager.GetInsightServiceEnabledAsync())
        {
            var newUri = await LocalServiceManager.GetInsightServiceHostAsync();
            if (newUri != null && (_norvavanInsightUri == null || _norvavanInsightUri != newUri))
            {
                _norvavanInsightUri = newUri;
                RaiseServiceChanged();
            }
        }
        else if (_norvavanInsightUri != null)
        {
            _norvavanInsightUri = null;
            RaiseServiceChanged();
        }
    }

    private ServiceEndPoint? GetLocalHostServiceEndPoint()
    {
        if (_norvavanInsightUri == null)
        {
            return null;
        }

        return new ServiceEndPoint
        {
            Type = "_norvavanInsight._tcp.",
            Name = System.Environment.MachineName,
            Priority = (int)ServiceEndPointPriority.Local,
            HostInfo = new ServiceEndPointHostInfo
            {
                Port = _norvavanInsightUri.Port,
                Address = _norvavanInsightUri.Host,
                Host = System.Environment.UserDomainName + ".local."
            },
            Properties =
            [
                new ServiceEndPointProperty { Key = DiscoverSourceKey, Value = DiscoverSourceValue }
            ]
        };
    }

    private void RaiseServiceChanged()
    {
        var endPoints = GetAllDiscoveredServiceEndPoints();
        Log.Message("[ServiceDiscovery] [Registry] 更新发现的服务项: ", endPoints);
        EndPointsChanged?.Invoke(this, new ServiceEndPointsChangedEventArgs(endPoints));
    }

    public void Dispose()
    {
    }
}
