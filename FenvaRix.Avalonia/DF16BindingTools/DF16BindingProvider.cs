/*
 * Binds and unbinds this device with DF16 units by combining the local device service, the
 * Garvifen device service and DNS-SD service discovery. GetDeviceIdAsync polls for a device id
 * that comes with a school code. DF16 endpoints come from either the local discovery snapshot or
 * the cloud lookup. Bind and unbind update the local binding record only after the remote call
 * reports success, so a failed call leaves that record unchanged. The lookup methods drop blank
 * MSNs or filter results before handing data to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CalleLio.Device;
using CalleLio.HttpService;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;

namespace FenvaRix.Avalonia.DF16BindingTools;

public class DF16BindingProvider
{
    private readonly IDeviceService _deviceService;
    private readonly IGarvifenDeviceService _garvifenDeviceService;
    private readonly IServiceDiscoveryManager _serviceDiscoveryManager;

    public DF16BindingProvider(IDeviceService deviceService, IGarvifenDeviceService garvifenDeviceService,
        IServiceDiscoveryManager serviceDiscoveryManager)
    {
        _deviceService = deviceService;
        _garvifenDeviceService = garvifenDeviceService;
        _serviceDiscoveryManager = serviceDiscoveryManager;
    }

    /// <summary>
    /// 获取设备id。耗时操作，需要在异步中调用
    /// </summary>
    public async Task<string?> GetDeviceIdAsync()
    {
        // Declared outside the loop so the value from the last attempt is still available to log
        // after all five attempts fail.
        IotServiceInfo? iotServiceInfo = null;
        //有时初次获取管家信息时，学校信息还未获取到，这里循环5次
        for (int i = 0; i < 5; i++)
        {
            //此处需用不带缓存的方法，因初次获取的信息可能未获取到完整的学校信息
            iotServiceInfo = await _deviceService.GetIotServiceInfoAsync(false);
            // A null info object or a blank device id waits one second and retries, so five failed
            // attempts add about five seconds of delay on top of the call time.
            if (string.IsNullOrWhiteSpace(iotServiceInfo?.DeviceId))
            {
                await Task.Delay(1000);
                continue;
            }

            // A device id without a school code counts as incomplete info and is retried rather
            // than returned.
            if (string.IsNullOrWhiteSpace(iotServiceInfo.SchoolInfo?.SchoolCode))
            {
                await Task.Delay(1000);
                continue;
            }

            return iotServiceInfo?.DeviceId;
        }

        // Reached only when none of the five attempts returned both a device id and a school code.
        Log.Error("[BindingTools] 获取管家的信息失败，当前管家信息为：", iotServiceInfo);
        return null;
    }

    /// <summary>
    /// 检查是否绑定DF16信息。耗时操作，需要在异步中调用
    /// </summary>
    public async Task<DFDeviceBindingInformation?> CheckBoundDf16InfoAsync()
    {
        // Uses the current discovery snapshot, which may be an empty list; the confirmation is
        // awaited before the local binding info is read back.
        var df16List = GetDF16ServiceEndPoints();
        //给管家推送信息，让管家维护服务器的绑定关系、
        await _garvifenDeviceService.ConfirmValidityDF16BindingInfoAsync(df16List);
        //获取绑定关系
        return _deviceService.GetDFDeviceBindingInfo();
    }

    /// <summary>
    /// 绑定bd16信息。耗时方法，需要异步调用
    /// </summary>
    /// <param name="df16Info"></param>
    /// <param name="deviceId"></param>
    /// <param name="isCloudDf16"></param>
    /// <returns></returns>
    public async Task<Response> BindDF16Async(ServiceEndPoint df16Info, string deviceId, bool isCloudDf16)
    {
        var msn = df16Info.GetMsn();
        // A blank MSN is rejected with code 1000 before any remote call is made.
        if (string.IsNullOrWhiteSpace(msn))
        {
            return new Response(false, 1000, "DF16 Msn is empty", true);
        }

        // The endpoint is converted to DNS service info for the remote bind request.
        var res = await _garvifenDeviceService.BindDF16Async(df16Info.ToDnsServiceInfo(), deviceId);
        if (res.Success)
        {
            // Written only after the remote bind succeeds and is tagged with the binding tool as
            // its source; the MSN is read again from the endpoint.
            _deviceService.SetDFDeviceBindingInfo(df16Info.GetMsn(), deviceId, isCloudDf16, "绑定工具");
        }

        return res;
    }

    public async Task<Response> UnbindDF16Async(string df16Msn, string deviceId)
    {
        var res = await _garvifenDeviceService.UnbindDF16InfoAsync(df16Msn, deviceId);
        if (res.Success)
        {
            // On success, the local record is cleared with null MSN and device id and a false
            // cloud flag.
            _deviceService.SetDFDeviceBindingInfo(null, null, false, "解绑工具");
        }

        return res;
    }

    /// <summary>
    /// 获取dnssd的DF16服务列表
    /// </summary>
    /// <returns></returns>
    public List<ServiceEndPoint> GetDF16ServiceEndPoints()
    {
        // Passes this method's name as the argument, then keeps only endpoints that report
        // themselves as DF16 services.
        var list = _serviceDiscoveryManager.GetAllDiscoveredServiceEndPoints(nameof(GetDF16ServiceEndPoints));
        return list.Where(x => x.IsDF16Service()).ToList();
    }

    /// <summary>
    /// 获取DF16的基础信息
    /// </summary>
    /// <param name="msnList"></param>
    /// <returns></returns>
    public Task<Response<List<GarvifenDf16BoundInfo>>> GetDf16BoundInfosAsync(List<string> msnList)
    {
        // Null, empty and whitespace MSNs are dropped, so an input with only blank entries sends
        // an empty list.
        var list = new List<string>();
        foreach (var msn in msnList)
        {
            if (!string.IsNullOrWhiteSpace(msn))
            {
                list.Add(msn);
            }
        }

        return _garvifenDeviceService.GetDf16BoundInfoAsync(list);
    }

    /// <summary>
    /// 检查是否已经绑定了其他设备了
    /// </summary>
    /// <param name="df16Msn"></param>
    /// <param name="currentDeviceId"></param>
    public async Task<Response<List<GarvifenDf16BoundInfo>>> CheckHasDF16BoundOtherDeviceAsync(string df16Msn,
        string currentDeviceId)
    {
        // Queries with a one-element list that holds just the given MSN.
        var res =
            await _garvifenDeviceService.GetDf16BoundInfoAsync(new List<string>(1) { df16Msn });
        if (!res.Success)
        {
            // On failure, the error code, message and network flag are copied, and the data is
            // null.
            return new Response<List<GarvifenDf16BoundInfo>>(false, res.ErrorCode, res.Message, res.IsNetworkOk, null);
        }

        // Keeps only records bound to a different PC device id; for example, records for devices A
        // and B with current id A leave only B. A null Data gives a null list while the response
        // still reports success.
        var list = res.Data?.Where(x => x.PcDeviceId != currentDeviceId).ToList();
        return new Response<List<GarvifenDf16BoundInfo>>(true, res.ErrorCode, res.Message, res.IsNetworkOk,list);
    }

    //获取云端的服务list
    public async Task<Response<ServiceEndPoint?>> GetCloudServiceEndPointListAsync(string df16Msn)
    {
        var response = await _garvifenDeviceService.GetCloudServiceEndPointList(df16Msn);
        if (!response.Success)
        {
            return new Response<ServiceEndPoint?>(false, response.ErrorCode, response.Message,
                response.IsNetworkOk, null);
        }

        // Each cloud entry becomes an endpoint with Cloud priority, and the first one that matches
        // the MSN is picked, or null if none does.
        var data = response.Data?.Select(x => x.ToMdnsServiceEndPoint(ServiceEndPointPriority.Cloud));
        var result = data?.FirstOrDefault(x => x.IsMatchedDF16Service(df16Msn));
        // Reports success even when no endpoint matched, in which case the result is null.
        return new Response<ServiceEndPoint?>(true,response.ErrorCode, response.Message, response.IsNetworkOk, result);
    }
}
