using System.Text.Json;
using System.Text.Json.Serialization;
using CalleLio.Classroom.Models;
using CalleLio.DisasterRecovery;
using CalleLio.Logging;

namespace CalleLio.Classroom;

/// <summary>
/// Persists classroom state so that an interrupted class can be restored.
/// </summary>
public interface IAiClassroomRestoreManager
{
    /// <summary>
    /// 获取保存信息
    /// </summary>
    /// <returns></returns>
    DisasterRecoverySaveInfo? GetSaveInfo();

    /// <summary>
    /// 记录保存信息
    /// </summary>
    /// <param name="disasterRecoverySaveInfo"></param>
    void RecordSaveInfo(DisasterRecoverySaveInfo disasterRecoverySaveInfo);
    
    /// <summary>
    /// 是否有效的保存信息
    /// </summary>
    /// <param name="saveInfo"></param>
    /// <returns></returns>
    bool IsValidRecoverySaveInfo(DisasterRecoverySaveInfo saveInfo);

    /// <summary>
    /// 清除保存信息
    /// </summary>
    void ClearSaveInfo();
}
