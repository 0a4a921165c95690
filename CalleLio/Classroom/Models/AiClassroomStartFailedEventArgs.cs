/*
 * Carries the error code and message of a failed start, copied from the inner start result; the
 * init setters still let an object initializer override the constructor values.
 */
using System;
using System.Text.Json.Serialization;

namespace CalleLio.Classroom.Models;

public class AiClassroomStartFailedEventArgs(int errorCode, string message) : EventArgs
{
    /// <summary>
    /// AI 课堂开启失败码
    /// </summary>
    [JsonPropertyName("errorCode")]
    public int ErrorCode { get; init; } = errorCode;

    /// <summary>
    /// AI 课堂开启失败信息
    /// </summary>
    [JsonPropertyName("message")]
    public string Message { get; init; } = message;
}
