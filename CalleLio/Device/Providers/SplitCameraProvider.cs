/*
 * Asks the analysis service on a DF16 for the services it discovered and keeps only the camera
 * services. The client is created for each call against the DF16's address, using the debug
 * certificate setting.
 */
using CalleLio.Configuration;
using CalleLio.Garvifen;
using CalleLio.ServiceDiscovery;
using Sytazo.Net.Http;

namespace CalleLio.Device.Providers;

/// <summary>
/// 分体式（DF16）设备上挂接的摄像头：由 DF16 上的分析服务列出它发现的服务
/// </summary>
internal class SplitCameraProvider(IConfigurationService configurationService)
{
    /// <summary>
    /// 请求失败时返回空列表
    /// </summary>
    public async Task<IReadOnlyList<ServiceEndPoint>> GetDF16CameraInfosAsync(ServiceEndPoint df16ServiceItem)
    {
        using var garvifenLocalService = new GarvifenLocalService(new WebServiceConfiguration
        {
            Host = df16ServiceItem.GetServiceUri(),
            IsServerCertificateDisabled = configurationService.Debug.IsServerCertificateDisabled,
        });
        var response = await garvifenLocalService.GetSplitDiscoveryServiceAsync();
        // A reply whose data is null also yields an empty list rather than null.
        return response.Data?.Where(x => x.IsCameraService()).ToList() ?? [];
    }
}
