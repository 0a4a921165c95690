// The HTTP side shared by the stand-ins (UDI daemon on a unix socket; edge box, Garvifen cloud and open service on
// 127.0.0.1): a request/reply pair, a socket server that serves each connection until it ends, one HTTP/1.1
// connection (requests read, JSON replies written) and a server over http or https (with a self-signed
// certificate made at start) on a free port of 127.0.0.1.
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

    /// <summary>
    /// The reply of the Garvifen backends (the edge box's analysis server, the Garvifen cloud):
    /// <c>{"code", "errorMsg", "data"}</c>, code 0 on success.
    /// </summary>
    public static StandInReply Garvifen(int code, string? errorMsg, JsonNode? data = null) =>
        new(200, new JsonObject { ["code"] = code, ["errorMsg"] = errorMsg, ["data"] = data });
}

/// <summary>
/// Listens on a socket (TCP or unix) and hands each connection's stream to <c>serve</c> until it returns or the
/// client drops it. Disposing stops listening and closes the open connections.
/// </summary>
internal sealed class StandInSocketServer(Func<Stream, Task> serve) : IDisposable
{
    private readonly object _gate = new();
    private readonly List<Socket> _connections = new();
    private Socket? _listener;

    /// <summary>
    /// Starts listening; returns the bound end point (with the port chosen for port 0).
    /// </summary>
    public EndPoint Listen(EndPoint endPoint)
    {
        _listener = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Unspecified);
        _listener.Bind(endPoint);
        _listener.Listen();
        _ = AcceptAsync(_listener);
        return _listener.LocalEndPoint!;
    }

    private async Task AcceptAsync(Socket listener)
    {
        while (true)
        {
            Socket socket;
            try
            {
                socket = await listener.AcceptAsync();
            }
            catch (Exception)
            {
                return; // disposed
            }

            lock (_gate)
                _connections.Add(socket);
            _ = ServeAsync(socket);
        }
    }

    private async Task ServeAsync(Socket socket)
    {
        try
        {
            await using var stream = new NetworkStream(socket, ownsSocket: true);
            await serve(stream);
        }
        catch (Exception)
        {
            // The client dropped the connection or the server was disposed.
        }
        finally
        {
            lock (_gate)
                _connections.Remove(socket);
        }
    }

    public void Dispose()
    {
        _listener?.Dispose();
        lock (_gate)
            foreach (var connection in _connections)
                connection.Dispose();
    }
}

/// <summary>
/// One HTTP/1.1 connection: reads requests (request line, headers, a body by Content-Length or chunked) and
/// writes JSON replies.
/// </summary>
internal sealed class StandInHttpConnection(Stream stream)
{
    private readonly byte[] _buffer = new byte[8192];
    private int _start;
    private int _end;

    /// <summary>
    /// The next request; null when the client closed the connection.
    /// </summary>
    public async Task<StandInRequest?> ReadRequestAsync()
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
        if (headers.TryGetValue("Transfer-Encoding", out var encoding) && encoding.Contains("chunked"))
        {
            while (Convert.ToInt32((await ReadLineAsync())?.Split(';')[0], 16) is var size and > 0)
            {
                await ReadBytesAsync(body, size);
                await ReadLineAsync();
            }

            while (await ReadLineAsync() is { Length: > 0 })
            {
            }
        }
        else if (headers.TryGetValue("Content-Length", out var length))
            await ReadBytesAsync(body, int.Parse(length));

        var target = parts[1].Split('?', 2);
        return new StandInRequest(parts[0], target[0], StandInRequest.ParseQuery(target.ElementAtOrDefault(1) ?? ""),
            headers, Encoding.UTF8.GetString(body.ToArray()));
    }

    /// <summary>
    /// Reads whatever comes next; 0 when the client closed the connection.
    /// </summary>
    public async Task<int> ReadAsync()
    {
        if (_start < _end)
        {
            var count = _end - _start;
            _start = _end;
            return count;
        }

        return await stream.ReadAsync(_buffer);
    }

    /// <summary>
    /// Writes <paramref name="reply"/> as a JSON response.
    /// </summary>
    public async Task WriteAsync(StandInReply reply)
    {
        var body = Encoding.UTF8.GetBytes(reply.Body.ToJsonString());
        using var status = new HttpResponseMessage((HttpStatusCode)reply.Status);
        var head = $"HTTP/1.1 {reply.Status} {status.ReasonPhrase}\r\n" +
                   $"Content-Type: application/json; charset=utf-8\r\nContent-Length: {body.Length}\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head).Concat(body).ToArray());
        await stream.FlushAsync();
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

    private async Task ReadBytesAsync(MemoryStream body, int count)
    {
        while (count > 0 && await FillAsync())
        {
            var n = Math.Min(count, _end - _start);
            body.Write(_buffer, _start, n);
            _start += n;
            count -= n;
        }
    }
}

/// <summary>
/// http, or with <paramref name="https"/> https with a self-signed certificate for 127.0.0.1 made at start
/// (clients turn their server certificate check off), on a free port of 127.0.0.1 (or of the address given to
/// <see cref="Start"/>). Keeps connections open between requests.
/// </summary>
public sealed class LoopbackHttpServer(Func<StandInRequest, StandInReply> handle, bool https = false) : IDisposable
{
    private StandInSocketServer? _server;
    private X509Certificate2? _certificate;

    public Uri Start(IPAddress? address = null)
    {
        _certificate = https ? CreateCertificate() : null;
        _server = new StandInSocketServer(ServeAsync);
        var endPoint = (IPEndPoint)_server.Listen(new IPEndPoint(address ?? IPAddress.Loopback, 0));
        return new Uri($"{(https ? "https" : "http")}://127.0.0.1:{endPoint.Port}/");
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

    private async Task ServeAsync(Stream stream)
    {
        if (_certificate is not null)
        {
            var ssl = new SslStream(stream);
            await ssl.AuthenticateAsServerAsync(new SslServerAuthenticationOptions { ServerCertificate = _certificate });
            stream = ssl;
        }

        await using (stream)
        {
            var connection = new StandInHttpConnection(stream);
            while (await connection.ReadRequestAsync() is { } request)
                await connection.WriteAsync(StandInReply.Of(handle, request));
        }
    }

    public void Dispose()
    {
        _server?.Dispose();
        _certificate?.Dispose();
    }
}
