/*
 * Handles WebSocket calls for the "Feedback" module by dispatching on the call's Action string to
 * one of four private handlers. Each handler passes the call to CallbackInvokeAsync with its own
 * action parameter type, and the inner lambda builds the response through CreateResultData.
 * Services are resolved from the injected IServiceProvider on every call, not cached. Starting and
 * stopping a class are launched without awaiting them. The report validity check talks to a
 * Garvifen HTTP service found through service discovery.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using CalleLio.Account;
using CalleLio.Behaviour.Models;
using CalleLio.Classroom;
using CalleLio.Garvifen;
using CalleLio.Environment;
using CalleLio.HttpService;
using CalleLio.Ipc;
using CalleLio.ServiceDiscovery;
using CalleLio.Utils;
using CalleLio.WebSocket.Models;

namespace CalleLio.WebSocket.Call.Handlers
{
    /// <summary>
    /// 反馈方式行为采集服务 WebSocket 接口具体处理程序
    /// </summary>
    internal class VelsatecAiWebSocketFeedbackModuleCallHandler : VelsatecAiWebSocketCallHandler
    {
        /// <summary>
        /// 提供服务对象的 <see cref="IServiceProvider"/>
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        /// <inheritdoc/>
        public override string ModuleName => "Feedback";

        /// <summary>
        /// 初始化 <see cref="VelsatecAiWebSocketFeedbackModuleCallHandler"/> 的新实例
        /// </summary>
        /// <param name="serviceProvider">用于提供服务的 <see cref="IServiceProvider"/></param>
        public VelsatecAiWebSocketFeedbackModuleCallHandler(IServiceProvider serviceProvider)
        {
            // The provider is kept so that each action can resolve its services at call time.
            _serviceProvider = serviceProvider;
        }

        /// <inheritdoc/>
        public override async Task<VelsatecAiWebSocketCallResponseData> HandleAsync(VelsatecAiWebSocketCallParam callParam)
        {
            // Each handled action is awaited inside the switch arm. An unrecognised Action falls
            // through to NoMatchedAction without reading any action parameters.
            return callParam.Action switch
            {
                "StartClass" => await StartClassAsync(callParam),
                "StopClass" => await StopClassAsync(callParam),
                "PostBehaviourData" => await PostBehaviourData(callParam),
                "CheckClassReportValidity" => await CheckClassReportValidity(callParam),
                _ => CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.NoMatchedAction)
            };
        }

        /// <summary>
        /// Starts a class only over a secure connection, with account data unless this is the test
        /// business code, and only when the environment is not fully unavailable.
        /// </summary>
        private Task<VelsatecAiWebSocketCallResponseData> StartClassAsync(VelsatecAiWebSocketCallParam callParam)
        {
            return CallbackInvokeAsync<VelsatecAiWebSocketStartClassData>(callParam, async actionParams =>
            {
                if (!callParam.IsSecure)
                {
                    return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
                }

                // The literal "test_class" exempts the call from needing account data. For
                // example, BizCode "test_class" with a null AccountInfo passes this check, and any
                // other BizCode with null AccountInfo fails.
                if (actionParams.BizCode != "test_class" && actionParams.AccountInfo == null)
                {
                    return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.StartClassFailedUserInfoEmpty);
                }

                var classroomService = _serviceProvider.GetRequiredService<IAiClassroomService>();
                var environmentService = _serviceProvider.GetRequiredService<IEnvironmentService>();
                // The discovered services are fetched here so they can be handed to StartAsync
                // below. The availability result does not carry them.
                var serviceInfo = await environmentService.GetAvailableServicesAsync();
                // The flag passed in is false; any other state than Unavailable, including
                // partial readiness, still lets the class start.
                var environmentInfo = await environmentService.GetEnvironmentalAvailabilityAsync(false);

                if (environmentInfo.EnvironmentalState == EnvironmentAvailabilityType.Unavailable)
                {
                    // The environment info is attached to the error response so the caller can see
                    // which device check failed.
                    return CreateResultData(callParam,
                        VelsatecAiWebSocketErrorCodes.StartClassFailedEnvironmentUnavailable, environmentInfo);
                }

                // The start task is not awaited, so Success is returned as soon as the start is
                // launched. A later failure inside StartAsync is not reflected in this response.
                classroomService.StartAsync(serviceInfo, actionParams.AccountInfo, actionParams.BizCode)
                    .ConfigureAwait(false);

                return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.Success);
            });
        }

        /// <summary>
        /// The lambda does no awaiting, so each path wraps its response in Task.FromResult to
        /// satisfy the asynchronous callback signature.
        /// </summary>
        private Task<VelsatecAiWebSocketCallResponseData> StopClassAsync(VelsatecAiWebSocketCallParam callParam)
        {
            return CallbackInvokeAsync<VelsatecAiWebSocketStopClassData>(callParam, actionParams =>
            {
                if (!callParam.IsSecure)
                {
                    return Task.FromResult(CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly));
                }

                var classroomService = _serviceProvider.GetRequiredService<IAiClassroomService>();
                
                // Stopping is refused when no class is being recorded, before the class id is
                // compared.
                if (!classroomService.HasRecordingClass)
                {
                    return Task.FromResult(CreateResultData(callParam,
                        VelsatecAiWebSocketErrorCodes.EndClassFailedNotStarted));
                }

                // Both out values are discarded, and only ClassId is used. If classroomInfo is
                // null the right side becomes null, so a request whose ClassId is also null would
                // match.
                var classroomInfo = classroomService.GetClassroomInfo(out _, out _);
                if (actionParams.ClassId != classroomInfo?.ClassId)
                {
                    return Task.FromResult(CreateResultData(callParam,
                        VelsatecAiWebSocketErrorCodes.EndClassFailedNoValidClassId));
                }

                // As with starting, the stop task is not awaited, and Success is returned
                // immediately.
                classroomService.StopAsync().ConfigureAwait(false);

                return Task.FromResult(CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.Success));
            });
        }

        /// <summary>
        /// Unlike the other actions, this one checks neither the secure flag nor whether a class is
        /// recording. It always answers Success after queueing.
        /// </summary>
        private Task<VelsatecAiWebSocketCallResponseData> PostBehaviourData(VelsatecAiWebSocketCallParam callParam)
        {
            return CallbackInvokeAsync<VelsatecAiWebSocketBehaviourData>(callParam, actionParams =>
            {
                var classroomService = _serviceProvider.GetRequiredService<IAiClassroomService>();
                // The payload is only enqueued here, and analysis happens wherever the classroom
                // service drains its queue, so this call returns without waiting for it.
                classroomService.EnqueueBehaviourAnalysisData(new ClassroomBehaviourAnalysisData
                {
                    CoursewareInfo = actionParams.CoursewareInfoDto,
                    BehaviourInfos = actionParams.BehaviourInfos
                });
                return Task.FromResult(CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.Success));
            });
        }

        /// <summary>
        /// Asks the Garvifen service whether the report of a class is valid. Timeouts and other
        /// failures are mapped to distinct error codes, and their messages are attached.
        /// </summary>
        private Task<VelsatecAiWebSocketCallResponseData> CheckClassReportValidity(
            VelsatecAiWebSocketCallParam callParam)
        {
            return CallbackInvokeAsync<VelsatecAiWebSocketCheckClassReportValidityParams>(callParam,
                async actionParams =>
                {
                    if (!callParam.IsSecure)
                    {
                        return CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.SslProtocolOnly);
                    }

                    // Service discovery is queried on every call, so the Garvifen address reflects
                    // the current environment rather than a cached one.
                    var availableServiceInfos =
                        await _serviceProvider.GetRequiredService<IEnvironmentService>().GetAvailableServicesAsync();
                    // Garvifen is looked up in the fixed order DF16, then DF15, then NorvavanInsight;
                    // the first one that has a service URI is used.
                    var garvifenUri = availableServiceInfos.DF16.Garvifen?.GetServiceUri() ??
                                     availableServiceInfos.DF15.Garvifen?.GetServiceUri() ??
                                     availableServiceInfos.NorvavanInsight.Garvifen?.GetServiceUri();
                    // None of the three groups exposes a Garvifen URI, so no HTTP request is
                    // attempted.
                    if (garvifenUri == null)
                    {
                        return CreateResultData(callParam,
                            VelsatecAiWebSocketErrorCodes.CheckClassReportValidityNoGarvifenFound);
                    }

                    // 为方便起见，直接创建 HttpService
                    var webServiceConfiguration = WebServiceConfigurationBuilder.Build(_serviceProvider, garvifenUri);
                    // The service is created per call, and the using declaration disposes it when
                    // the lambda returns, after the awaited request below has finished.
                    using var garvifenHttpService = new GarvifenLocalService(webServiceConfiguration);
                    try
                    {
                        
                        // 提交申请
                        var response = await garvifenHttpService
                            .CheckClassReportValidityAsync(actionParams.ClassId, actionParams.BizCode == "test_class")
                            .WaitAsync(DateTimeHelper.HttpTimeOut);
                        // On success the response data is returned as the payload. Otherwise the
                        // service's own message is attached under the generic request-exception
                        // code.
                        return response.Success
                            ? CreateResultData(callParam, VelsatecAiWebSocketErrorCodes.Success, response.Data!)
                            : CreateResultData(callParam,
                                VelsatecAiWebSocketErrorCodes.CheckClassReportValidityFailedRequestException)
                              .AttachMessage(response.Message);
                    }
                    catch (TimeoutException ex)
                    {
                        // WaitAsync throws TimeoutException once DateTimeHelper.HttpTimeOut
                        // elapses. This catch must stay before the general Exception catch or
                        // timeouts would be reported as request exceptions.
                        return CreateResultData(callParam,
                            VelsatecAiWebSocketErrorCodes.CheckClassReportValidityFailedRequestTimeout)
                            .AttachMessage(ex.Message);
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, whether from building the request or from the call
                        // itself, is reported with its exception message under the
                        // request-exception code.
                        return CreateResultData(callParam,
                            VelsatecAiWebSocketErrorCodes.CheckClassReportValidityFailedRequestException)
                            .AttachMessage(ex.Message);
                    }
                });
        }

        /// <summary>
        /// 开始上课的数据类型
        /// </summary>
        [IpcDataContract]
        public class VelsatecAiWebSocketStartClassData : VelsatecAiWebSocketCallActionParamData
        {
            /// <summary>
            /// 学校标识
            /// </summary>
            [JsonPropertyName("bizCode")]
            public string? BizCode { get; set; }

            /// <summary>
            /// 教师账户数据
            /// </summary>
            [JsonPropertyName("accountInfo")]
            public AccountInfo? AccountInfo { get; set; }
        }

        /// <summary>
        /// 结束上课的数据类型
        /// </summary>
        [IpcDataContract]
        public class VelsatecAiWebSocketStopClassData : VelsatecAiWebSocketCallActionParamData
        {
            /// <summary>
            /// 课堂标识
            /// </summary>
            [JsonPropertyName("classId")]
            public string? ClassId { get; set; }
        }

        /// <summary>
        /// 行为回传的数据类型
        /// </summary>
        [IpcDataContract]
        public class VelsatecAiWebSocketBehaviourData : VelsatecAiWebSocketCallActionParamData
        {
            /// <summary>
            /// 课件信息
            /// </summary>
            [JsonPropertyName("coursewareInfoDto")]
            public ClassroomCoursewareInfo CoursewareInfoDto { get; set; }

            /// <summary>
            /// 课堂行为
            /// </summary>
            [JsonPropertyName("behaviourInfos")]
            public IList<ClassroomBehaviourInfo> BehaviourInfos { get; set; }
        }

        /// <summary>
        /// 检查报告有效性的数据类型
        /// </summary>
        [IpcDataContract]
        public class VelsatecAiWebSocketCheckClassReportValidityParams : VelsatecAiWebSocketCallActionParamData
        {
            /// <summary>
            /// 上课返回的课堂id
            /// </summary>
            [JsonPropertyName("classId")]
            public string? ClassId { get; set; }

            /// <summary>
            /// 学校标识
            /// </summary>
            [JsonPropertyName("bizCode")]
            public string? BizCode { get; set; }

            /// <summary>
            /// 教师账户数据
            /// </summary>
            [JsonPropertyName("accountInfo")]
            public AccountInfo? AccountInfo { get; set; }
        }
    }
}
