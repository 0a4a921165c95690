/*
 * Bridges classroom service notifications to Feedback WebSocket events. Initialize attaches six
 * handlers and Dispose detaches the same six, so the two lists must be kept in step. Started and
 * stopped events use the compatible payload and carry only the classroom info. Failure events send
 * their whole event args. Timeout and health events send selected fields.
 */
using CalleLio.Classroom;
using CalleLio.Classroom.Models;

namespace CalleLio.WebSocket.Event.Handlers;

/// <summary>
/// Feedback WebSocket 事件的事件处理程序
/// </summary>
internal class VelsatecAiWebSocketFeedbackEventHandler : VelsatecAiWebSocketEventHandler
{
    private readonly IAiClassroomService _classroomService;

    /// <summary>
    /// 实例化 Feedback WebSocket 事件的事件处理程序
    /// </summary>
    /// <param name="classroomService"></param>
    public VelsatecAiWebSocketFeedbackEventHandler(IAiClassroomService classroomService)
    {
        _classroomService = classroomService;
    }

    /// <summary>
    /// 模块名称
    /// </summary>
    public override string ModuleName => "Feedback";

    /// <summary>
    /// 初始化 Feedback WebSocket 事件处理器
    /// </summary>
    public override void Initialize()
    {
        // A handler added here but not removed in Dispose keeps this object referenced by the
        // service, and events keep flowing after disposal.
        _classroomService.ClassroomStarted += ClassroomServiceOnClassroomStarted;
        _classroomService.ClassroomStartFailed += ClassroomServiceOnClassroomStartFailed;
        _classroomService.ClassroomStopped += ClassroomServiceOnClassroomStopped;
        _classroomService.ClassroomStopFailed += ClassroomServiceOnClassroomStopFailed;
        _classroomService.ClassroomTimeout += ClassroomServiceOnClassroomTimeout;
        _classroomService.HealthChanged += ClassroomServiceOnHealthChanged;
    }

    /// <summary>
    /// 释放资源
    /// </summary>
    public override void Dispose()
    {
        _classroomService.ClassroomStarted -= ClassroomServiceOnClassroomStarted;
        _classroomService.ClassroomStartFailed -= ClassroomServiceOnClassroomStartFailed;
        _classroomService.ClassroomStopped -= ClassroomServiceOnClassroomStopped;
        _classroomService.ClassroomStopFailed -= ClassroomServiceOnClassroomStopFailed;
        _classroomService.ClassroomTimeout -= ClassroomServiceOnClassroomTimeout;
        _classroomService.HealthChanged -= ClassroomServiceOnHealthChanged;
    }

    private void ClassroomServiceOnClassroomStarted(object? sender, AiClassroomStartedEventArgs e)
    {
        // Only the classroom info is sent, in the compatible format that also duplicates params
        // under result.
        OnCompatibleEventTriggered("ClassStarted", e.ClassroomInfo);
    }

    private void ClassroomServiceOnClassroomStartFailed(object? sender, AiClassroomStartFailedEventArgs e)
    {
        // The whole event args object is serialized as the data, so all of its public properties
        // reach clients.
        OnEventTriggered("ClassStartFailed", e);
    }

    private void ClassroomServiceOnClassroomStopped(object? sender, AiClassroomStoppedEventArgs e)
    {
        OnCompatibleEventTriggered("ClassStopped", e.ClassroomInfo);
    }

    private void ClassroomServiceOnClassroomStopFailed(object? sender, AiClassroomStopFailedEventArgs e)
    {
        OnEventTriggered("ClassStopFailed", e);
    }

    private void ClassroomServiceOnClassroomTimeout(object? sender, AiClassroomTimeoutEventArgs e)
    {
        // Timeouts that have not reached the maximum duration are not published at all.
        if (!e.ReachMaximumDuration) return;
        OnEventTriggered("ClassTimeout", new { ClassId = e.ClassId, StartTime = e.StartTime, MaxDuration = e.MaxDuration });
    }

    private void ClassroomServiceOnHealthChanged(object? sender, AiClassroomHealthChangedEventArgs e)
    {
        // The anonymous object limits the payload to health, message and error code.
        OnEventTriggered("ClassHealthChanged",
            new { Health = e.Health, Message = e.Message, ErrorCode = e.ErrorCode });
    }
}
