using System.Security.Cryptography.X509Certificates;
using Sytazo.Net.Http;

namespace CalleLio.HttpService;

/// <summary>
/// HTTP 服务基类（双向认证）：请求时附带 <see cref="CertificateManager"/> 的客户端证书；
/// 配置了 <see cref="WebServiceConfiguration.IsServerCertificateDisabled"/> 时不校验服务端证书
/// </summary>
public class HttpServiceWithTwoWayAuthentication : HttpServiceBase
{
    public HttpServiceWithTwoWayAuthentication(WebServiceConfiguration webServiceConfiguration)
        : base(webServiceConfiguration)
    {
    }

    /// <summary>
    /// The client certificate is attached only when its file is there, so plain HTTP services still work on a
    /// machine without one.
    /// </summary>
    protected override HttpMessageHandler CreateHandler()
    {
        var handler = new HttpClientHandler();
        if (Configuration.IsServerCertificateDisabled)
        {
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        }

        if (File.Exists(CertificateManager.ClientCertificatePath))
        {
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ClientCertificates.Add(X509CertificateLoader.LoadPkcs12FromFile(
                CertificateManager.ClientCertificatePath, CertificateManager.ClientCertificatePassword));
        }

        return handler;
    }
}
