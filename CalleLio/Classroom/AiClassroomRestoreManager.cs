/*
 * Keeps a single classroom disaster-recovery record in the DisasterRecovery configuration section,
 * where it is read, overwritten or set to null. Each RecordSaveInfo replaces any earlier record.
 */
using CalleLio.Configuration;
using CalleLio.DisasterRecovery;

namespace CalleLio.Classroom;

/// <summary>
/// 将课堂容灾信息保存在配置 <see cref="IConfigurationService.DisasterRecovery"/> 中
/// </summary>
internal class AiClassroomRestoreManager : IAiClassroomRestoreManager
{
    private readonly IConfigurationService _configurationService;

    public AiClassroomRestoreManager(IConfigurationService configurationService)
    {
        _configurationService = configurationService;
    }

    public DisasterRecoverySaveInfo? GetSaveInfo() => _configurationService.DisasterRecovery.SaveInfo;

    public void RecordSaveInfo(DisasterRecoverySaveInfo disasterRecoverySaveInfo)
    {
        _configurationService.DisasterRecovery.SaveInfo = disasterRecoverySaveInfo;
    }

    /// <summary>
    /// 恢复课堂需要用户、课堂 Id 与分析服务器（或兼容的边缘盒子地址）；没有保存信息（null）时无效
    /// </summary>
    public bool IsValidRecoverySaveInfo(DisasterRecoverySaveInfo saveInfo)
    {
        // A null record returns false through ?. rather than throwing. Once ClassId is non-empty,
        // ClassInfo is known to be non-null, so the second line dereferences it directly.
        return saveInfo?.UserInfo != null && !string.IsNullOrEmpty(saveInfo.ClassInfo?.ClassId)
            && (saveInfo.GarvifenServerInfo != null || saveInfo.ClassInfo.EnvironmentInfo?.EdgeBoxUrl != null);
    }

    public void ClearSaveInfo()
    {
        _configurationService.DisasterRecovery.SaveInfo = null;
    }
}
