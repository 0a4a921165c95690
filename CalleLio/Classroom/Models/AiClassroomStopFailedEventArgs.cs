/*
 * Carries the error code and message of a failed stop, copied from the inner stop result; the init
 * setters still let an object initializer override the constructor values.
 */
using System;
using System.Text.Json.Serialization;

namespace CalleLio.Classroom.Models;

public class AiClassroomStopFailedEventArgs(int errorCode, string message) : EventArgs
{
    /// <summary>
    /// AI 课堂结束失败码
    /// </summary>
    [JsonPropertyName("errorCode")]
    public int ErrorCode { get; init; } = errorCode;

    /// <summary>
    /// AI 课堂结束失败信息
    /// </summary>
    [JsonPropertyName("message")]
    public string Message { get; init; } = message;
}
