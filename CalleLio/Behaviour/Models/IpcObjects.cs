/*
 * Pipe messages exchanged with the whiteboard: an analysis notification carrying its target
 * process id, courseware and behaviours, and the server-info reply carrying this process's id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using CalleLio.Ipc;

namespace CalleLio.Behaviour.Models;

[IpcDataContract]
internal class BehaviourPipeIpcAnalysisData
{
    /// <summary>
    /// Compared with this process's id on receipt; notifications that do not match are dropped.
    /// </summary>
    [JsonProperty("targetProcessId")]
    public int TargetProcessId { get; set; }
    
    [JsonProperty("coursewareInfoDto")]
    public ClassroomCoursewareInfo CoursewareInfo { get; set; } = null!;
    
    [JsonProperty("behaviourInfos")]
    public IList<ClassroomBehaviourInfo> BehaviourInfos { get; set; } = null!;
}

[IpcDataContract]
internal class BehaviourPipeIpcServerInfo
{
    /// <summary>
    /// 进程ID
    /// </summary>
    [JsonProperty(nameof(ProcessId))]
    public int ProcessId { get; set; }
}
