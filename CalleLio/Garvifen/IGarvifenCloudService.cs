using System.Threading.Tasks;

namespace CalleLio.Garvifen;

/// <summary>
/// Queries the cloud account service about user status.
/// </summary>
public interface IGarvifenCloudService
{
    /// <summary>
    /// 检查是否标记为教研云新用户
    /// </summary>
    /// <param name="token">账号令牌</param>
    /// <returns></returns>
    Task<bool> CheckIsNewUserAsync(string token);
}
