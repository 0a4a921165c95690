/*
 * Checks whether the configured MQTT broker host answers a ping, logging the reply details on
 * success and the status otherwise.
 */
using System.Net.NetworkInformation;
using System.Text;
using CalleLio.Logging;

namespace CalleLio.Windows.Communication;

public class MqttHelper
{
    public const int MqttServerPort = 1883;
    public const string MqttServerHost = "192.168.153.253";

    /// <summary>
    /// Runs the blocking Ping.Send on a thread-pool thread; any status other than Success yields
    /// false, while exceptions thrown by Send propagate through the returned task.
    /// </summary>
    public static Task<bool> CheckEnvironmentAvailableAsync()
    {
        return Task.Run(() =>
        {
            using Ping ping = new Ping();
            PingReply reply = ping.Send(MqttServerHost);

            if (reply.Status == IPStatus.Success)
            {
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendLine($"[MQTT] Address: {reply.Address.ToString()} ");
                stringBuilder.AppendLine($"RoundTrip time: {reply.RoundtripTime} ");
                // Options can be null, so TTL and don't-fragment may log as blank.
                stringBuilder.AppendLine($"Time to live: {reply.Options?.Ttl} ");
                stringBuilder.AppendLine($"Don't fragment: {reply.Options?.DontFragment} ");
                stringBuilder.AppendLine($"Buffer size: {reply.Buffer.Length} ");

                Log.Message(stringBuilder.ToString());

                return true;
            }

            Log.Error($"[MQTT] Status : {reply.Status} ");

            return false;
        });
    }
}
