// Stand-in for Sytazo.Net.Http (the maker's HTTP library, not in this repo): the settings of one web service.
namespace Sytazo.Net.Http;

/// <summary>
/// Where a <see cref="HttpServiceBase"/> sends its requests and how it checks the server.
/// </summary>
public class WebServiceConfiguration
{
    /// <summary>
    /// The address every request path is appended to.
    /// </summary>
    public Uri? Host { get; set; }

    /// <summary>
    /// When true the server certificate is accepted without a check.
    /// </summary>
    public bool IsServerCertificateDisabled { get; set; }
}
