// Stand-in for Sytazo.Net.Http (the maker's HTTP library, not in this repo): base of the program's web
// service clients.
namespace Sytazo.Net.Http;

/// <summary>
/// A client of one web service, configured by a <see cref="WebServiceConfiguration"/>. Derived classes send
/// through <see cref="WebService"/> and may supply their own handler (client certificates and the like) by
/// overriding <see cref="CreateHandler"/>, which is called once, on the first send.
/// </summary>
public class HttpServiceBase : IDisposable
{
    public HttpServiceBase(WebServiceConfiguration configuration)
    {
        Configuration = configuration;
        WebService = new WebService(configuration.Host, CreateHandler);
    }

    protected WebServiceConfiguration Configuration { get; }

    protected WebService WebService { get; }

    public Uri? HostUri => WebService.HostUri;

    /// <summary>
    /// Sends later requests to <paramref name="host"/>.
    /// </summary>
    public void UpdateHost(Uri? host) => WebService.HostUri = host;

    public Task<TResponse> SendAsync<TResponse>(HttpJsonRequest<TResponse> request,
        HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        where TResponse : RawDataHttpJsonResponse, new() =>
        WebService.SendAsync(request, completionOption);

    /// <summary>
    /// Builds the handler of the HTTP client; by default one that skips the server certificate check when
    /// <see cref="WebServiceConfiguration.IsServerCertificateDisabled"/> is set.
    /// </summary>
    protected virtual HttpMessageHandler CreateHandler()
    {
        var handler = new HttpClientHandler();
        if (Configuration.IsServerCertificateDisabled)
        {
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        }

        return handler;
    }

    public void Dispose()
    {
        WebService.Dispose();
    }
}
