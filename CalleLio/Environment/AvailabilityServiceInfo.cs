/*
 * Holds the endpoints that service discovery reports for three groups, each with an analysis
 * service, its agent, a media proxy and cameras, and derives from them which agent to call and
 * whether it changed. The extensions here choose the DF16 group first and fall back to DF15 only
 * when DF16 has no Garvifen endpoint. They do not consult NorvavanInsight. Change checks compare
 * endpoints through IsServiceChanged and compare cameras only by presence and count.
 */
using CalleLio.Garvifen;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Environment;

/// <summary>
/// The three groups are created with the object and cannot be replaced, so callers can read them
/// without null checks; only the endpoint properties inside them change.
/// </summary>
public class AvailabilityServiceInfo
{
    /// <summary>
    /// DF15第一组可用服务和代理
    /// </summary>
    public AvailabilityServiceGroup DF15 { get; } = new();
    /// <summary>
    /// DF16第二组可用服务和代理
    /// </summary>
    public AvailabilityServiceGroup DF16 { get; } = new();
    /// <summary>
    /// 视频洞察服务和代理
    /// </summary>
    public AvailabilityServiceGroup NorvavanInsight { get; } = new();
}

/// <summary>
/// 教学分析和摄像头可用状态类
/// </summary>
public class AvailabilityServiceGroup
{
    /// <summary>
    /// 教学分析服务是否可用
    /// </summary>
    public bool IsGarvifenExist => Garvifen != null;

    /// <summary>
    /// 教学分析服务地址和端口
    /// </summary>
    public ServiceDiscovery.ServiceEndPoint? Garvifen { get; set; }

    /// <summary>
    /// 教学服务代理地址和端口
    /// </summary>
    public ServiceDiscovery.ServiceEndPoint? Agent { get; set; }

    /// <summary>
    /// 视频代理服务地址和端口
    /// </summary>
    public ServiceDiscovery.ServiceEndPoint? MediaProxy { get; set; }

    /// <summary>
    /// 摄像头的地址和端口
    /// </summary>
    public IList<ServiceDiscovery.ServiceEndPoint>? Cameras { get; set; }

    /// <summary>
    /// 服务是否发生了改变
    /// </summary>
    public bool IsServiceChanged(AvailabilityServiceGroup otherServiceGroup)
    {
        // Endpoints are compared in the order Garvifen, Agent, MediaProxy, and the first
        // difference ends the check.
        if(Garvifen.IsServiceChanged(otherServiceGroup.Garvifen))
            return true;
        
        if(Agent.IsServiceChanged(otherServiceGroup.Agent))
            return true;

        if(MediaProxy.IsServiceChanged(otherServiceGroup.MediaProxy))
            return true;

        // A null list and an empty list count as different: with Cameras null and the other group
        // holding zero cameras this returns true, though neither has a camera.
        if (Cameras == null && otherServiceGroup.Cameras != null || Cameras != null && otherServiceGroup.Cameras == null)
            return true;
        // Only the count is compared, so two lists of two cameras each with different endpoints
        // are reported as unchanged; when both lists are null both counts are null and equal.
        if (Cameras?.Count != otherServiceGroup.Cameras?.Count)
            return true;

        return false;
    }
}

public static class AvailabilityServiceInfoExtension
{
    /// <summary>
    /// Returns agent info for DF16 when DF16 has a Garvifen endpoint, else for DF15 under the same
    /// test, else null. The group's Agent itself is not tested, so a group with Garvifen but no
    /// Agent still wins the choice.
    /// </summary>
    public static CCSAgentInfo? GetCCSAgent(this AvailabilityServiceInfo availabilityServiceInfo)
    {
        var df16 = availabilityServiceInfo.DF16;
        if (df16.IsGarvifenExist)
        {
            return CCSAgentInfo.Create(df16.Agent);
        }

        var df15 = availabilityServiceInfo.DF15;
        if (df15.IsGarvifenExist)
        {
            return CCSAgentInfo.Create(df15.Agent);
        }

        return null;
    }

    /// <summary>
    /// Uses the same DF16-then-DF15 choice as GetCCSAgent. When neither group has Garvifen, it
    /// compares a null new endpoint against the old one.
    /// </summary>
    public static CCSServiceChangedInfo CreateCCSAgentChangedInfo(this AvailabilityServiceInfo availabilityServiceInfo, ServiceDiscovery.ServiceEndPoint? oldCCSAgent)
    {
        var df16 = availabilityServiceInfo.DF16;
        if (df16.IsGarvifenExist)
        {
            return CreateCCSServiceChangedInfo(df16.Agent, oldCCSAgent);
        }

        var df15 = availabilityServiceInfo.DF15;
        if (df15.IsGarvifenExist)
        {
            return CreateCCSServiceChangedInfo(df15.Agent, oldCCSAgent);
        }
        
        return CreateCCSServiceChangedInfo(null, oldCCSAgent);
    }

    private static CCSServiceChangedInfo CreateCCSServiceChangedInfo(ServiceDiscovery.ServiceEndPoint? newServiceEndPoint, ServiceDiscovery.ServiceEndPoint? oldCCSAgent)
    {
        CCSServiceChangedInfo ccsServiceChangedInfo = new()
        {
            HasChanged = false,
            NewServiceEndPoint = newServiceEndPoint,
            NewItem = CCSAgentInfo.Create(newServiceEndPoint),
            OldItem = CCSAgentInfo.Create(oldCCSAgent),
        };
        
        // Cases: both null gives no change; a null new endpoint with an old agent means the agent
        // went away and counts as a change; otherwise the endpoint comparison decides.
        if (newServiceEndPoint == null)
        {
            if (oldCCSAgent == null)
            {
                return ccsServiceChangedInfo;
            }

            ccsServiceChangedInfo.HasChanged = true;
            return ccsServiceChangedInfo; 
        }

        if (newServiceEndPoint.IsServiceChanged(oldCCSAgent))
        {
            ccsServiceChangedInfo.HasChanged = true;
        }

        return ccsServiceChangedInfo;
    }
}

/// <summary>
/// Result of comparing the selected agent endpoint with the previous one; NewItem and OldItem are
/// built from the new and old endpoints even when HasChanged is false.
/// </summary>
public class CCSServiceChangedInfo
{
    public bool HasChanged { get; set; }
    public CCSAgentInfo? NewItem { get; set; }
    public CCSAgentInfo? OldItem { get; set; }
    
    /// <summary>
    /// 新的和服务发现看到的<see cref="ServiceDiscovery.ServiceEndPoint"/>，
    /// 本部分作为 <see cref="CCSAgentInfo"/> 的补充。
    /// </summary>
    public ServiceDiscovery.ServiceEndPoint? NewServiceEndPoint { get; set; }
}
