/*
 * Wraps the start info that a successful StartAsync also returns.
 */
using System;

namespace CalleLio.Classroom.Models;

public class AiClassroomStartedEventArgs(AiClassroomStartInfo classroomInfo) : EventArgs
{
    public AiClassroomStartInfo ClassroomInfo { get; } = classroomInfo;
}
