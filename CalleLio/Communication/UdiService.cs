/*
 * Wraps one UdiClient, built with the UDI token from the communication context, for GET and POST
 * calls to the local UDI service. Any exception the client throws is caught and returned inside a
 * UdiResponse, and the reply data is returned the same way on success. Logging of the failure can
 * be switched off per call. Dispose releases the client, so the service cannot be used afterwards.
 */
using Sytazo.AutoUpdater.Udi;
using CalleLio.Context;
using CalleLio.Logging;

namespace CalleLio.Communication;

/// <summary>
/// UDI通讯服务：通过 <see cref="UdiClient"/> 以 <see cref="VelsatecAiCommunicationContext.UdiToken"/> 访问本机的UDI服务
/// </summary>
public class UdiService : IUdiService, IDisposable
{
    private readonly UdiClient _udiClient;

    public UdiService(ICalleLioContext context)
    {
        _udiClient = new UdiClient(context.CommunicationContext.UdiToken);
    }

    /// <inheritdoc />
    public async Task<UdiResponse> GetAsync(string urlPath, bool outputExceptionLog = true, CancellationToken cancellationToken = default)
    {
        try
        {
            return new UdiResponse { Data = await _udiClient.GetAsync(urlPath, cancellationToken) };
        }
        catch (Exception e)
        {
            // Passing false only silences the log line; the exception is still returned to the
            // caller.
            if (outputExceptionLog)
            {
                Log.Error($"[UDI] GET {urlPath} 请求失败", e);
            }

            // Only Exception is set here, while Data is set only on the success path.
            return new UdiResponse { Exception = e };
        }
    }

    /// <inheritdoc />
    public async Task<UdiResponse> PostAsync(string urlPath, string jsonBody, bool outputExceptionLog = true, CancellationToken cancellationToken = default)
    {
        try
        {
            return new UdiResponse { Data = await _udiClient.PostAsync(urlPath, jsonBody, cancellationToken) };
        }
        catch (Exception e)
        {
            if (outputExceptionLog)
            {
                Log.Error($"[UDI] POST {urlPath} 请求失败", e);
            }

            return new UdiResponse { Exception = e };
        }
    }

    public void Dispose()
    {
        _udiClient.Dispose();
    }
}
