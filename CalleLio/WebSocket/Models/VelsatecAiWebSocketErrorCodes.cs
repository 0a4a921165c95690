/*
 * Defines the WebSocket error catalogue as static read-only pairs, each holding a numeric code in
 * Key and its message in Value. Codes are grouped by range: 0 and 1 for success and timeout, 10
 * for general errors, 100s for query and subscription, 120s for call parsing and dispatch, 500 and
 * 600 for unknown and compatibility errors, 1000s for classroom feedback, 4000s for devices and
 * camera streams, and 5000s for CCS calls. Callers such as the call provider pass a pair to result
 * builders, so code and text travel together.
 */
using System.Collections.Generic;

#pragma warning disable 1591
// 定义错误码和错误信息时需要关闭特定的警告
#pragma warning disable format

namespace CalleLio.WebSocket.Models;

/// <summary>
/// 警告：本类的所有枚举只能在 WebSocket 服务使用，请不要在其他地方使用！
/// </summary>
internal static class VelsatecAiWebSocketErrorCodes
{
    /// <summary>
    /// Key 0 is the success code; every other entry describes a failure or timeout.
    /// </summary>
    public static readonly KeyValuePair<int, string> Success = new(
        0, "Success"
    );
    public static readonly KeyValuePair<int, string> Timeout = new(
        1, "Timeout"
    );

    // 通用错误
    public static readonly KeyValuePair<int, string> SslProtocolOnly = new(
        10, "该接口仅支持SSL协议调用"
    );


    // Query 错误
    public static readonly KeyValuePair<int, string> ParseQueryMessageFailed = new(
        100, "解析查询消息失败"
    );
    /// <summary>
    /// The compiler does not enforce unique codes, so a new entry must pick an unused number within
    /// its group's range.
    /// </summary>
    public static readonly KeyValuePair<int, string> NoMatchedQueryPath = new(
        101, "查询语句未找到匹配的路径"
    );
    public static readonly KeyValuePair<int, string> SubscribeFailed = new(
        110, "订阅失败，数据异常"
    );
    public static readonly KeyValuePair<int, string> UnsubscribeFailed = new(
        111, "取消订阅失败，数据异常"
    );

    // Call 错误
    public static readonly KeyValuePair<int, string> ParseCallMessageFailed = new(
        120, "解析Call消息失败"
    );
    public static readonly KeyValuePair<int, string> MethodParameterEmpty = new(
        121, "数据格式错误，Method参数为空"
    );
    /// <summary>
    /// Codes 121 and 122 pair with the call parameter object, where a missing method or action
    /// becomes an empty string rather than null.
    /// </summary>
    public static readonly KeyValuePair<int, string> ActionParameterEmpty = new(
        122, "数据格式错误，Action参数为空"
    );
    /// <summary>
    /// Returned by the call provider when no handler accepts the request's method.
    /// </summary>
    public static readonly KeyValuePair<int, string> NoMatchedMethod = new(
        123, "Call语句未找到匹配的Method"
    );
    /// <summary>
    /// Next to NoMatchedMethod: code 123 covers an unmatched method and code 124 an unmatched
    /// action.
    /// </summary>
    public static readonly KeyValuePair<int, string> NoMatchedAction = new(
        124, "Call语句未找到匹配的Action"
    );
    public static readonly KeyValuePair<int, string> CallActionParameterError = new(
        125, "Call语句Action参数错误"
    );

    public static readonly KeyValuePair<int, string> UnknownException = new(
        500, "未知异常"
    );
    /// <summary>
    /// UnknownException at 500 and CompatibilityException at 600 sit outside the module blocks, so
    /// their range ties them to no single module.
    /// </summary>
    public static readonly KeyValuePair<int, string> CompatibilityException = new(
        600, "兼容性异常：该接口功能只支持7代机设备"
    );

    // 反馈相关错误
    public static readonly KeyValuePair<int, string> NotStarted = new(
        1000, "未开课 未开课时无法获取课堂信息"
    );
    /// <summary>
    /// Within feedback, the tens digit separates operations: 1100s for starting a class, 1120s for
    /// ending it, and 1130s for report validity.
    /// </summary>
    public static readonly KeyValuePair<int, string> StartClassFailedUserInfoEmpty = new(
        1100, "开启课堂失败：用户信息为空"
    );
    public static readonly KeyValuePair<int, string> StartClassFailedEnvironmentUnavailable = new(
        1101, "开启课堂失败：环境不可用"
    );
    public static readonly KeyValuePair<int, string> EndClassFailedNotStarted = new(
        1120, "结束课堂失败：未开课"
    );
    public static readonly KeyValuePair<int, string> EndClassFailedNoValidClassId = new(
        1121, "结束课堂失败：缺少有效的课堂ID"
    );
    public static readonly KeyValuePair<int, string> CheckClassReportValidityNoGarvifenFound = new(
        1130, "查询课堂报告有效性失败：未找到可用算力模块"
    );
    public static readonly KeyValuePair<int, string> CheckClassReportValidityFailedRequestTimeout = new(
        1131, "查询课堂报告有效性失败：接口调用超时"
    );
    public static readonly KeyValuePair<int, string> CheckClassReportValidityFailedRequestException = new(
        1132, "查询课堂报告有效性失败：接口调用失败"
    );


    // 设备相关异常
    public static readonly KeyValuePair<int, string> CaptureLocalDeviceFailedParameterError = new(
        4100, "捕获本地设备失败：参数错误"
    );
    public static readonly KeyValuePair<int, string> CaptureLocalDeviceFailedCreateStreamFailed = new(
        4101, "捕获本地设备失败：创建流失败"
    );

    /// <summary>
    /// Device codes use the hundreds digit per operation: 4100s for local capture, 4200s for
    /// network camera streams, and 4300 for the device list.
    /// </summary>
    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedNoAvailableMediaProxyService = new(
        4200, "查询网络摄像头流失败：无可用的媒体代理服务"
    );

    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedNoAvailableNetworkCamera = new(
        4201, "查询网络摄像头流失败：无可用的网络摄像头"
    );

    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedRequestMediaProxyServiceException = new(
        4202, "查询网络摄像头流失败：向流转发服务器发送转发流请求失败，请检查流转发服务"
    );

    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedGetForwardingStreamRequestException = new(
        4203, "查询网络摄像头流失败：获取转发流的请求出现异常，请检查流转发服务"
    );

    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedGetForwardingStreamRequestTimeout = new(
        4204, "查询网络摄像头流失败：获取转发流请求超时，请检查流转发服务"
    );

    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedGetForwardingStreamDataFailed = new(
        4205, "查询网络摄像头流失败：获取转发流数据失败，出现未知异常"
    );

    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedUnknownCameraVersion = new(
        4206, "查询网络摄像头流失败：无法确定当前摄像头版本是否支持转发流"
    );

    public static readonly KeyValuePair<int, string> QueryNetworkCameraStreamFailedCameraVersionNotSupported = new(
        4207, "查询网络摄像头流失败：无法确定当前摄像头版本不支持转发流"
    );

    public static readonly KeyValuePair<int, string> QueryDeviceListFailedMediaCaptureServiceException = new(
        4300, "查询设备列表失败：本地媒体采集服务异常，无法获取设备列表"
    );

    // 算力中台异常
    public static readonly KeyValuePair<int, string> CallCCSFailedAgentNotFound = new(
        5000, "未找到可用的CCS代理服务"
    );
    /// <summary>
    /// CCS codes share the 5000 block, with timeout and general request failure kept separate so
    /// callers can tell them apart.
    /// </summary>
    public static readonly KeyValuePair<int, string> CallCCSFailedParameterError = new(
        5001, "接口调用参数错误"
    );
    public static readonly KeyValuePair<int, string> CallCCSFailedRequestTimeout = new(
        5002, "接口调用超时"
    );
    public static readonly KeyValuePair<int, string> CallCCSFailedRequestException = new(
        5003, "接口调用失败"
    );
}
