// The HTTP side shared by the network stand-ins (edge box, Garvifen cloud): a request/reply pair and two small
// servers on 127.0.0.1, one over http (HttpListener) and one over https (HttpListener cannot serve https on
// Linux, so that one reads HTTP/1.1 itself from an SslStream with a self-signed certificate made at start).
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace StandInServers;

/// <summary>
/// One request as a stand-in sees it: method, path (without query), query values, headers and body text.
/// </summary>
public sealed record StandInRequest(string Method, string Path, IReadOnlyDictionary<string, string> Query,
    IReadOnlyDictionary<string, string> Headers, string Body)
{
    /// <summary>
    /// The body as JSON; null when it is empty or not JSON.
    /// </summary>
    public JsonNode? Json
    {
        get
        {
            try
            {
                return string.IsNullOrWhiteSpace(Body) ? null : JsonNode.Parse(Body);
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }
    }

    public static IReadOnlyDictionary<string, string> ParseQuery(string query) =>
        query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
            .GroupBy(p => Uri.UnescapeDataString(p[0]))
            .ToDictionary(g => g.Key, g => Uri.UnescapeDataString(g.Last().ElementAtOrDefault(1) ?? ""));
}

/// <summary>
/// A JSON reply with its HTTP status.
/// </summary>
public sealed record StandInReply(int Status, JsonNode Body)
{
    /// <summary>
    /// The stand-in's reply, or a 500 carrying the exception's message when the stand-in threw.
    /// </summary>
    public static StandInReply Of(Func<StandInRequest, StandInReply> handle, StandInRequest request)
    {
        try
        {
            return handle(request);
        }
        catch (Exception e)
        {
            return new StandInReply(500, new JsonObject { ["message"] = e.Message });
        }
    }
}

/// <summary>
/// http on 127.0.0.1 through <see cref="HttpListener"/>, on a free port.
/// </summary>
public sealed class LoopbackHttpServer(Func<StandInRequest, StandInReply> handle) : IDisposable
{
    private HttpListener? _listener;

    public Uri Start()
    {
        for (var attempt = 0; ; attempt++)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try
            {
                listener.Start();
            }
            catch (HttpListenerException) when (attempt < 5)
            {
                continue; // the port was taken meanwhile
            }

            _listener = listener;
            _ = ServeAsync(listener);
            return new Uri($"http://127.0.0.1:{port}/");
        }
    }

    private async Task ServeAsync(HttpListener listener)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }

            _ = Task.Run(async () =>
            {
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var request = new StandInRequest(context.Request.HttpMethod, context.Request.Url!.AbsolutePath,
                    StandInRequest.ParseQuery(context.Request.Url.Query),
                    context.Request.Headers.AllKeys.OfType<string>()
                        .ToDictionary(k => k, k => context.Request.Headers[k] ?? "", StringComparer.OrdinalIgnoreCase),
                    await reader.ReadToEndAsync());
                var reply = StandInReply.Of(handle, request);
                var body = Encoding.UTF8.GetBytes(reply.Body.ToJsonString());
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            });
        }
    }

    public void Dispose() => _listener?.Close();
}

/// <summary>
/// https on 127.0.0.1 on a free port, with a self-signed certificate for 127.0.0.1 made at start (clients turn
/// their server certificate check off). Keeps connections open between requests; bodies come by Content-Length.
/// </summary>
public sealed class LoopbackHttpsServer(Func<StandInRequest, StandInReply> handle) : IDisposable
{
    private TcpListener? _listener;
    private X509Certificate2? _certificate;

    public Uri Start()
    {
        _certificate = CreateCertificate();
        _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        _ = AcceptAsync(_listener);
        return new Uri($"https://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/");
    }

    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddIpAddress(IPAddress.Loopback);
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    private async Task AcceptAsync(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return; // stopped
            }

            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        try
        {
            using (client)
            await using (var stream = new SslStream(client.GetStream()))
            {
                await stream.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = _certificate });
                var reader = new RequestReader(stream);
                while (await reader.ReadAsync() is { } request)
                {
                    var reply = StandInReply.Of(handle, request);
                    var body = Encoding.UTF8.GetBytes(reply.Body.ToJsonString());
                    var head = $"HTTP/1.1 {reply.Status} {(HttpStatusCode)reply.Status}\r\n" +
                               $"Content-Type: application/json; charset=utf-8\r\nContent-Length: {body.Length}\r\n\r\n";
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
                    await stream.WriteAsync(body);
                    await stream.FlushAsync();
                }
            }
        }
        catch (Exception)
        {
            // The client dropped the connection or the server was stopped.
        }
    }

    public void Dispose()
    {
        _listener?.Stop();
        _certificate?.Dispose();
    }

    /// <summary>
    /// Reads HTTP/1.1 requests (request line, headers, a body by Content-Length) from one connection.
    /// </summary>
    private sealed class RequestReader(Stream stream)
    {
        private readonly byte[] _buffer = new byte[8192];
        private int _start;
        private int _end;

        public async Task<StandInRequest?> ReadAsync()
        {
            var requestLine = await ReadLineAsync();
            if (string.IsNullOrEmpty(requestLine))
                return null;
            var parts = requestLine.Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (await ReadLineAsync() is { Length: > 0 } line)
            {
                var colon = line.IndexOf(':');
                headers[line[..colon].Trim()] = line[(colon + 1)..].Trim();
            }

            var body = new MemoryStream();
            var length = headers.TryGetValue("Content-Length", out var value) ? int.Parse(value) : 0;
            while (length > 0 && await FillAsync())
            {
                var n = Math.Min(length, _end - _start);
                body.Write(_buffer, _start, n);
                _start += n;
                length -= n;
            }

            var target = parts[1].Split('?', 2);
            return new StandInRequest(parts[0], target[0], StandInRequest.ParseQuery(target.ElementAtOrDefault(1) ?? ""),
                headers, Encoding.UTF8.GetString(body.ToArray()));
        }

        private async Task<bool> FillAsync()
        {
            if (_start < _end)
                return true;
            _start = 0;
            _end = await stream.ReadAsync(_buffer);
            return _end > 0;
        }

        private async Task<string?> ReadLineAsync()
        {
            var line = new StringBuilder();
            while (await FillAsync())
            {
                var b = (char)_buffer[_start++];
                if (b == '\n')
                    return line.ToString().TrimEnd('\r');
                line.Append(b);
            }

            return line.Length > 0 ? line.ToString() : null;
        }
    }
}
