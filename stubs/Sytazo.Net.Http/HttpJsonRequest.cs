// Stand-in for Sytazo.Net.Http (the maker's HTTP library, not in this repo): a request whose body is the
// derived class's own JSON properties.
using System.Text.Json.Serialization;

namespace Sytazo.Net.Http;

/// <summary>
/// A request to <see cref="Path"/> (relative to the service host, query string included). For any method
/// but GET the public properties of the derived class are sent as the JSON body; the members here are not.
/// </summary>
/// <typeparam name="TResponse">The type the JSON reply is read into.</typeparam>
public abstract class HttpJsonRequest<TResponse> where TResponse : RawDataHttpJsonResponse, new()
{
    protected HttpJsonRequest(string path)
    {
        Path = path;
    }

    /// <summary>
    /// The path and query appended to the host.
    /// </summary>
    [JsonIgnore]
    public string Path { get; }

    [JsonIgnore]
    public HttpMethod Method { get; set; } = HttpMethod.Get;

    /// <summary>
    /// Extra request headers.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, string> Header { get; } = new();
}
