using Sytazo.Net.Http;

namespace CalleLio.Linux.OpenService;

/// <summary>
/// Linux 上本机开放服务的客户端基类：走 127.0.0.1 上的 HTTP，不需要双向认证
/// </summary>
internal class LinuxImplOpenServiceHttpService(WebServiceConfiguration configuration) : HttpServiceBase(configuration);
