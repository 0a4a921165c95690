/*
 * Builds web service configurations for a host.
 */
using Microsoft.Extensions.DependencyInjection;
using Sytazo.Net.Http;
using CalleLio.Configuration;

namespace CalleLio.HttpService;

/// <summary>
/// 构建 Web 服务配置：服务地址，以及调试配置中是否关闭服务端证书校验
/// </summary>
public static class WebServiceConfigurationBuilder
{
    public static WebServiceConfiguration Build(IServiceProvider serviceProvider, Uri host)
    {
        // GetRequiredService throws when no IConfigurationService is registered in the provider.
        var configurationService = serviceProvider.GetRequiredService<IConfigurationService>();
        return new WebServiceConfiguration
        {
            Host = host,
            IsServerCertificateDisabled = configurationService.Debug.IsServerCertificateDisabled
        };
    }

    public static WebServiceConfiguration Build(IServiceProvider serviceProvider, string host)
    {
        // new Uri throws on a relative or malformed address string.
        return Build(serviceProvider, new Uri(host));
    }
}
