/*
 * Buffers behaviour batches from the whiteboard and turns their slide-switch events into per-page
 * usage records sent to the local service. EnqueueBehaviourAnalysisData puts each batch into a
 * concurrent queue under a lock and starts a one-shot timer. TimerOnElapsed drains the queue
 * through UpdateBehaviourInfo and then re-arms. UpdateBehaviourInfo keeps one pending record for
 * the page on screen; each later switch reports that record, with its duration measured up to now,
 * and replaces it. UpdateBehaviourInfoBeforeExit stops the timer, drains what is left and reports
 * the pending record. Dispose turns later enqueues into no-ops.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using CalleLio.Behaviour.Models;
using CalleLio.Garvifen;
using CalleLio.Logging;
using CalleLio.Utils;

namespace CalleLio.Behaviour;

/// <summary>
/// 行为数据管理器
/// </summary>
class BehaviourDataManager : IDisposable
{
    #region Fields

    /// <summary>
    /// Makes the proactive-data check, the enqueue, the flag update and the timer start one step;
    /// it is taken only in EnqueueBehaviourAnalysisData.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Becomes true after the first accepted batch, proactive or not. From then on every batch
    /// flagged IsProactivelyAcquiredData is rejected, so a second proactive batch is dropped as
    /// well.
    /// </summary>
    private bool _receivedAnyData = false;

    /// <summary>
    /// One-shot timer (AutoReset false) that drains the queue about every 5 seconds; the elapsed
    /// handler re-enables it after each drain until the exit.
    /// </summary>
    private readonly System.Timers.Timer _timer;

    /// <summary>
    /// Sent as the recordUid of every business-point report.
    /// </summary>
    private readonly string _virtualClassUid;

    private readonly IGarvifenLocalService _garvifenLocalService;

    /// <summary>
    /// Filled by EnqueueBehaviourAnalysisData and emptied either by the timer handler or by the
    /// final drain before exit.
    /// </summary>
    private readonly ConcurrentQueue<ClassroomBehaviourAnalysisData> _concurrentQueue = new();

    /// <summary>
    /// Open record for the page on screen, waiting for the next switch or for the exit to be
    /// reported. It is null before the first switch and after a switch that has no new slide id.
    /// </summary>
    private GarvifenBehaviourData? _toBeReportedData = null;

    /// <summary>
    /// Set by the final drain before exit; the elapsed handler then neither drains nor re-arms.
    /// </summary>
    private volatile bool _exiting;

    #endregion

    #region 构造函数

    public BehaviourDataManager(string virtualClassUid, IGarvifenLocalService garvifenLocalService)
    {
        _virtualClassUid = virtualClassUid;
        _garvifenLocalService = garvifenLocalService;
        // The timer is not started here; the first accepted batch starts it.
        _timer =  new System.Timers.Timer
        {
            AutoReset = false,
            Interval = 5000d
        };
        // With no synchronizing object set, Elapsed is raised on a thread-pool thread, not the
        // caller's thread.
        _timer.Elapsed += TimerOnElapsed;
    }

    #endregion
    
    /// <summary>
    /// Set only by Dispose; checked by the enqueue and by the exit path before they touch the
    /// timer.
    /// </summary>
    public bool IsDisposed { get; private set; } = false;
    
    public void EnqueueBehaviourAnalysisData(ClassroomBehaviourAnalysisData? analysisData)
    {
        // Null batches, and any batch that arrives after Dispose, are dropped without logging.
        if (IsDisposed || analysisData is null)
        {
            return;
        }

        lock (_lock)
        {
            // Example: a live notification arrives first and sets the flag; a proactive snapshot
            // that arrives later is logged and discarded.
            if (_receivedAnyData && analysisData.IsProactivelyAcquiredData)
            {
                Log.Message($"[BehaviourData] 已经接收到希沃白板的行为数据，将忽略主动问询的数据");
                return;
            }

            Log.Message($"[BehaviourData] EnqueueBehaviourAnalysisData: {JsonSerializer.Serialize(analysisData)}");
            _concurrentQueue.Enqueue(analysisData);
            _receivedAnyData = true;
            // The timer is started only if it is not already pending, so several enqueues within
            // one interval are drained together.
            if (!_timer.Enabled)
            {
                _timer.Start();
            }
        }
    }

    /// <summary>
    /// 退出课堂前保存才行为信息
    /// </summary>
    public async Task UpdateBehaviourInfoBeforeExit()
    {
        // The flag is set and the timer stopped first so the elapsed handler does not drain at
        // the same time as this final drain, nor re-arm the timer.
        _exiting = true;
        // The timer is stopped only when not yet disposed, because Dispose has already stopped and
        // disposed it.
        if (!IsDisposed)
        {
            _timer.Stop();
        }

        // Items are awaited one at a time, so each switch closes the record opened by the switch
        // before it, in queue order.
        while (_concurrentQueue.IsEmpty == false && _concurrentQueue.TryDequeue(out var analysisData))
        {
            await UpdateBehaviourInfo(analysisData);
        }

        // The page still open at exit gets its duration measured up to the moment of this report.
        if (_toBeReportedData is not null)
        {
            await ReportBusinessPointAsync(_toBeReportedData);
        }
    }

    private async void TimerOnElapsed(object? sender, ElapsedEventArgs e)
    {
        try
        {
            // _exiting is checked on every iteration, so once the exit begins the handler takes no
            // more items and leaves them to the final drain.
            while (!_exiting && _concurrentQueue.IsEmpty == false && _concurrentQueue.TryDequeue(out var analysisData))
            {
                await UpdateBehaviourInfo(analysisData);
            }

            // Re-arms the one-shot timer, so draining continues every interval until the exit,
            // Dispose or an exception.
            if (!_exiting)
            {
                _timer.Enabled = true;
            }
        }
        catch (Exception)
        {
            // After an exception the timer stays off until the next enqueue calls Start again.
            _timer.Enabled = false;
        }
    }

    /// <summary>
    /// Handles one batch: only SwitchSlide entries are acted on, and all other keys are ignored.
    /// </summary>
    private async Task UpdateBehaviourInfo(ClassroomBehaviourAnalysisData analysisData)
    {
        try
        {
            // A batch with no courseware info or no behaviour list is reported and skipped whole;
            // the pending record is left unchanged.
            if (analysisData?.CoursewareInfo is null)
            {
                EsReporter.ReportExceptionAsync(new[] { "BehaviourData", nameof(UpdateBehaviourInfo) }, $"更新课件信息失败，课件信息为空.");
                return;
            }

            if (analysisData?.BehaviourInfos is null)
            {
                EsReporter.ReportExceptionAsync(new[] { "BehaviourData", nameof(UpdateBehaviourInfo) }, $"更新课件信息失败，行为信息为空.");
                return;
            }

            // Entries are handled in list order, so the last switch of the batch decides the
            // pending record.
            foreach (var behaviourInfo in analysisData.BehaviourInfos)
            {
                if (behaviourInfo is null)
                {
                    continue;
                }

                // 主动查询时可能会传入旧的切页事件
                if (behaviourInfo.Key == BehaviourKeys.SwitchSlide && behaviourInfo.Argument is not null)
                {
                    // Argument holds the JSON of a ClassroomSwitchSlideInfo, which the IPC service
                    // may have re-serialized with an adjusted timestamp.
                    var switchSlideInfo = JsonSerializer.Deserialize<ClassroomSwitchSlideInfo>(behaviourInfo.Argument);
                    if (string.IsNullOrWhiteSpace(switchSlideInfo?.NewSlideId) && 
                        string.IsNullOrWhiteSpace(switchSlideInfo?.OldSlideId))
                    {
                        // An event with neither an old nor a new slide id is skipped; the later
                        // entries of the batch are still processed.
                        continue;
                    }
                        
                    // Example: if page 3 was opened at 1,000,000 ms and the report runs at
                    // 1,060,000 ms, page 3 is sent with UseDuration 60,000 before the new record
                    // takes its place.
                    if (_toBeReportedData is not null)
                    {
                        await ReportBusinessPointAsync(_toBeReportedData);
                    }

                    // A switch with only an old slide id closes the open page and opens no new
                    // record.
                    if (string.IsNullOrWhiteSpace(switchSlideInfo.NewSlideId))
                    {
                        _toBeReportedData = null;
                    }
                    else
                    {
                        // The new record takes the switch's timestamp and new slide index, and the
                        // courseware version, id and name of its batch.
                        _toBeReportedData = new GarvifenBehaviourData
                        {
                            Timestamp = switchSlideInfo.Timestamp,
                            PageNumber = switchSlideInfo.NewSlideIndex,
                            Version = analysisData.CoursewareInfo.Version,
                            CoursewareId = analysisData.CoursewareInfo.CoursewareId,
                            CoursewareName = analysisData.CoursewareInfo.CoursewareName,
                        };
                    }
                }
            }
        }
        catch (Exception exception)
        {
            // An exception stops the remaining entries of the batch; the pending record keeps
            // whatever state it had reached.
            EsReporter.ReportExceptionAsync(new[] { "BehaviourData", nameof(UpdateBehaviourInfo) }, $"更新课件信息失败. {exception}");
        }
    }

    /// <summary>
    /// Changes the record passed in. Callers ignore the bool result carried by the returned task.
    /// </summary>
    private Task ReportBusinessPointAsync(GarvifenBehaviourData behaviourData)
    {
        // The duration must be computed before the next line replaces the local timestamp.
        // Example: a timestamp of 1,000 ms with now at 4,500 ms gives UseDuration 3,500.
        behaviourData.UseDuration = DateTimeOffset.Now.ToUnixTimeMilliseconds() - behaviourData.Timestamp;
        behaviourData.Timestamp = DateTimeHelper.ToServerTimeStamp(behaviourData.Timestamp);
        
        return _garvifenLocalService.ReportBusinessPointAsync(_virtualClassUid, behaviourData.Timestamp, "coursewarePageUseRecord", behaviourData);
    }

    public void Dispose()
    {
        // The flag is set before the timer is stopped, so later enqueues return before they touch
        // the disposed timer.
        IsDisposed = true;
        _timer.Stop();
        _timer.Dispose();
    }
}
