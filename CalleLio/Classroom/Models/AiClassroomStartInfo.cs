/*
 * Adds the two server endpoints to the shared classroom fields, each converted with
 * ToDnsServiceInfo and left null when the strategy has none; both the start flow and
 * GetClassroomInfo return this type.
 */
using System.Text.Json.Serialization;
using CalleLio.Ipc;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Classroom.Models;

[IpcDataContract]
public sealed class AiClassroomStartInfo : AiClassroomInfo
{
    /// <summary>
    /// 使用的课堂分析服务
    /// </summary>
    [JsonPropertyName("garvifenServer")]
    public DnsServiceInfo? GarvifenServer { get; set; }

    /// <summary>
    /// 使用的媒体代理服务
    /// </summary>
    [JsonPropertyName("mediaProxyServer")]
    public DnsServiceInfo? MediaProxyServer { get; set; }
}
