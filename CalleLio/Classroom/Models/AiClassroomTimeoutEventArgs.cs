using System;
using CalleLio.Configuration;

namespace CalleLio.Classroom.Models;

/// <summary>
/// AI课堂时间用尽的通知
/// </summary>
public class AiClassroomTimeoutEventArgs : EventArgs
{
    /// <summary>
    /// 用尽类型
    /// </summary>
    public bool ReachMaximumDuration { get; init; }

    /// <summary>
    /// 课堂Id
    /// </summary>
    public string ClassId { get; init; }

    /// <summary>
    /// 课堂开始时间
    /// </summary>
    public long StartTime { get; init; }

    /// <summary>
    /// 课堂最大时长
    /// </summary>
    public int MaxDuration { get; init; }

    /// <summary>
    /// 时间提示设置
    /// </summary>
    public TimePromptConfiguration TimePromptConfiguration { get; init; }
}
