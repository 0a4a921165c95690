// Stand-in for Sytazo.Net.Http (the maker's HTTP library, not in this repo): sends a request with HttpClient
// and reads the JSON reply.
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace Sytazo.Net.Http;

/// <summary>
/// Sends <see cref="HttpJsonRequest{TResponse}"/>s to <see cref="HostUri"/>. Never throws for network, status or
/// JSON failures: they come back in the response (<see cref="RawDataHttpJsonResponse.Error"/>,
/// <see cref="RawDataHttpJsonResponse.StatusCode"/>).
/// </summary>
public class WebService : IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly Lazy<HttpClient> _httpClient;

    /// <param name="hostUri">The address request paths are appended to.</param>
    /// <param name="createHandler">Builds the handler of the client on the first send.</param>
    public WebService(Uri? hostUri, Func<HttpMessageHandler> createHandler)
    {
        HostUri = hostUri;
        _httpClient = new Lazy<HttpClient>(() => new HttpClient(createHandler(), true));
    }

    public Uri? HostUri { get; set; }

    public async Task<TResponse> SendAsync<TResponse>(HttpJsonRequest<TResponse> request,
        HttpCompletionOption completionOption = HttpCompletionOption.ResponseContentRead)
        where TResponse : RawDataHttpJsonResponse, new()
    {
        var statusCode = default(System.Net.HttpStatusCode);
        try
        {
            var host = HostUri ?? throw new InvalidOperationException("The web service has no host.");
            var uri = new Uri(host.AbsoluteUri.TrimEnd('/') + "/" + request.Path.TrimStart('/'));
            using var message = new HttpRequestMessage(request.Method, uri);
            foreach (var (name, value) in request.Header)
            {
                message.Headers.TryAddWithoutValidation(name, value);
            }

            if (request.Method != HttpMethod.Get)
            {
                message.Content = new StringContent(
                    JsonSerializer.Serialize(request, request.GetType(), JsonOptions), Encoding.UTF8, "application/json");
            }

            message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            using var reply = await _httpClient.Value.SendAsync(message, completionOption).ConfigureAwait(false);
            statusCode = reply.StatusCode;
            var rawData = await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
            var response = string.IsNullOrWhiteSpace(rawData)
                ? new TResponse()
                : JsonSerializer.Deserialize<TResponse>(rawData, JsonOptions) ?? new TResponse();
            response.StatusCode = statusCode;
            return response;
        }
        catch (Exception e)
        {
            return new TResponse { StatusCode = statusCode, Error = e };
        }
    }

    public void Dispose()
    {
        if (_httpClient.IsValueCreated)
        {
            _httpClient.Value.Dispose();
        }
    }
}
