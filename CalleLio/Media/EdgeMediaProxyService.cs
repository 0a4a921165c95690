/*
 * Asks an edge media server to forward camera streams and turns its reply into per-camera lists of
 * forwarded stream addresses. ForwardingWebcamStreams collects each camera stream address into a
 * request and posts it, under a timeout, to the given media server. It then matches each
 * successful reply item back to the camera stream with the same source URL. Results are grouped by
 * camera Id, and each match adds an rtsps and/or flv address built from the server's host address
 * and the port and path in the reply. Failures, timeouts and other exceptions become an
 * unsuccessful result with an error code.
 */
using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.HttpService;
using CalleLio.Media.Models;
using CalleLio.Device;
using CalleLio.Logging;
using CalleLio.ServiceDiscovery;
using CalleLio.Utils;
using CalleLio.WebSocket.Models;

namespace CalleLio.Media;

internal class EdgeMediaProxyService: HttpServiceWithTwoWayAuthentication, IEdgeMediaProxyService
{
    /// <summary>
    /// One array shared by every request item; each stream is requested as rtsps, though the reply
    /// may also carry flv.
    /// </summary>
    private readonly string[] _proxyType = ["rtsps"];

    /// <summary>
    /// The configured base address is a placeholder; GetForwardingStreamsAsync sets the real host
    /// before each send.
    /// </summary>
    public EdgeMediaProxyService(IServiceProvider serviceProvider): base(WebServiceConfigurationBuilder.Build(serviceProvider, "http://localhost"))
    {
    }

    public async Task<ForwardingWebcamStreamResult> ForwardingWebcamStreams(ServiceEndPoint mediaServerItem, IList<ServiceEndPoint> webcamItems)
    {
        try
        {
            IReadOnlyList<StreamMediaDeviceInfo> webcamDeviceInfos = DeviceConverter.WebcamItemsToWebcamDeviceInfos(webcamItems);
            
            // 请求结构
            List<SourceProxyMediaList> sourceProxyMediaLists = [];
            foreach (var webcamItem in webcamDeviceInfos)
            {
                if(webcamItem.StreamList == null ||  webcamItem.StreamList.Count == 0)
                    continue;
                
                foreach (var stream in webcamItem.StreamList)
                {
                    // Streams without an address cannot be matched to a reply item and are left
                    // out of the request.
                    if(stream.StreamAddress == null)
                        continue;
                    
                    sourceProxyMediaLists.Add(new SourceProxyMediaList
                    {
                        ProxyType = _proxyType,
                        Url = stream.StreamAddress,
                    });
                }
            }

            // 请求转发
            var host = mediaServerItem.GetServiceUri();
            // WaitAsync throws TimeoutException when the limit passes, handled below; the HTTP
            // call itself is not cancelled by it.
            var proxyMediaList = await GetForwardingStreamsAsync(host, sourceProxyMediaLists).WaitAsync(DateTimeHelper.HttpTimeOut);
            // An unsuccessful reply or one without a list fails the whole call, even if some
            // cameras could have been served.
            if(!proxyMediaList.Success || proxyMediaList.ProxyMediaList == null)
            {
                return new()
                {
                    Success = false,
                    ErrorInfo = VelsatecAiWebSocketErrorCodes.QueryNetworkCameraStreamFailedGetForwardingStreamRequestException
                };
            }
            
            // 处理response
            var proxyMediaItems = proxyMediaList.ProxyMediaList;
            // Keyed by camera Id so that several reply items for one camera's channels end up in a
            // single device entry.
            Dictionary<string,StreamMediaDeviceInfo> streamMediaDeviceInfoDictionary = [];
            foreach (var proxyMediaItem in proxyMediaItems)
            {
                // A non-zero item code is logged and only that reply item is skipped; the rest of
                // the reply is still used.
                if(proxyMediaItem.Code != 0)
                {
                    Log.Error($"[EdgeMediaProxy] 获取转发流数据失败 {proxyMediaItem.Message}，错误码：{proxyMediaItem.Code}", proxyMediaItem);
                    continue;
                }

                foreach (StreamMediaDeviceInfo webcamItem in webcamDeviceInfos)
                {
                    if (webcamItem.StreamList == null || webcamItem.StreamList.Count == 0)
                        continue;
                    
                    // Matching is by exact source URL; if one camera lists the same address twice,
                    // the first stream's channel name and index are used.
                    StreamMediaDeviceStreamInfo? stream = webcamItem.StreamList.FirstOrDefault(x => x.StreamAddress == proxyMediaItem.SourceUrl); 
                    if(stream == null)
                        continue;
                    
                    
                    // A fresh device copy without streams is created once per camera, so only
                    // forwarded addresses end up in the result.
                    if(!streamMediaDeviceInfoDictionary.ContainsKey(webcamItem.Id))
                    {
                        // 初始化StreamMediaDeviceInfo
                        streamMediaDeviceInfoDictionary[webcamItem.Id] = new StreamMediaDeviceInfo
                        {
                            Id = webcamItem.Id,
                            Name = webcamItem.Name,
                            Location = webcamItem.Location,
                        };
                    }
                    
                    // 转换格式
                    string? hostAddress = mediaServerItem.HostInfo?.Address;
                    var resultStreamMediaDeviceInfo = streamMediaDeviceInfoDictionary[webcamItem.Id];
                    resultStreamMediaDeviceInfo.StreamList ??= [];
                    // An item with both rtsps and flv adds two entries; a camera whose two
                    // channels are both forwarded in both forms ends with four streams.
                    if (proxyMediaItem is { Rtsps: not null })
                    {
                        resultStreamMediaDeviceInfo.StreamList.Add(new StreamMediaDeviceStreamInfo
                        {
                            IsForwarded = true,
                            StreamProtocol = "rtsps",
                            StreamAddress = GetRtspsStreamAddress(proxyMediaItem.Rtsps, hostAddress),
                            ChannelName = stream.ChannelName,
                            ChannelIndex = stream.ChannelIndex,
                        });
                    }

                    if (proxyMediaItem is { Flvs: not null })
                    {
                        resultStreamMediaDeviceInfo.StreamList.Add(new StreamMediaDeviceStreamInfo
                        {
                            IsForwarded = true,
                            StreamProtocol = "flv",
                            StreamAddress = GetFlvStreamAddress(proxyMediaItem.Flvs, hostAddress),
                            ChannelName = stream.ChannelName,
                            ChannelIndex = stream.ChannelIndex,
                        });
                    }
                }
            }
            
            // Cameras with no matched, successful reply item are absent from the list, so Success
            // can be true with an empty list when nothing matches.
            return new ForwardingWebcamStreamResult
            {
                Success = true,
                ErrorInfo = VelsatecAiWebSocketErrorCodes.Success,
                StreamMediaDeviceInfos = streamMediaDeviceInfoDictionary.Values.ToList()
            };
        }
        catch (TimeoutException)
        {
            Log.Error("[EdgeMediaProxy] 获取转发流数据超时");
            return new ForwardingWebcamStreamResult
            {
                Success = false,
                ErrorInfo = VelsatecAiWebSocketErrorCodes.QueryNetworkCameraStreamFailedGetForwardingStreamRequestTimeout
            };
        }
        catch (Exception e)
        {
            Log.Error($"[EdgeMediaProxy] 获取转发流数据失败，出现未知异常", e);
            return new ForwardingWebcamStreamResult
            {
                Success = false,
                ErrorInfo = VelsatecAiWebSocketErrorCodes.QueryNetworkCameraStreamFailedGetForwardingStreamDataFailed
            };
        }
    }

    private async Task<AddStreamProxyResultResponse> GetForwardingStreamsAsync(Uri host, IList<SourceProxyMediaList> streams)
    {
        // Points the web service at this media server before sending, since the base address is
        // only a placeholder.
        UpdateHost(host);
        
        // Time is the current Unix time in seconds.
        AddStreamProxyResultRequest request = new()
        {
            Time = DateTimeOffset.Now.ToUnixTimeSeconds(),
            Param = new()
            {
                ProxyMediaList = streams
            }
        };
        AddStreamProxyResultResponse response = await WebService.SendAsync(request);

        // A failure is reported without waiting and the response is still returned, so the
        // caller's Success check decides the outcome.
        if (!response.Success)
        {
            _ = EsReporter.ReportExceptionAsync(["WebSocket", "WebService", "MediaProxy"], $"获取流转发失败，错误信息：{response.Message}", response.Error);
        }

        return response;
    }

    private string? GetRtspsStreamAddress(Rtsps rtsps, string? hostAddress)
    {
        if (rtsps is { User: not null, Password: not null })
        {
            return $"rtsps://{rtsps.User}:{rtsps.Password}@{hostAddress}:{rtsps.Port}/{rtsps.Url}";
        }
        return $"rtsps://{hostAddress}:{rtsps.Port}/{rtsps.Url}";
    }

    private string? GetFlvStreamAddress(Flvs flvs, string? hostAddress)
    {
        return $"http://{hostAddress}:{flvs.Port}/{flvs.Url}";
    }
    
    /// <summary>
    /// POSTs to /api/v1/addStreamProxy, and each request instance gets its own trace id.
    /// </summary>
    public class AddStreamProxyResultRequest: HttpJsonRequest<AddStreamProxyResultResponse>
    {
        /// <summary>
        /// 构造一个<see cref="AddStreamProxyResultRequest"/>
        /// </summary>
        public AddStreamProxyResultRequest() : base("/api/v1/addStreamProxy")
        {
            Method = HttpMethod.Post;
            TraceId = Guid.NewGuid().ToString();
        }

        [JsonPropertyName("traceId")]
        public string? TraceId { get; set; }
        
        [JsonPropertyName("time")]
        public long Time { get; set; }
        
        [JsonPropertyName("param")]
        public AddStreamProxyParam? Param { get; set; }
    }

    /// <summary>
    /// ProxyMediaList is null when the reply omits it, which ForwardingWebcamStreams treats as
    /// failure.
    /// </summary>
    public class AddStreamProxyResultResponse : RestfulJsonResponse
    {
        [JsonPropertyName("proxyMediaList")]
        public List<ProxyMediaList>? ProxyMediaList { get; set; }
    }

    public class AddStreamProxyParam
    {
        [JsonPropertyName("proxyMediaList")]
        public IList<SourceProxyMediaList>? ProxyMediaList { get; set; }
    }
    
}
