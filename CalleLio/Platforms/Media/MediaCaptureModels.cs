/*
 * Models for the JSON exchanged with the media capture service: camera and microphone listings,
 * the parameters for creating a camera or screen stream, the parts of the stream it creates, and a
 * response base whose code and message fill the inherited error fields.
 */
using System.Text.Json.Serialization;
using CalleLio.HttpService;

namespace CalleLio.Platforms.Media;

/// <summary>
/// 媒体采集服务列出的一个设备
/// </summary>
public class MediaCaptureInfoBase
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }
}

/// <summary>
/// 摄像头及其支持的分辨率
/// </summary>
public class MediaCaptureCameraInfo : MediaCaptureInfoBase
{
    /// <summary>
    /// 是否是一体机自带的摄像头
    /// </summary>
    [JsonPropertyName("isSensor")]
    public bool IsSensor { get; set; }

    /// <summary>
    /// Null when the service omits the list; each entry is one width and height pair the camera
    /// offers.
    /// </summary>
    [JsonPropertyName("capabilities")]
    public List<MediaCaptureCameraCapability>? Capabilities { get; set; }
}

/// <summary>
/// 摄像头支持的一种分辨率
/// </summary>
public class MediaCaptureCameraCapability
{
    [JsonPropertyName("width")]
    public int Width { get; set; }

    [JsonPropertyName("height")]
    public int Height { get; set; }
}

/// <summary>
/// 麦克风，以及它是否是系统各角色的默认设备
/// </summary>
public class MediaCaptureMicrophoneInfo : MediaCaptureInfoBase
{
    /// <summary>
    /// The three flags are independent, so one microphone may be the default for several roles at
    /// once.
    /// </summary>
    [JsonPropertyName("console")]
    public bool Console { get; set; }

    [JsonPropertyName("communications")]
    public bool Communications { get; set; }

    [JsonPropertyName("multimedia")]
    public bool Multimedia { get; set; }
}

/// <summary>
/// 创建摄像头流的参数
/// </summary>
public class CreateCameraStreamParam
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("isSensor")]
    public bool IsSensor { get; set; }

    [JsonPropertyName("width")]
    public int Width { get; set; }

    [JsonPropertyName("height")]
    public int Height { get; set; }
}

/// <summary>
/// 创建屏幕流的参数
/// </summary>
public class CreateScreenStreamParam
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("width")]
    public int Width { get; set; }

    [JsonPropertyName("height")]
    public int Height { get; set; }
}

/// <summary>
/// 媒体采集服务创建的 RTSP(S) 流：地址由调用者用本机 IP 拼成 scheme://user:password@ip:port/url
/// </summary>
public class CreateStreamResult
{
    /// <summary>
    /// Decides between the secure and the plain scheme when the caller assembles the address.
    /// </summary>
    [JsonPropertyName("enableSSL")]
    public bool EnableSSL { get; set; }

    [JsonPropertyName("user")]
    public string? User { get; set; }

    [JsonPropertyName("password")]
    public string? Password { get; set; }

    /// <summary>
    /// Joined after the caller's IP; Url already starts with "/", so no separator is added between
    /// port and path.
    /// </summary>
    [JsonPropertyName("port")]
    public int Port { get; set; }

    /// <summary>
    /// 以 "/" 开头的路径
    /// </summary>
    [JsonPropertyName("url")]
    public string? Url { get; set; }
}

/// <summary>
/// 媒体采集服务的应答：code 为 0 表示成功
/// </summary>
public class MediaCaptureResponseBase : RawDataHttpJsonResponseEx
{
    /// <summary>
    /// The "code" key fills the base type's ErrorCode, where 0 means success.
    /// </summary>
    [JsonPropertyName("code")]
    public override int ErrorCode { get; set; }

    [JsonPropertyName("message")]
    public override string? Message { get; set; }
}
