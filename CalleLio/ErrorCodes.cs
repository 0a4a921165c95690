/*
 * Level-one error numbers for the recording service, one named constant each. The values fall into
 * bands by area: 9–21 for strategy setup, IPC and missing or failing cameras and microphones;
 * 32–33 for power; 47–49 for school and network; 64–65 for token and user; 80–111 for creating,
 * starting and stopping a class; 160–177 for media capture and strategy health; 186–190 for
 * devices lost during recording; and 192–193 for recording save data.
 */
namespace CalleLio;

/// <summary>
/// 该常量定义在 docs/Designing/服务设计/超级录播接口/接口文档.md
/// 里属于1级错误。技术支持/外驴/教师使用中看到的错误均为1级的
/// 此文件为每一个1级错误定义常量。二级错误暂时不需要
/// 二级错误：待用户操作的错误，非代码内部逻辑引起。如网络断开
/// 一级错误：由服务自身代码产生对但还未开始录课就中断了的错误，如启动录课失败
/// </summary>
public static class ErrorCodes
{
    /// <summary>
    /// 0 is the only value meaning success, and every other constant is an error.
    /// </summary>
    public const int Success = 0;

    /// <summary>
    /// These are const values, so each number is copied into compiled callers, and renumbering one
    /// means rebuilding every assembly that uses it. Numbers must also stay unique, and no two
    /// constants here share a number.
    /// </summary>
    public const int AiStrategyNotInitialize = 9;

    public const int IpcTimeout = 10;

    public const int IpcException = 11;

    public const int UnknownException = 15;

    public const int CameraNotExist = 16;

    public const int TeacherCameraException = 17;

    public const int StudentCameraException = 18;

    public const int MicrophoneNotExist = 21;

    public const int PowerBoxNotExist = 32;

    public const int PowerServiceNotExist = 33;

    public const int UnassociatedSchool = 47;

    public const int NoNetwork = 48;

    public const int NetworkException = 49;

    public const int TokenInvalid = 64;

    public const int VelsatecUserInfoIsNull = 65;

    public const int HasRecordingClient = 80;

    public const int EnvironmentInfoIsNull = 81;

    public const int CreateStrategyFailed = 82;

    public const int RequestCreateClassFailed = 83;

    public const int CreateClassResponseDataException = 84;

    public const int PushStreamFailed = 85;

    public const int RequestStartClassFailed = 86;

    public const int GetIpAddressFailed = 87;

    public const int StartClassUnknownException = 95;

    public const int RecordingClientNotExist = 96;

    public const int RequestStopClassFailed = 97;

    public const int StopClassUnknownException = 111;

    public const int MediaCaptureServiceHostNotFound = 160;

    public const int MediaCaptureServiceUnavailable = 161;

    public const int MediaCaptureServiceException = 162;

    public const int GetDesktopStreamConfigFailed = 163;

    public const int GetCaptureDeviceListFailed = 170;

    public const int CreateStreamFailed = 171;

    public const int DeleteStreamFailed = 172;

    public const int CheckStrategyHealthTimeout = 176;

    public const int CheckStrategyException = 177;
    
    public const int UnableGetDeviceList = 186;

    public const int RecordingMicrophoneDeviceOffline = 187;

    public const int RecordingCameraDeviceOffline = 188;

    public const int RecordingRemoteScCameraDeviceOffline = 189;

    public const int RecordingRemoteTcCameraDeviceOffline = 190;

    public const int DisasterRecoverySaveInfoNotFound = 192;

    public const int DisasterRecoverySaveInfoDeficiency = 193;
}
