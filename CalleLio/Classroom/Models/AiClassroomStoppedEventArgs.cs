/*
 * Wraps the end info that a successful StopAsync also returns.
 */
using System;

namespace CalleLio.Classroom.Models;

public class AiClassroomStoppedEventArgs(AiClassroomEndInfo classroomInfo) : EventArgs
{
    public AiClassroomEndInfo ClassroomInfo { get; } = classroomInfo;
}
