/*
 * An immutable health notification raised by a strategy and forwarded unchanged, sender included,
 * through the service's HealthChanged event.
 */
using System;

namespace CalleLio.Classroom.Models;

/// <summary>
/// AI课堂健康状态改变
/// </summary>
public class AiClassroomHealthChangedEventArgs(bool health, int errorCode, string message) : EventArgs
{
    public bool Health { get; } = health;

    public int ErrorCode { get; } = errorCode;

    public string Message { get; } = message;
}
