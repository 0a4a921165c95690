/*
 * Publishes recording-start, recording-end and periodic heartbeat events for one product name
 * through MqttClientManager, each as a small hand-built JSON payload on a topic derived from that
 * name. A successful start event starts a 2-second auto-resetting timer plus one immediate
 * heartbeat. The end event stops the timer and is sent only while that timer is running.
 */
using System.Timers;
using MQTTnet;

namespace CalleLio.Windows.Communication;

/// <summary>
/// 用于发布录制状态及心跳消息
/// </summary>
public class MqttConnector : IDisposable
{
    private readonly string _produceName;
    /// <summary>
    /// Static, so all instances share one counter; Interlocked.Increment makes the first id handed
    /// out 2.
    /// </summary>
    private static int _traceId = 1;
    private const double HeartbeatInterval = 2000;
    private readonly System.Timers.Timer _timer;

    private static int GetTraceId()
    {
        return Interlocked.Increment(ref _traceId);
    }

    public MqttConnector(string produceName)
    {
        _produceName = produceName;
        _timer = new System.Timers.Timer(HeartbeatInterval);
        _timer.Elapsed += TimerOnElapsed;
        _timer.AutoReset = true;
    }

    public async Task<bool> NotifyRecordBeginStateAsync()
    {
        string startTopic = GetPostTopic("thing.event.recording");
        var startResult = await PublishAsync(startTopic, "thing.event.recording", true);

        // 开始定期发送心跳包
        if (startResult)
        {
            _timer.Start();
            await Heartbeat();
        }

        return startResult;
    }

    public async Task<bool> NotifyRecordEndStateAsync()
    {
        // A stopped timer means no successful start event was sent, so nothing is published and
        // false is returned.
        if (!_timer.Enabled)
        {
            return false;
        }

        // 停止发送心跳包
        _timer.Stop();

        string endTopic = GetPostTopic("thing.event.recordIdle");

        return await PublishAsync(endTopic, "thing.event.recordIdle");
    }

    public Task Heartbeat()
    {
        string topic = GetPostTopic("thing.event.heartbeat");
        return PublishAsync(topic, "thing.event.heartbeat");
    }

    private void TimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        // The heartbeat task is not awaited, so the timer callback does not block on publishing.
        Heartbeat().ConfigureAwait(false);
    }

    private async Task<bool> PublishAsync(string topic, string methodName, bool useDelay = false)
    {
        var message =
            GetMessagePayload(methodName, useDelay);

        var builder = new MqttApplicationMessageBuilder()
            .WithPayload(message)
            .WithTopic(topic);

        return await MqttClientManager.PublishAsync(builder.Build(), _produceName).ConfigureAwait(false);
    }

    private string GetMessagePayload(string methodName, bool useDelay = false)
    {
        // With useDelay the payload's params becomes {"delay": 100}; otherwise it is the empty
        // object {}.
        var delayStr = useDelay ? "\"delay\": 100" : "";
        return @$"{{
                            ""version"": ""1.0.0"",
                            ""traceId"": ""{GetTraceId()}"",
                            ""method"": ""{methodName}"",
                            ""params"": {{{delayStr}}}
                    }}";
    }


    /// <summary>
    /// For a product name "abc" and method "thing.event.heartbeat" this gives
    /// "/iwb/post/abc/thing.event.heartbeat".
    /// </summary>
    private string GetPostTopic(string methodName) => $"/iwb/post/{_produceName}/{methodName}";

    public void Dispose()
    {
        _timer.Close();
    }
}
