using System;
using System.Threading.Tasks;
using CalleLio.HttpService;
using CalleLio.Behaviour.Models;
using CalleLio.Classroom.Models;
using CalleLio.Garvifen.Models;

namespace CalleLio.Garvifen;

/// <summary>
/// Client of the local analysis server for classroom lifecycle and business-point reporting.
/// </summary>
interface IGarvifenLocalService : IDisposable
{
    /// <summary>
    /// 测试课堂biz_code值
    /// </summary>
    const string TestClassBizCode = "test_class";

    /// <summary>
    /// 2.2.1 虚拟课节上报
    /// </summary>
    /// <returns>liveUid：虚拟课节id，classUid：虚拟课堂id</returns>
    Task<Response<GarvifenCreateClassroomResult>> CreateVirtualClassAsync(CreateVirtualClassParams createVirtualClassParams);
    
    /// <summary>
    /// 3.1.4 开启课堂
    /// </summary>
    /// <returns></returns>
    Task<bool> StartClassroomRecordingAsync(string recordUid, bool isTestClass);
    
    /// <summary>
    /// 3.1.5 结束课堂
    /// </summary>
    /// <returns></returns>
    Task<Response<AiClassroomAlgorithmData>> StopClassroomRecordingAsync(string recordUid, bool isTestClass);
    
    /// <summary>
    /// 2.3.2 检测课堂数据是否存在有效上报数据
    /// </summary>
    /// <returns></returns>
    Task<Response<object>> CheckClassReportValidityAsync(string recordUid, bool isTestClass);
    
    /// <summary>
    /// 3.1.6 课堂健康度检测 - 健康度检查
    /// </summary>
    /// <param name="recordUid"></param>
    /// <param name="isTestClass"></param>
    /// <returns></returns>
    Task<GarvifenClassroomHealthInfo> CheckClassroomHealthAsync(string recordUid, bool isTestClass);

    /// <summary>
    /// 2.1.101 业务点上报
    /// </summary>
    Task<bool> ReportBusinessPointAsync(string recordUid, long startTime, string eventId, object eventData);
}
