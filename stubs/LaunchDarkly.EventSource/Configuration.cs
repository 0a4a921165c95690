// Stand-in for LaunchDarkly.EventSource (not served by NuGet): the settings of an event stream and their builder.
namespace LaunchDarkly.EventSource;

/// <summary>
/// Where an <see cref="EventSource"/> reads its stream from, the client it reads with, and how long it waits
/// for the next line before it counts the stream as lost.
/// </summary>
public sealed class Configuration
{
    private Configuration(Uri uri, HttpClient httpClient, TimeSpan readTimeout)
    {
        Uri = uri;
        HttpClient = httpClient;
        ReadTimeout = readTimeout;
    }

    public Uri Uri { get; }

    public HttpClient HttpClient { get; }

    public TimeSpan ReadTimeout { get; }

    public static ConfigurationBuilder Builder(Uri uri) => new(uri);

    public sealed class ConfigurationBuilder(Uri uri)
    {
        private HttpClient? _httpClient;
        private TimeSpan _readTimeout = Timeout.InfiniteTimeSpan;

        public ConfigurationBuilder HttpClient(HttpClient httpClient)
        {
            _httpClient = httpClient;
            return this;
        }

        public ConfigurationBuilder ReadTimeout(TimeSpan readTimeout)
        {
            _readTimeout = readTimeout;
            return this;
        }

        public Configuration Build() => new(uri, _httpClient ?? new HttpClient(), _readTimeout);
    }
}
