/*
 * Keeps a cached list of cloud service endpoints for a bound cloud DF16 device and raises
 * EndPointsChanged when that list changes. Refresh re-reads the binding information and starts
 * UpdateServiceEndPointAsync without awaiting it, so the cache is replaced later on that
 * asynchronous path. GetAllDiscoveredServiceEndPoints returns whatever the cache holds at the
 * moment of the call. The update replaces the cache with the fetched list. It clears the cache
 * when the device is no longer a bound cloud DF16 or the list comes back empty, and it leaves the
 * cache as is when the request fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using CalleLio.Device;
using CalleLio.HttpService;
using CalleLio.Logging;

namespace CalleLio.ServiceDiscovery;

/// <summary>
/// 云服务发现
/// </summary>
internal class CloudServiceDiscovery : IServiceDiscoveryAgency, IDisposable
{
    private readonly IDeviceService _deviceService;
    private readonly IGarvifenDeviceService _garvifenDeviceService;
    /// <summary>
    /// Read anew on every Refresh; UpdateServiceEndPointAsync fetches only when this shows a DF16
    /// that is both bound and cloud-based.
    /// </summary>
    private DFDeviceBindingInformation? _bindingInformation;

    private List<ServiceEndPoint> _serviceEndPointCaches = [];

    public CloudServiceDiscovery(IDeviceService deviceService, IGarvifenDeviceService garvifenDeviceService)
    {
        _deviceService = deviceService;
        _garvifenDeviceService = garvifenDeviceService;
    }

    public void Initialize()
    {
        Refresh();
    }

    public void Refresh()
    {
        _bindingInformation = _deviceService.GetDFDeviceBindingInfo();
        _ = UpdateServiceEndPointAsync();
    }

    public IReadOnlyList<ServiceEndPoint> GetAllDiscoveredServiceEndPoints()
    {
        // An empty cache starts a refresh, but its result is not awaited, so this call still
        // returns the empty list.
        if (_serviceEndPointCaches.Count == 0)
        {
            Refresh();
        }

        return _serviceEndPointCaches;
    }

    public event EventHandler<ServiceEndPointsChangedEventArgs>? EndPointsChanged;

    private async Task UpdateServiceEndPointAsync()
    {
        if (_bindingInformation is { HasDf16Bound: true, IsCloudDf16: true })
        {
            var response = await _garvifenDeviceService.GetCloudServiceEndPointList(_bindingInformation.Df16Msn);
            if (response.Success)
            {
                var endPoints = response.Data;
                if (endPoints == null || endPoints.Count == 0)
                {
                    if (_serviceEndPointCaches.Any())
                    {
                        _serviceEndPointCaches = [];
                        RaiseServiceChanged();
                    }

                    return;
                }

                // Change is judged by the endpoints' content, so a list with the same number of
                // different endpoints raises the event too.
                var serviceEndPoints = endPoints.Select(x => x.ToMdnsServiceEndPoint(ServiceEndPointPriority.Cloud)).ToList();
                // The serialized comparison is order-sensitive: the same two endpoints returned as
                // B, A after an earlier A, B count as a change and raise the event.
                var hasUpdatedServiceList = JsonSerializer.Serialize(_serviceEndPointCaches) != JsonSerializer.Serialize(serviceEndPoints);
                _serviceEndPointCaches = serviceEndPoints;
                if (hasUpdatedServiceList)
                {
                    RaiseServiceChanged();
                }
            }
            else
            {
                // On failure the cache keeps its last list and no event is raised.
                _ = EsReporter.ReportExceptionAsync(["ServiceDiscovery", "Cloud"],
                    $"获取云服务发现列表失败，错误码：{response.ErrorCode}");
            }
        }
        else if (_serviceEndPointCaches.Any())
        {
            _serviceEndPointCaches = [];
            RaiseServiceChanged();
        }
    }

    private void RaiseServiceChanged()
    {
        var endPoints = GetAllDiscoveredServiceEndPoints();
        Log.Message("[ServiceDiscovery] [Cloud] 更新发现的服务项: ", endPoints);
        EndPointsChanged?.Invoke(this, new ServiceEndPointsChangedEventArgs(endPoints));
    }

    public void Dispose()
    {
    }
}
