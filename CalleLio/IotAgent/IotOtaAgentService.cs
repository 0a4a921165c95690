/*
 * Sends OTA requests to the agent chosen from the currently available services and follows the
 * progress of updates it starts. Each request resolves the agent anew through CcsRequestAsync,
 * which returns an agent-not-found error when no group offers one. A successful StartUpdateAsync
 * records the update by tag and starts a one-shot timer. Each tick queries the status of every
 * recorded tag, raises UpdateOtaProgress and stores the new status. It then drops entries whose
 * status is -1 or 0 and rearms the timer while any remain.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.Logging;
using CalleLio.WebSocket.Models;

namespace CalleLio.IotAgent;

/// <inheritdoc />
internal class IotOtaAgentService : IIotOtaAgentService
{
    private readonly System.Timers.Timer _timer;
    private readonly IEnvironmentService _environmentService;
    private readonly IGarvifenCCSAgentService _ccsAgentService;
    /// <summary>
    /// Updates being followed, keyed by resource tag; the timer callback reads and writes it while
    /// StartUpdateAsync may add to it, which ConcurrentDictionary allows.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string/*tag*/, IotOtaInfo> _updateProgress = [];
    /// <summary>
    /// 1 while a poll runs; a tick of the timer that StartUpdateAsync restarted meanwhile is skipped.
    /// </summary>
    private int _polling;

    /// <summary>
    /// 构造一个 <see cref="IotOtaAgentService"/>
    /// </summary>
    public IotOtaAgentService(IGarvifenCCSAgentService ccsAgentService, IEnvironmentService environmentService)
    {
        _ccsAgentService = ccsAgentService;
        _environmentService = environmentService;
        // AutoReset is off, so each start fires once and the callback rearms the timer itself;
        // polling stops when nothing is left to follow.
        _timer = new()
        {
            Interval = 3000,
            AutoReset = false
        };
        _timer.Elapsed += TimerOnElapsed;
    }

    /// <inheritdoc />
    public Task<FlowExecutionResult<CCSResponse<object>>> GetCurrentVersionsAsync() => 
        CcsRequestAsync(_ccsAgentService.GetCurrentVersionsAsync);

    /// <inheritdoc />
    public Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateAsync() =>
        CcsRequestAsync(_ccsAgentService.CheckUpdateAsync);

    /// <inheritdoc />
    public Task<FlowExecutionResult<CCSResponse<object>>> StartUpdateAsync(string resourceTag) =>
        CcsRequestAsync(async agent =>
        {
            var response = await _ccsAgentService.StartUpdateAsync(agent, resourceTag);
            if (response.Success)
            {
                string? dataJsonString = response.Content?.Data?.ToString();
                Log.Message($"[IOT] [OTA] 开始升级 {resourceTag}： {dataJsonString}");
                if (dataJsonString != null)
                {
                    // The start response data must carry the update's tag; without one nothing is
                    // recorded and no polling starts.
                    IotOtaInfo? info = JsonSerializer.Deserialize<IotOtaInfo>(dataJsonString);
                    if (info?.Tag != null)
                    {
                        // A repeated start for the same tag replaces the stored entry rather than
                        // adding a second one.
                        _updateProgress.AddOrUpdate(info.Tag, _ => info, (_, _) => info);
                        _timer.Start();
                    }
                }
            }

            return response;
        });

    /// <inheritdoc />
    public Task<FlowExecutionResult<CCSResponse<object>>> CheckUpdateStatusAsync(string resourceTag) =>
        CcsRequestAsync(agent => _ccsAgentService.CheckUpdateStatusAsync(agent, resourceTag));

    /// <inheritdoc />
    public Task<FlowExecutionResult<CCSResponse<object>>> RebootAsync() =>
        CcsRequestAsync(_ccsAgentService.RebootAsync);
    
    /// <inheritdoc />
    public event EventHandler<IotOtaAgentUpdateProgressEventArgs>? UpdateOtaProgress;



    private async void TimerOnElapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Exchange sets the flag and returns its previous value, so only a callback that saw 0
        // runs the poll.
        if (Interlocked.Exchange(ref _polling, 1) == 1) return;
        try
        {
            foreach (KeyValuePair<string, IotOtaInfo> info in _updateProgress)
            {
                // Each status query goes through CcsRequestAsync again, so the agent is looked up
                // once per tag on every tick.
                var response = await CheckUpdateStatusAsync(info.Key);
                if (response != null && response.Success && response.Content != null)
                {
                    // The raw response content is forwarded as is, before the stored status is
                    // updated from it.
                    UpdateOtaProgress?.Invoke(this, new IotOtaAgentUpdateProgressEventArgs
                    {
                        ResourceTag = info.Key,
                        Data = response.Content
                    });
                    
                    string? dataJsonString = response.Content.Data?.ToString();
                    if (dataJsonString != null)
                    {
                        // The status JSON uses tag, code and downloadProgress; code becomes the
                        // entry's Status, which drives the removal below.
                        var progress = JsonSerializer.Deserialize<CheckUpdateStatus>(dataJsonString);
                        IotOtaInfo? item = progress?.ToIotOtaInfo();
                        if (item != null && item.Tag != null)
                        {
                            // Writing while the foreach above enumerates is allowed for
                            // ConcurrentDictionary, whose enumerator does not throw on concurrent
                            // changes.
                            _updateProgress.AddOrUpdate(item.Tag, _ => item, (_, _) => item);
                        }
                    }
                }
            }

            foreach (var keyValue in _updateProgress.Where(x => x.Value.Status is -1 or 0))
            {
                // The pair overload removes the key only if its value still equals the one seen
                // here under the default comparer, so an entry replaced meanwhile is kept unless
                // the values compare equal.
                _updateProgress.TryRemove(keyValue);
            }
            
            // Example: two tags are polled, one reports code 0 and is removed, the other keeps the
            // count at 1, so the timer fires again after 3000 ms.
            if (_updateProgress.Count > 0)
            {
                _timer.Start();
            }
        }
        catch (Exception exception)
        {
            // An exception skips the rearm above, so polling stops until the next StartUpdateAsync
            // starts the timer; the report is not awaited.
            _ = EsReporter.ReportExceptionAsync(["IOT", "OTA"], $"获取IOT升级进度时发生异常 {exception}");
        }
        finally
        {
            // Cleared in finally so that a failed poll does not block later ticks.
            _polling = 0;
        }
    }
    
    /// <summary>
    /// Every public request passes through here; the error result carries only the code and message
    /// of the agent-not-found case.
    /// </summary>
    private async Task<FlowExecutionResult<CCSResponse<object>>> CcsRequestAsync(Func<CCSAgentInfo, Task<FlowExecutionResult<CCSResponse<object>>>> funcAsync)
    {
        var availableServices = await _environmentService.GetAvailableServicesAsync();
        var agent = availableServices.GetCCSAgent();
        if (agent == null)
        {
            return new()
            {
                ErrorCode = VelsatecAiWebSocketErrorCodes.CallCCSFailedAgentNotFound.Key,
                Message = VelsatecAiWebSocketErrorCodes.CallCCSFailedAgentNotFound.Value
            };
        }
        return await funcAsync(agent);
    }

    public void Dispose()
    {
        _timer.Dispose();
    }

    public class CheckUpdateStatus
    {
        [JsonPropertyName("tag")]
        public string? Tag { get; set; }
        
        [JsonPropertyName("code")]
        public int Code { get; set; }
        
        [JsonPropertyName("downloadProgress")]
        public double DownloadProgress { get; set; }
        
        public IotOtaInfo ToIotOtaInfo()
        {
            return new IotOtaInfo
            {
                Tag = Tag,
                Status = Code,
                DownloadProgress = DownloadProgress,
            };
        }
    }
}

public class IotOtaAgentUpdateProgressEventArgs: EventArgs
{
    /// <summary>
    /// Ota的资源标签
    /// </summary>
    public required string ResourceTag { get; init; }
    
    /// <summary>
    /// Ota的升级进度
    /// </summary>
    public required object Data { get; init; }
}
