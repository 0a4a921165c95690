/*
 * Contract for forwarding webcam RTSP streams through a media server endpoint; it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalleLio.ServiceDiscovery;

namespace CalleLio.Media;

interface IEdgeMediaProxyService : IDisposable
{
    /// <summary>
    /// 转发摄像头Rtsp流
    /// </summary>
    Task<ForwardingWebcamStreamResult> ForwardingWebcamStreams(ServiceEndPoint mediaServerItem, IList<ServiceEndPoint> webcamItems);
}
