/*
 * Result of a stream-forwarding request: success flag, error code and message pair, and the
 * forwarded cameras.
 */
using CalleLio.Device;

namespace CalleLio.Media;

public class ForwardingWebcamStreamResult
{
    public required bool Success { get; init; }
    public required KeyValuePair<int, string> ErrorInfo { get; init; }

    /// <summary>
    /// Only the successful path sets this; failed results leave it null despite the non-null type.
    /// </summary>
    public List<StreamMediaDeviceInfo> StreamMediaDeviceInfos { get; set; } = null!;
}
