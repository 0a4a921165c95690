/*
 * Cloud account client that reuses the device service's web service configuration. Its one call
 * asks whether a token belongs to a new teacher user, and a failed call is reported to ES without
 * being awaited.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.Configuration;
using CalleLio.HttpService;
using CalleLio.Logging;

namespace CalleLio.Garvifen;

/// <summary>
/// Client of the cloud account service; it lives on the same cloud host as <see cref="GarvifenDeviceService"/>.
/// </summary>
internal class GarvifenCloudService : HttpServiceBase, IGarvifenCloudService
{
    public GarvifenCloudService(IServiceProvider serviceProvider, IConfigurationService configurationService)
        : base(GarvifenDeviceService.Build(serviceProvider, configurationService))
    {
    }

    /// <summary>
    /// A failed call counts as not new.
    /// </summary>
    public async Task<bool> CheckIsNewUserAsync(string token)
    {
        var response = await WebService.SendAsync(new CheckIsNewUserRequest(token));
        if (!response.Success)
        {
            // The report task is discarded rather than awaited, so a slow or failing report does
            // not delay the answer.
            _ = EsReporter.ReportExceptionAsync(["WebService", "GarvifenCloud", "NewUser"],
                "查询是否为教研云新用户失败：" + response.GetErrorInfo(), response.Error);
        }

        // Success is checked first, so a failed call returns false whatever Data holds.
        return response.Success && response.Data;
    }

    internal class CheckIsNewUserRequest : HttpJsonRequest<CheckIsNewUserResponse>
    {
        public CheckIsNewUserRequest(string token) : base("/api/user/teacher/is-new-user")
        {
            Method = HttpMethod.Get;
            Header.Add("token", token);
        }
    }

    internal class CheckIsNewUserResponse : GarvifenResponse2
    {
        [JsonPropertyName("data")]
        public bool Data { get; set; }
    }
}
