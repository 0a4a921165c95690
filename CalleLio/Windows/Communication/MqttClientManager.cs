/*
 * Wraps a single shared MQTTnet client behind static methods that connect lazily, publish,
 * subscribe and unsubscribe, and re-raise incoming messages as a .NET event. The client is created
 * once in the static constructor, where its receive callback is hooked to forward into
 * MessageReceived. Publish, subscribe and unsubscribe each call Connect first whenever the client
 * reports it is disconnected. Connect serializes attempts with a one-slot semaphore so concurrent
 * callers do not open parallel connections. The connection uses TLS 1.2 with a client certificate
 * loaded from an embedded resource, and failures are reported through EsReporter and turned into a
 * false return rather than thrown.
 */
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using MQTTnet;
using MQTTnet.Protocol;
using CalleLio.Logging;

namespace CalleLio.Windows.Communication;

/// <summary>
/// Mqtt 客户端，用于发布和订阅消息
/// </summary>
internal static class MqttClientManager
{
    /// <summary>
    /// Raised with a null sender for each message the shared client receives; a topic must first be
    /// subscribed through SubscribeAsync.
    /// </summary>
    public static event EventHandler<MqttApplicationMessageReceivedEventArgs>? MessageReceived;

    private static readonly IMqttClient
        MqttClient;

    private const string Certificate = @"CalleLio.Windows.Communication.Mqtt.windows.pfx";

    /// <summary>
    /// One slot, so only one Connect call at a time can check the state and open the connection.
    /// </summary>
    private static readonly SemaphoreSlim ConnectLock = new(1, 1);

    public static bool IsConnected => MqttClient?.IsConnected ?? false;

    static MqttClientManager()
    {
        MqttClient = new MqttClientFactory().CreateMqttClient();
        MqttClient.ApplicationMessageReceivedAsync += HandleMessageReceived;
    }

    public static async Task<bool> Connect(string appId)
    {
        await ConnectLock.WaitAsync().ConfigureAwait(false);
        // Re-checking under the lock lets a caller that waited behind a successful connect return
        // at once; the lock is released by hand here because the try/finally below has not been
        // entered yet.
        if (MqttClient.IsConnected)
        {
            ConnectLock.Release();
            return true;
        }

        Assembly assembly = Assembly.GetExecutingAssembly();
        Stream? stream = assembly.GetManifestResourceStream(Certificate);

        try
        {
            // A missing resource returns false, and the finally block still releases the lock.
            if (stream == null)
            {
                Log.Error("[MQTT] Get manifest resource stream failed. ");
                return false;
            }

            var tlsOptions = new MqttClientTlsOptions
            {
                SslProtocol = SslProtocols.Tls12,
                AllowUntrustedCertificates = false,
                UseTls = true,
                IgnoreCertificateRevocationErrors = true,
                EncryptionPolicy = System.Net.Security.EncryptionPolicy.AllowNoEncryption,
                ClientCertificatesProvider = new DefaultMqttCertificatesProvider([
                    new X509Certificate2(
                        GetByteArray(stream))
                ])
            };
            // The appId serves as client id, user name and password.
            var options =
                new MqttClientOptionsBuilder()
                    .WithClientId(appId)
                    .WithTcpServer(MqttHelper.MqttServerHost, MqttHelper.MqttServerPort, AddressFamily.Unspecified)
                    .WithTlsOptions(tlsOptions)
                    .WithCredentials(appId, appId)
                    .Build();

            try
            {
                // Only an exception counts as failure: any result code is just logged and Connect
                // still returns true.
                var connectResult = await MqttClient.ConnectAsync(options).ConfigureAwait(false);

                Log.Message($"[MQTT] Connect result : {connectResult.ResultCode}");
            }
            catch (Exception ex)
            {
                _ = EsReporter.ReportExceptionAsync(new[] { "Mqtt", "Connect" }, $"Connect failed. {ex}");
                return false;
            }
        }
        finally
        {
            if (stream != null)
                await stream.DisposeAsync();
            ConnectLock.Release();
        }

        return true;
    }

    public static async Task<bool> PublishAsync(MqttApplicationMessage message, string appId)
    {
        try
        {
            if (!IsConnected)
            {
                // Connect reports its own failures, so this path only returns false.
                if (!await Connect(appId))
                {
                    return false;
                }
            }

            await MqttClient.PublishAsync(message);

            return true;
        }
        catch (Exception e)
        {
            _ = EsReporter.ReportExceptionAsync(new[] { "Mqtt", "Publish" }, $"发布消息失败，MQTT服务不可用. {e}");
            return false;
        }
    }

    public static async Task<bool> SubscribeAsync(string topic, string appId)
    {
        try
        {
            if (!IsConnected)
            {
                if (!await Connect(appId))
                {
                    return false;
                }
            }

            await MqttClient.SubscribeAsync(topic, MqttQualityOfServiceLevel.AtMostOnce);

            return true;
        }
        catch (Exception e)
        {
            _ = EsReporter.ReportExceptionAsync(new[] { "Mqtt", "Subscribe" }, $"订阅消息失败，MQTT服务不可用. {e}");
            return false;
        }
    }

    public static async Task<bool> Unsubscribe(string topic, string appId)
    {
        try
        {
            if (!IsConnected)
            {
                if (!await Connect(appId))
                {
                    return false;
                }
            }

            await MqttClient.UnsubscribeAsync(topic);

            return true;
        }
        catch (Exception e)
        {
            _ = EsReporter.ReportExceptionAsync(new[] { "Mqtt", "Subscribe" }, $"取消订阅消息失败，MQTT服务不可用. {e}");
            return false;
        }
    }

    private static Task HandleMessageReceived(MqttApplicationMessageReceivedEventArgs arg)
    {
        MessageReceived?.Invoke(null, arg);

        return Task.CompletedTask;
    }

    private static byte[] GetByteArray(Stream stream)
    {
        // Sizes the buffer from stream.Length, which needs a stream that supports seeking.
        byte[] bytes = new byte[stream.Length];
        stream.Read(bytes, 0, bytes.Length);

        return bytes;
    }
}
