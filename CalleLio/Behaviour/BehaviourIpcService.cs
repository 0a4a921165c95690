/*
 * Exchanges courseware and slide data with the whiteboard process over named pipes and passes it
 * to the classroom service. A server pipe answers the whiteboard's request for this process's id
 * and accepts its update notifications. A notification is forwarded only when it is addressed to
 * this process and a class is recording. When a classroom starts, the service also asks running
 * whiteboard processes directly for their current courseware, shifts future-dated slide
 * timestamps, and enqueues the first usable answer marked as proactively acquired. Initialize must
 * be called to register the handlers and start the server; Dispose only unsubscribes from the
 * start event.
 */
using System;
using System.Diagnostics;
using System.Text.Json;
using System.Threading.Tasks;
using dotnetCampus.Ipc.IpcRouteds.DirectRouteds;
using dotnetCampus.Ipc.Pipes;
using CalleLio.Behaviour.Models;
using CalleLio.Classroom;
using CalleLio.Classroom.Models;
using CalleLio.Configuration;
using CalleLio.Ipc;
using CalleLio.Logging;

namespace CalleLio.Behaviour;

/// <summary>
/// 与希沃白板通过IPC进行通信
/// </summary>
class BehaviourIpcService : IBehaviourIpcService
{
    /// <summary>
    /// Source of the ClassroomStarted event and destination of every enqueued batch.
    /// </summary>
    private readonly IAiClassroomService _classroomService;

    /// <summary>
    /// Name used to find whiteboard processes; their ids complete the client pipe names.
    /// </summary>
    private const string NorvavanNoteProcessName = "easinote"; // 进程名称

    // 管道名称
    private const string ServerAddress = $"easinote_analysis_server_v1";
    /// <summary>
    /// A client pipe name is this prefix plus the process id; for id 4312 the suffix is "4312".
    /// </summary>
    private const string ClientAddressPrefix = $"easinote_analysis_client_v1_";

    // 发送关键字
    private const string UpdateBehaviourInfo = nameof(UpdateBehaviourInfo); // 告知课件信息更新
    private const string RequestCoursewareInfo = nameof(RequestCoursewareInfo); // 请求课件信息
    private const string RequestBehaviourServerInfo = nameof(RequestBehaviourServerInfo); // 请求服务通信信息

    /// <summary>
    /// Router over the server pipe; its handlers are registered in Initialize.
    /// </summary>
    private readonly JsonIpcDirectRoutedProvider _server;

    public BehaviourIpcService(IConfigurationService configurationService, IAiClassroomService classroomService)
    {
        _classroomService = classroomService;
        // LocalOneByOne makes the IPC library schedule incoming handling one item at a time.
        _server = new(new IpcProvider(ServerAddress, IpcConfigurationFactory.CreateDefaultConfiguration(configurationService.Debug.IpcDebugLogEnabled) with
            {
                IpcTaskScheduling = dotnetCampus.Ipc.Threading.IpcTaskScheduling.LocalOneByOne
            }));
        // Removed again in Dispose.
        _classroomService.ClassroomStarted += OnClassroomStarted;
        Log.Message("[服务初始化] [BehaviourIpcService] 授课行为IPC服务已加载");
    }

    /// <summary>
    /// 初始化Ipc处理的回调
    /// </summary>
    public void Initialize()
    {
        // The request handler returns a reply; the notify handler only receives updates and sends
        // nothing back.
        _server.AddRequestHandler<BehaviourPipeIpcServerInfo>(RequestBehaviourServerInfo, OnResponseBehaviourServerInfo);
        _server.AddNotifyHandler<BehaviourPipeIpcAnalysisData>(UpdateBehaviourInfo, OnUpdateBehaviourInfo);
        _server.StartServer();
    }
    
    /// <summary>
    /// 课程开启时获取当前希沃白板软件状态
    /// </summary>
    private void OnClassroomStarted(object? sender, AiClassroomStartedEventArgs e)
    {
        // Started without awaiting, so the start event is not held up by pipe connections and
        // requests, each of which may wait up to a second.
        _ = TryGetBehaviourAnalysisDataOnWindowsAsync();
    }
    
    private async Task TryGetBehaviourAnalysisDataOnWindowsAsync()
    {
        // Process lookup and the pipe query run only on Windows; on other systems nothing is
        // enqueued.
        if (OperatingSystem.IsWindows())
        {
            var proactiveData = await TryGetBehaviourAnalysisData();
            if (proactiveData is not null)
            {
                _classroomService.EnqueueBehaviourAnalysisData(proactiveData);
            }
        }
    }

    /// <summary>
    /// 尝试主动向希沃白板发送课件信息请求
    /// </summary>
    private async Task<ClassroomBehaviourAnalysisData?> TryGetBehaviourAnalysisData()
    {
        // The same one-second limit applies to the whole connect phase and to each courseware
        // request.
        var ipcConnectTimeOut = TimeSpan.FromSeconds(1);
        // With no matching process the task list is empty: WhenAll completes at once and the
        // method returns null.
        var processes = Process.GetProcessesByName(NorvavanNoteProcessName);
        var taskList = new Task[processes.Length];
        for (int i = 0; i < processes.Length; i++)
        {
            // A connection to every found process is started at the same time.
            taskList[i] = _server.GetAndConnectClientAsync(ClientAddressPrefix + processes[i].Id.ToString());
        }

        try
        {
            // 防止一些进程在连接时卡住
            await Task.WhenAll(taskList).WaitAsync(ipcConnectTimeOut);
        }
        catch (Exception)
        {
            // A process that failed to connect or timed out is skipped below; the others are queried.
        }

        // 目前由于白板并没有实现多进程，因此只需要拿到一个就行
        foreach (var task in taskList)
        {
            // Checking the status first means .Result never blocks; the type pattern yields the
            // typed client.
            if (task.Status == TaskStatus.RanToCompletion && 
                task is Task<JsonIpcDirectRoutedClientProxy> connectTask)
            {
                var client = connectTask.Result;
                try
                {
                    var analysisData = await client
                        .GetResponseAsync<BehaviourPipeIpcAnalysisData?>(RequestCoursewareInfo)
                        .WaitAsync(ipcConnectTimeOut);
                    // Only SwitchSlide entries are rewritten; all other entries are passed on
                    // unchanged.
                    if (analysisData?.BehaviourInfos is not null)
                    {
                        foreach (var behaviourInfo in analysisData.BehaviourInfos)
                        {
                            if (behaviourInfo.Key == BehaviourKeys.SwitchSlide)
                            {
                                var switchSlideInfo = JsonSerializer.Deserialize<ClassroomSwitchSlideInfo?>(behaviourInfo.Argument);
                                if (switchSlideInfo is not null)
                                {
                                    // Example: at a local offset of +8 h (28,800,000 ms), a
                                    // timestamp 28,790,000 ms ahead of now is reduced to 10,000 ms
                                    // before now; a timestamp not in the future is kept as it is.
                                    if (switchSlideInfo.Timestamp > DateTimeOffset.Now.ToUnixTimeMilliseconds())
                                    {
                                        // 希沃白板输出的是UTC时间，实际需要的是本地时间，转换后保存到待上传时间中
                                        var offset = DateTime.Now - DateTime.UtcNow;
                                        switchSlideInfo.Timestamp -= (long)offset.TotalMilliseconds;
                                    }

                                    // Written back as JSON so the data manager, which deserializes
                                    // Argument again, sees the adjusted timestamp.
                                    behaviourInfo.Argument = JsonSerializer.Serialize(switchSlideInfo);
                                }
                            }
                        }
                    }

                    // The first client that answers with courseware info wins; a null answer, or
                    // one without courseware, moves the loop on to the next client.
                    if (analysisData?.CoursewareInfo is not null)
                    {
                        EsReporter.ReportFlowInfoAsync("BehaviourData", "从希沃白板成功获取到当前处于授课状态的课件信息", analysisData);
                        // 主动查询时传入旧的时间数据是为了在切换课件时丢弃旧课件的切页事件使用
                        return new ClassroomBehaviourAnalysisData
                        {
                            IsProactivelyAcquiredData = true,
                            CoursewareInfo = analysisData.CoursewareInfo,
                            BehaviourInfos = analysisData.BehaviourInfos,
                        };
                    }
                }
                catch (Exception exception)
                {
                    // A failure with one client is reported, and the loop goes on to the next
                    // client.
                    EsReporter.ReportExceptionAsync(new[] { "BehaviourData", "EnProcessInfo" }, $"获取课件发生异常. {exception}");
                }
            }
        } // end foreach
        
        return null; // 获取失败
    }
    
    /// <summary>
    /// 白板向UI服务请求Ipc信息回调
    /// </summary>
    /// <returns></returns>
    private Task<BehaviourPipeIpcServerInfo?> OnResponseBehaviourServerInfo()
    {
        // The id returned here is the one later compared with TargetProcessId on incoming
        // notifications.
        return Task.FromResult<BehaviourPipeIpcServerInfo?>(new BehaviourPipeIpcServerInfo
        {
            ProcessId = System.Environment.ProcessId,
        });
    }

    /// <summary>
    /// 接受希沃白板课件信息变更消息回调
    /// </summary>
    /// <param name="analysisData"></param>
    private void OnUpdateBehaviourInfo(BehaviourPipeIpcAnalysisData analysisData)
    {
        // Every notification is reported before any filtering, including those dropped below.
        EsReporter.ReportFlowInfoAsync("BehaviourData", "收到行为信息更新请求", analysisData);

        // 该方法目前由希沃白板端实现
        if (analysisData.TargetProcessId != System.Environment.ProcessId)
        {
            Log.Message($"[BehaviourData] 当前行为信息更新请求将被抛弃，该消息的目标进程不是当前服务进程（{System.Environment.ProcessId}）");
            return;
        }

        // Updates that arrive while no class is recording are discarded.
        if (_classroomService.HasRecordingClass is false)
        {
            Log.Message($"[BehaviourData] 当前行为信息更新请求将被抛弃，当前课堂未开启，不处理白板行为数据");
            return;
        }

        // IsProactivelyAcquiredData stays false, so the data manager accepts this batch even after
        // earlier data.
        var targetData = new ClassroomBehaviourAnalysisData
        {
            CoursewareInfo = analysisData.CoursewareInfo,
            BehaviourInfos = analysisData.BehaviourInfos
        };
        _classroomService.EnqueueBehaviourAnalysisData(targetData);
    }

    public void Dispose()
    {
        _classroomService.ClassroomStarted -= OnClassroomStarted;
    }
}
