/*
 * Keeps at most one AI strategy at a time in AiStrategy and drives a class through it. Starting
 * builds a strategy through the selector, runs its create and start steps, and saves recovery data
 * when the strategy supports it. Stopping calls the strategy's stop, then clears the saved data
 * and disposes the strategy, whatever the outcome. The public StartAsync and StopAsync wrap inner
 * flows and raise the matching success or failure event once the flow finishes, while the
 * strategy's health and timeout events are re-raised through subscriptions made at creation and
 * removed at disposal. The recovery methods rebuild a strategy from saved data so that an
 * interrupted class can be resumed or ended.
 */
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Account;
using CalleLio.Classroom.Models;
using CalleLio.DisasterRecovery;
using CalleLio.Environment;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Strategy;
using CalleLio.Strategy.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CalleLio.Classroom;

/// <summary>
/// A class counts as recording only while the current strategy reports IsRunning; IDisposable here
/// only releases that strategy.
/// </summary>
internal class AiClassroomService : IAiClassroomService, IDisposable
{
    /// <summary>
    /// Builds every strategy this service holds, for both a normal start and a recovery.
    /// </summary>
    private readonly IAiStrategySelector _aiStrategySelector;
    /// <summary>
    /// Holds the recovery record: written after a recoverable strategy starts successfully, cleared
    /// at the end of every stop that reaches the strategy, and read back by the recovery methods.
    /// </summary>
    private readonly IAiClassroomRestoreManager _restoreManager;

    public AiClassroomService(
        IAiStrategySelector aiStrategySelector,
        IAiClassroomRestoreManager restoreManager)
    {
        _restoreManager = restoreManager;
        _aiStrategySelector = aiStrategySelector;
        Log.Message("[服务初始化] [AiClassroomService] Ai教室服务已加载");
    }

    /// <summary>
    /// Null before the first start, after a stop that reached the strategy, and after disposal; a
    /// strategy whose create or start step failed stays here, not running, until the next start,
    /// restore or Dispose releases it.
    /// </summary>
    internal IAiStrategy? AiStrategy { get; private set; }

    /// <summary>
    /// 当前是否有正在录制的课堂
    /// </summary>
    public bool HasRecordingClass => AiStrategy?.IsRunning == true;

    /// <summary>
    /// 获取当前课堂的信息，如果没有课堂正在录制，返回 null
    /// </summary>
    /// <param name="garvifenServer"></param>
    /// <param name="mediaProxyServer"></param>
    /// <returns></returns>
    public AiClassroomInfo? GetClassroomInfo(out ServiceEndPoint? garvifenServer,
        out ServiceEndPoint? mediaProxyServer)
    {
        // The endpoints are assigned before the recording check, so callers get whatever servers
        // the current strategy holds even when the method returns null.
        garvifenServer = AiStrategy?.GarvifenServer;
        mediaProxyServer = AiStrategy?.MediaProxyServer;

        if (!HasRecordingClass)
        {
            return null;
        }

        // The declared return type is the abstract base, but the object built is start info, and
        // its token and user id come from the strategy's own Account rather than from a caller
        // argument.
        return new AiClassroomStartInfo
        {
            ClassId = AiStrategy?.Uid,

            Token = AiStrategy?.Account?.Token,
            UserId = AiStrategy?.Account?.UserId,

            IsRecording = AiStrategy?.IsRunning == true,
            MaxDuration = AiStrategy?.MaxDuration ?? 0,
            StartTime = AiStrategy?.StartTime ?? 0,
            StrategyType = AiStrategy?.StrategyType ?? AiStrategyType.Unknown,

            GarvifenServer = garvifenServer?.ToDnsServiceInfo(),
            MediaProxyServer = mediaProxyServer?.ToDnsServiceInfo()
        };
    }

    public event EventHandler<AiClassroomStartedEventArgs>? ClassroomStarted;

    public event EventHandler<AiClassroomStartFailedEventArgs>? ClassroomStartFailed;

    public event EventHandler<AiClassroomStoppedEventArgs>? ClassroomStopped;

    public event EventHandler<AiClassroomStopFailedEventArgs>? ClassroomStopFailed;

    public event EventHandler<AiClassroomHealthChangedEventArgs>? HealthChanged;

    public event EventHandler<AiClassroomTimeoutEventArgs>? ClassroomTimeout;

    /// <summary>
    /// 开始 AI 课堂
    /// </summary>
    /// <param name="serviceInfo">需要使用的AI服务器信息</param>
    /// <param name="accountInfo">需要使用的账号信息</param>
    /// <param name="bizCode"></param>
    /// <returns>执行流程结果</returns>
    public async Task<FlowExecutionResult<AiClassroomStartInfo>> StartAsync(
        AvailabilityServiceInfo serviceInfo,
        AccountInfo accountInfo, string? bizCode)
    {
        // The inner flow runs to completion first, so event handlers only ever see the final
        // result.
        var innerStartResult = await InnerStartAsync(serviceInfo, accountInfo, bizCode);
        try
        {
            if (innerStartResult.Success)
            {
                // Content is non-null here because the only success path of InnerStartAsync sets
                // it.
                ClassroomStarted?.Invoke(this, new AiClassroomStartedEventArgs(innerStartResult.Content!));
            }
            else
            {
                ClassroomStartFailed?.Invoke(this,
                    new AiClassroomStartFailedEventArgs(innerStartResult.ErrorCode, innerStartResult.Message));
            }
        }
        catch (Exception e)
        {
            // An exception thrown by any subscriber is reported without awaiting and then
            // swallowed, so the caller still receives the flow result.
            _ = EsReporter.ReportExceptionAsync(["AiClassroom", "StartClass"], $"触发课堂开启事件时出现异常：{e}");
        }
        return innerStartResult;
    }

    private async Task<FlowExecutionResult<AiClassroomStartInfo>> InnerStartAsync(
        AvailabilityServiceInfo environmentInfo,
        AccountInfo accountInfo, string? bizCode)
    {
        TrackFlowInfo("开始执行开启课堂的流程");

        // 检查是否有正在录制的课堂，如果有则先结束当前课堂并释放策略
        if (HasRecordingClass)
        {
            TrackStartClassFlowException("", null);

            // StopAsync is the public wrapper, so ending the old class also raises
            // ClassroomStopped or ClassroomStopFailed to subscribers before the new start
            // continues.
            await StopAsync();

            TrackFlowInfo("重新执行开启课堂的流程");
        }

        // 根据传入的服务和账户信息创建一个策略
        DisposeAiStrategy();
        // The dispose call just above releases a strategy that was never running, which StopAsync
        // leaves in place; CreateAiStrategy returns null when the selector builds nothing.
        AiStrategy = CreateAiStrategy(environmentInfo, accountInfo, bizCode);
        if (AiStrategy == null)
        {
            TrackStartClassFlowException("无法根据服务信息和账号信息创建策略", new { EnvironmentInfo = environmentInfo, Account = accountInfo });
            return new FlowExecutionResult<AiClassroomStartInfo>
            {
                Success = false,
                ErrorCode = ErrorCodes.CreateStrategyFailed,
                Message = "创建策略失败，无法开始课堂"
            };
        }

        // 执行创建课堂
        var createClassResult = await AiStrategy.CreateAsync();
        // On a failed create step the strategy stays in AiStrategy without being disposed; the
        // result keeps the strategy's error code but uses a fixed message.
        if (!createClassResult.Success)
        {
            TrackStartClassFlowException(createClassResult.Message, createClassResult);
            return new FlowExecutionResult<AiClassroomStartInfo>
            {
                Success = false,
                ErrorCode = createClassResult.ErrorCode,
                Message = "创建课堂录制失败"
            };
        }

        // 执行开始课堂
        var startResult = await AiStrategy.StartAsync();

        // Unlike a create failure, a start failure passes on both the strategy's error code and
        // its message.
        if (!startResult.Success)
        {
            TrackStartClassFlowException(startResult.Message, startResult);
            return new FlowExecutionResult<AiClassroomStartInfo>
            {
                Success = false,
                ErrorCode = startResult.ErrorCode,
                Message = startResult.Message
            };
        }

        // 如果有容灾，那么为开启课堂记录容灾参数，用于当主进程退出后的容灾恢复
        if (AiStrategy is IRecoverableStrategy recoverableStrategy)
        {
            // The recovery record is written only after both create and start succeed, so it
            // exists only for a class that actually started.
            var saveInfo = recoverableStrategy.GetAiStrategySaveInfo();
            Log.Message("[StartClass] 检测到可容灾策略，保存容灾环境信息：", saveInfo);
            _restoreManager.RecordSaveInfo(saveInfo);
        }

        // 返回开始课堂需要的信息
        var classroomInfo = new AiClassroomStartInfo
        {
            Token = accountInfo?.Token,
            UserId = accountInfo?.UserId,

            ClassId = AiStrategy.Uid,
            IsRecording = AiStrategy.IsRunning,
            MaxDuration = AiStrategy.MaxDuration,
            StartTime = AiStrategy.StartTime,
            StrategyType = AiStrategy.StrategyType,

            GarvifenServer = AiStrategy.GarvifenServer?.ToDnsServiceInfo(),
            MediaProxyServer = AiStrategy.MediaProxyServer?.ToDnsServiceInfo()
        };

        TrackFlowInfo("成功完成开始课堂的流程");

        return new FlowExecutionResult<AiClassroomStartInfo>
        {
            Success = true,
            Message = "开始课堂成功",
            ErrorCode = ErrorCodes.Success,
            Content = classroomInfo
        };
    }

    /// <summary>
    /// 结束 AI 课堂
    /// </summary>
    /// <returns>执行流程结果</returns>
    public async Task<FlowExecutionResult<AiClassroomEndInfo>> StopAsync()
    {
        var innerStopResult = await InnerStopAsync();
        try
        {
            if (innerStopResult.Success)
            {
                ClassroomStopped?.Invoke(this, new AiClassroomStoppedEventArgs(innerStopResult.Content!));
            }
            else
            {
                ClassroomStopFailed?.Invoke(this,
                    new AiClassroomStopFailedEventArgs(innerStopResult.ErrorCode, innerStopResult.Message));
            }
        }
        catch (Exception e)
        {
            _ = EsReporter.ReportExceptionAsync(["AiClassroom", "StopClass"], $"触发课堂关闭事件时出现异常：{e}");
        }
        return innerStopResult;
    }

    public async Task<FlowExecutionResult<AiClassroomEndInfo>> InnerStopAsync()
    {
        TrackStopClassFlowInfo("开始执行关闭课堂的流程");
        // This guard sits outside the try, so the finally below does not run: no saved info is
        // cleared and a strategy that is not running is not disposed.
        if (AiStrategy == null || !HasRecordingClass)
        {
            TrackStopClassFlowException("", null);
            return new FlowExecutionResult<AiClassroomEndInfo>
            {
                Success = false,
                ErrorCode = ErrorCodes.RecordingClientNotExist,
                Message = "未找到运行中的策略，结束失败"
            };
        }
        try
        {
            // 停止策略
            var result = await AiStrategy.StopAsync();
            // A failed strategy stop is only reported; the method still builds end info and
            // returns the strategy's success flag, code and message together with that content.
            if (!result.Success)
            {
                TrackStopClassFlowException(result.Message, result.Content);
            }

            // 返回结束课堂需要的信息
            var classroomInfo = new AiClassroomEndInfo
            {
                ClassId = AiStrategy?.Uid,
                IsRecording = AiStrategy?.IsRunning == true,
                MaxDuration = AiStrategy?.MaxDuration ?? 0,
                StartTime = AiStrategy?.StartTime ?? 0,
                StrategyType = AiStrategy?.StrategyType ?? AiStrategyType.Unknown,
                IsNewUser = AiStrategy?.Account?.IsNewUser ?? false,
                AlgorithmData = result.Content
            };

            TrackStopClassFlowInfo("成功完成关闭课堂的流程");
            return new FlowExecutionResult<AiClassroomEndInfo>
            {
                ErrorCode = result.ErrorCode,
                Message = result.Message,
                Success = result.Success,
                Content = classroomInfo
            };
        }
        catch (Exception e)
        {
            // Any exception from the strategy's stop becomes a fixed unknown-exception code, and
            // the finally still runs.
            TrackStopClassFlowException("", e);

            return new FlowExecutionResult<AiClassroomEndInfo>
            {
                Success = false,
                ErrorCode = ErrorCodes.StopClassUnknownException,
                Message = "结束课堂失败，发生未知异常"
            };
        }
        finally
        {
            // Runs on success, failure and exception alike, after the return value is built, so
            // every stop that reaches the strategy drops the recovery record and releases the
            // strategy.
            _restoreManager.ClearSaveInfo();
            DisposeAiStrategy();
        }
    }

    /// <summary>
    /// 根据环境和账号信息创建 AI 策略
    /// </summary>
    /// <param name="environmentInfo"></param>
    /// <param name="accountInfo"></param>
    /// <param name="bizCode"></param>
    /// <returns></returns>
    private IAiStrategy? CreateAiStrategy(
        AvailabilityServiceInfo environmentInfo, AccountInfo? accountInfo, string? bizCode)
    {
        // The selector builds the strategy from the environment, account and business code; a null
        // result is passed back so the caller can fail or report it.
        var strategy = _aiStrategySelector.CreateAppStrategy(new AiStrategyBuildConfiguration
        {
            EnvironmentInfo = environmentInfo,
            AccountInfo = accountInfo,
            BizCode = bizCode
        });
        if (strategy == null)
        {
            return null;
        }
        // Each subscription here is removed in DisposeAiStrategy; keeping the two in step stops a
        // released strategy from still raising this service's events.
        strategy.HealthChanged += OnStrategyHealthChanged;
        strategy.ClassroomTimeout += OnStrategyClassroomTimeout;
        return strategy;
    }

    // The strategy's events are passed on to the handlers subscribed at the time they are raised.
    private void OnStrategyHealthChanged(object? sender, AiClassroomHealthChangedEventArgs e) => HealthChanged?.Invoke(sender, e);

    /// <summary>
    /// The sender is passed through unchanged, so handlers receive the strategy rather than this
    /// service as sender.
    /// </summary>
    private void OnStrategyClassroomTimeout(object? sender, AiClassroomTimeoutEventArgs e) => ClassroomTimeout?.Invoke(sender, e);

    private void DisposeAiStrategy()
    {
        // Returns at once when no strategy is held, so it can be called freely before creating a
        // new one and from Dispose.
        if (AiStrategy == null)
        {
            return;
        }
        Log.Message("[StopClass] 开始释放AI策略");
        AiStrategy.HealthChanged -= OnStrategyHealthChanged;
        AiStrategy.ClassroomTimeout -= OnStrategyClassroomTimeout;
        AiStrategy?.Dispose();
        // Clearing the reference makes HasRecordingClass false at once.
        AiStrategy = null;
        Log.Message("[StopClass] AI策略已释放");
    }

    #region 恢复课堂

    /// <summary>
    /// 获取保存的课堂容灾信息
    /// </summary>
    /// <returns>如果为 null 则没有保存的课堂容灾信息</returns>
    public DisasterRecoverySaveInfo? GetRecoverySaveInfo()
    {
        return _restoreManager.GetSaveInfo();
    }

    /// <summary>
    /// 检查给出的容灾保存信息是否有效
    /// </summary>
    /// <returns></returns>
    public bool IsValidRecoverySaveInfo(DisasterRecoverySaveInfo saveInfo)
    {
        return _restoreManager.IsValidRecoverySaveInfo(saveInfo);
    }

    /// <summary>
    /// 直接停止容灾课堂
    /// </summary>
    /// <param name="recoverySaveInfo"></param>
    /// <returns></returns>
    public async Task StopRecoveryClassroomAsync(DisasterRecoverySaveInfo recoverySaveInfo)
    {
        // Restoring first puts the saved class back into AiStrategy so that the ordinary stop
        // flow, with its events and record clearing, can end it; if the restore leaves nothing
        // running, nothing is stopped.
        TryRestoreRecoveryClassroom(recoverySaveInfo);

        if (HasRecordingClass)
        {
            await StopAsync();
        }
    }

    /// <summary>
    /// 尝试恢复容灾课堂
    /// </summary>
    /// <param name="recoverySaveInfo"></param>
    public void TryRestoreRecoveryClassroom(DisasterRecoverySaveInfo recoverySaveInfo)
    {
        // Every failure, exceptions included, is only reported without awaiting; the method
        // returns normally, and the outcome shows only in AiStrategy and HasRecordingClass.
        try
        {
            // 如果当前已经有课堂在录制中，那么就不再恢复容灾课堂
            if (HasRecordingClass)
            {
                _ = EsReporter.ReportExceptionAsync(["AiClassroom", "Recovery"], "当前已有课堂正在录制中，无法恢复容灾课堂");
                return;
            }

            // 如果容灾信息无效，那么也不恢复
            if (recoverySaveInfo == null || !IsValidRecoverySaveInfo(recoverySaveInfo))
            {
                _ = EsReporter.ReportExceptionAsync(["AiClassroom", "Recovery"], "无效的容灾环境信息，无法恢复容灾课堂");
                return;
            }

            // 释放当前可能存在的策略
            DisposeAiStrategy();

            // UserInfo is dereferenced without a check; a null value throws and ends up in the
            // catch below.
            var accountInfo = GetRecoveryAccountInfo(recoverySaveInfo.UserInfo!);

            // 获取容灾环境信息
            AvailabilityServiceInfo? recoveryEnvironmentServiceInfo;
            // A saved EdgeBoxUrl selects the compatibility path, which rebuilds a DF15 environment
            // from that URL and the saved camera list instead of from the saved server records.
            if (recoverySaveInfo.ClassInfo?.EnvironmentInfo?.EdgeBoxUrl != null)
            {
                _ = EsReporter.ReportFlowInfoAsync("Recovery", "执行兼容性容灾恢复");
                // 兼容性容灾策略
                var edgeBoxEnvironmentInfo = recoverySaveInfo.ClassInfo.EnvironmentInfo;
                var hostInfo = edgeBoxEnvironmentInfo.EdgeBoxUrl!.Split(':');
                // Each saved camera becomes an endpoint on the edge box host with no port, its
                // stream protocol stored under the rtsp key and a missing name replaced by an
                // empty string.
                var cameras = edgeBoxEnvironmentInfo.CameraServiceInfos.Select((x) => new ServiceEndPoint()
                {
                    Name = x.Name ?? string.Empty,
                    Type = "_camera._tcp.",
                    HostInfo = new ServiceEndPointHostInfo
                    {
                        Address = hostInfo[0],
                        Host = hostInfo[0]
                    },
                    Properties =
                    [
                        new ServiceEndPointProperty()
                        {
                            Key = "rtsp"
                            , Value = x.StreamProtocol
                        }
                    ]
                }).ToList();
                // DF15 = { ... } is a nested object initializer: it sets properties on the DF15
                // instance the constructor already created rather than assigning a new one, so it
                // relies on DF15 being non-null after construction.
                recoveryEnvironmentServiceInfo = new AvailabilityServiceInfo()
                {
                    DF15 =
                    {
                        Garvifen = new ServiceEndPoint()
                        {
                            Name = "RestoreRecovery",
                            Type = "_edgeBox._tcp.",
                            HostInfo = new ServiceEndPointHostInfo()
                            {
                                Address = hostInfo[0],
                                Host = hostInfo[0],
                                Port = int.Parse(hostInfo[1])
                            }
                        },
                        Cameras = cameras,
                    }
                };
            }
            else 
            {
                recoveryEnvironmentServiceInfo = GetRecoveryEnvironmentServiceInfo(recoverySaveInfo);
            }
            // Only the non-compatibility path can yield null here, when no Garvifen server was
            // saved.
            if (recoveryEnvironmentServiceInfo == null)
            {
                _ = EsReporter.ReportExceptionAsync(["AiClassroom", "Recovery"], "无法获取容灾环境信息，无法恢复容灾课堂");
                return;
            }

            var bizCode = recoverySaveInfo.ClassInfo?.BizCode;
            // CreateAiStrategy can return null; null is not IRecoverableStrategy, so that case
            // falls into the unsupported branch, where the dispose does nothing.
            AiStrategy = CreateAiStrategy(recoveryEnvironmentServiceInfo, accountInfo, bizCode);
            if (AiStrategy is IRecoverableStrategy recoverableStrategy)
            {
                // The strategy restores its own state from the saved info; whether it then reports
                // IsRunning decides HasRecordingClass.
                recoverableStrategy.RecoveryAiStrategyBySaveInfo(recoverySaveInfo);
            }
            else
            {
                _ = EsReporter.ReportExceptionAsync(["AiClassroom", "Recovery"], "无法恢复容灾课堂，策略不支持恢复功能");
                // A strategy that cannot recover is released at once so it does not linger as a
                // current strategy that is not running.
                DisposeAiStrategy();
            }
        }
        catch (Exception e)
        {
            _ = EsReporter.ReportExceptionAsync(["AiClassroom", "Recovery"],
                $"恢复容灾课堂执行中发生异常 {e}");
        }
    }

    /// <summary>
    /// 根据容灾信息获取账号信息
    /// </summary>
    /// <param name="userSaveInfo"></param>
    /// <returns></returns>
    private AccountInfo GetRecoveryAccountInfo(DisasterRecoveryUserSaveInfo userSaveInfo)
    {
        return new AccountInfo
        {
            UserId = userSaveInfo.UserId,
            Token = userSaveInfo.UserToken
        };
    }

    /// <summary>
    /// 根据容灾信息获取环境信息
    /// </summary>
    /// <param name="saveInfo"></param>
    /// <returns></returns>
    private AvailabilityServiceInfo? GetRecoveryEnvironmentServiceInfo(DisasterRecoverySaveInfo saveInfo)
    {
        var garvifenServer = saveInfo.GarvifenServerInfo;
        var mediaProxyServer = saveInfo.MediaProxyServerInfo;
        // Returns null only when no Garvifen server was saved; the media proxy and the cameras may
        // be null and are stored as they are.
        if (garvifenServer == null)
        {
            return null;
        }

        var cameras = saveInfo.DeviceInfo?.Webcams;
        var result = new AvailabilityServiceInfo();
        // The service group is chosen by an exact match on the saved Garvifen type string,
        // trailing dot included; any other type returns an environment with no group filled rather
        // than null.
        switch (garvifenServer.Type)
        {
            case "_edgeBox._tcp.":
            {
                result.DF15.Cameras = cameras;
                result.DF15.Garvifen = garvifenServer;
                result.DF15.MediaProxy = mediaProxyServer;
                break;
            }
            case "_edgeBox-df16._tcp.":
            {
                result.DF16.Cameras = cameras;
                result.DF16.Garvifen = garvifenServer;
                result.DF16.MediaProxy = mediaProxyServer;
                break;
            }
            case "_norvavanInsight._tcp.":
            {
                result.NorvavanInsight.Cameras = cameras;
                result.NorvavanInsight.Garvifen = garvifenServer;
                result.NorvavanInsight.MediaProxy = mediaProxyServer;
                break;
            }
        }

        return result;
    }

    #endregion 恢复课堂

    public void EnqueueBehaviourAnalysisData(Behaviour.Models.ClassroomBehaviourAnalysisData analysisData)
    {
        // Data that arrives while no class is recording is dropped without notice.
        if (HasRecordingClass)
        {
            AiStrategy?.EnqueueBehaviourAnalysisData(analysisData);
        }
    }

    public void Dispose()
    {
        // Only releases the strategy; the restore manager's saved info is left as it is.
        DisposeAiStrategy();
    }

    #region 私有方法

    /// <summary>
    /// The tracking helpers discard the reporting task, so the calling flow does not wait for it.
    /// </summary>
    internal static void TrackFlowInfo(string message)
    {
        _ = EsReporter.ReportFlowInfoAsync("StartClass", message);
    }

    internal static void TrackStartClassFlowException(string message, object? data)
    {
        // A blank or whitespace message gives just the prefix; otherwise the message is appended
        // after a full-width comma, so "x" becomes 开启课堂失败，x.
        var finalMessage = string.IsNullOrWhiteSpace(message) ? "开启课堂失败" : "开启课堂失败，" + message;
        // The overload that takes data is used only when there is something to attach.
        if (data == null)
        {
            _ = EsReporter.ReportExceptionAsync(["AiClassroom", "StartClass"], finalMessage);
        }
        else
        {
            _ = EsReporter.ReportExceptionAsync(["AiClassroom", "StartClass"], finalMessage, data);
        }
    }

    internal static void TrackStopClassFlowInfo(string message)
    {
        _ = EsReporter.ReportFlowInfoAsync("StopClass", message);
    }

    internal static void TrackStopClassFlowException(string message, object? data)
    {
        // Follows the same message rule as the start variant, with the stop prefix.
        var finalMessage = string.IsNullOrWhiteSpace(message) ? "结束课堂失败" : "结束课堂失败，" + message;
        if (data == null)
        {
            _ = EsReporter.ReportExceptionAsync(["AiClassroom", "StopClass"], finalMessage);
        }
        else
        {
            _ = EsReporter.ReportExceptionAsync(["AiClassroom", "StopClass"], finalMessage, data);
        }
    }

    #endregion 私有方法
}
