/*
 * Runs the over-the-air update steps for a named app (check, download, install) as request and
 * reply over a UdiClient message channel. Each public method builds a topic path from the app name
 * and registers a TaskCompletionSource under that path in its own dictionary. It then subscribes a
 * callback to the path and posts the app name and key to it. The callback completes the pending
 * source from the JSON reply and unsubscribes, while the method awaits that source with a timeout.
 * Install also listens on a progress topic and raises ProgressChanged for each progress message.
 */
using Sytazo.AutoUpdater.Log;
using Sytazo.AutoUpdater.Models;
using Sytazo.AutoUpdater.Udi;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace Sytazo.AutoUpdater;

public class AutoUpdater : IAutoUpdater
{
    /// <summary>
    /// Default waits in seconds, used when the caller passes no timeout: 30 for a check, 300 for a
    /// download, 600 for an install.
    /// </summary>
    private const int CheckUpdateDefaultTimeout = 30;
    private const int DownloadDefaultTimeout = 300;
    private const int InstallDefaultTimeout = 600;

    private readonly UdiClient _udiClient;
    /// <summary>
    /// Pending replies keyed by topic path, with one dictionary per step. OnCanUpdate, OnDownload
    /// and OnInstall look up their source by the path they receive, so the key must be exactly the
    /// path that was subscribed.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<UpdateInfo>> _checkUpdateTaskSources;
    private readonly ConcurrentDictionary<string, TaskCompletionSource<UpdateInfo>> _downloadTaskSources;
    private readonly ConcurrentDictionary<string, TaskCompletionSource<UpdateInfo>> _installTaskSources;

    /// <summary>
    /// The token goes only to the UdiClient, and all three steps share that client.
    /// </summary>
    public AutoUpdater(string udiToken)
    {
        _udiClient = new UdiClient(udiToken);
        _checkUpdateTaskSources = new ConcurrentDictionary<string, TaskCompletionSource<UpdateInfo>>();
        _downloadTaskSources = new ConcurrentDictionary<string, TaskCompletionSource<UpdateInfo>>();
        _installTaskSources = new ConcurrentDictionary<string, TaskCompletionSource<UpdateInfo>>();
    }

    /// <summary>
    /// 安装进度变化事件
    /// </summary>
    public event EventHandler<ProgressData>? ProgressChanged;

    /// <summary>
    /// 检查更新
    /// </summary>
    /// <param name="appName">应用名。</param>
    /// <param name="appKey">应用由部署运维给的应用密钥。比如：appkey123457</param>
    /// <param name="timeout">超时时间</param>
    /// <returns>检查更新结果</returns>
    public async Task<CheckUpdateResult> CheckHasUpdateAsync(string appName, string appKey, TimeSpan? timeout = null)
    {
        var url = "/v1/ota/canupdate/" + appName;
        // If a request for this app is still pending, nothing new is posted and this call waits on
        // the same source, so overlapping callers get the same reply.
        if (!_checkUpdateTaskSources.TryGetValue(url, out var tcs))
        {
            // The source is registered before subscribing and posting, so a reply that comes at once
            // finds it; a failed post removes it, returns Failed and leaves nothing pending.
            tcs = new TaskCompletionSource<UpdateInfo>();
            _checkUpdateTaskSources.AddOrUpdate(url, tcs, (_, _) => tcs);
            if (!await SubscribeAndPostAsync(url, appName, appKey, OnCanUpdate))
            {
                _checkUpdateTaskSources.TryRemove(url, out _);
                return new CheckUpdateResult() { State = GeneralState.Failed, Message = "SubscribeAndPostAsync Error" };
            }
        }

        try
        {
            // WaitAsync throws TimeoutException when the wait expires; the catches below remove the
            // entry too, so a later call for the same app posts a new request.
            var result = await tcs.Task.WaitAsync(timeout ?? TimeSpan.FromSeconds(CheckUpdateDefaultTimeout));
            _checkUpdateTaskSources.TryRemove(url, out _);
            // HasUpdate depends on NewVersion alone: a reply with NewVersion "1.2.0" gives true,
            // while null or an empty string gives false.
            return new CheckUpdateResult
            {
                State = GeneralState.Success, HasUpdate = !string.IsNullOrEmpty(result?.NewVersion),
                NewVersion = result?.NewVersion
            };
        }
        catch (TimeoutException)
        {
            _checkUpdateTaskSources.TryRemove(url, out _);
            return new CheckUpdateResult { State = GeneralState.Timeout };
        }
        catch (Exception ex)
        {
            _checkUpdateTaskSources.TryRemove(url, out _);
            AutoUpdaterLogger.Error("CheckHasUpdateAsync Error", ex);
            return new CheckUpdateResult { State = GeneralState.Failed, Message = ex.Message };
        }
    }

    public async Task<DownloadResult> DownloadAsync(string appName, string appKey, TimeSpan? timeout = null)
    {
        var url = "/v1/ota/download/" + appName;
        // Follows the same register, subscribe-and-post, wait and remove sequence as the update
        // check. It uses its own dictionary, so a check and a download for one app never share a
        // source.
        if (!_downloadTaskSources.TryGetValue(url, out var tcs))
        {
            tcs = new TaskCompletionSource<UpdateInfo>();
            _downloadTaskSources.AddOrUpdate(url, tcs, (_, _) => tcs);
            if (!await SubscribeAndPostAsync(url, appName, appKey, OnDownload))
            {
                _downloadTaskSources.TryRemove(url, out _);
                return new DownloadResult() { State = GeneralState.Failed, Message = "SubscribeAndPostAsync Error" };
            }
        }

        try
        {
            // The default wait is 300 seconds. Reply fields are copied into the result as
            // received, and each is null if the reply lacked it.
            var result = await tcs.Task.WaitAsync(timeout ?? TimeSpan.FromSeconds(DownloadDefaultTimeout));
            _downloadTaskSources.TryRemove(url, out _);
            return new DownloadResult
            {
                State = GeneralState.Success,
                NewVersion = result?.NewVersion,
                DownloadUrl = result?.DownloadUrl,
                FileMd5 = result?.FileMd5,
                LocalFilePath = result?.LocalFilePath,
                FileSize = result?.FileSize
            };
        }
        catch (TimeoutException)
        {
            _downloadTaskSources.TryRemove(url, out _);
            return new DownloadResult { State = GeneralState.Timeout };
        }
        catch (Exception ex)
        {
            _downloadTaskSources.TryRemove(url, out _);
            AutoUpdaterLogger.Error("DownloadAsync Error", ex);
            return new DownloadResult { State = GeneralState.Failed, Message = ex.Message };
        }
    }

    public async Task<InstallResult> InstallAsync(string appName, string appKey, TimeSpan? timeout = null)
    {
        var url = "/v1/ota/install/" + appName;
        // The progress topic is subscribed only when a new install request starts, and OnInstall
        // removes that subscription when the install reply arrives.
        if (!_installTaskSources.TryGetValue(url, out var tcs))
        {
            // 订阅进度消息
            SubscribeAsync("/v1/ota/progress/" + appName, OnProgress);

            tcs = new TaskCompletionSource<UpdateInfo>();
            _installTaskSources.AddOrUpdate(url, tcs, (_, _) => tcs);
            if (!await SubscribeAndPostAsync(url, appName, appKey, OnInstall))
            {
                _installTaskSources.TryRemove(url, out _);
                return new InstallResult() { State = GeneralState.Failed, Message = "SubscribeAndPostAsync Error" };
            }
        }

        try
        {
            // The default wait is 600 seconds, the longest of the three steps.
            var result = await tcs.Task.WaitAsync(timeout ?? TimeSpan.FromSeconds(InstallDefaultTimeout));
            _installTaskSources.TryRemove(url, out _);
            return new InstallResult
            {
                State = GeneralState.Success,
                NewVersion = result?.NewVersion,
                DownloadUrl = result?.DownloadUrl,
                FileMd5 = result?.FileMd5,
                LocalFilePath = result?.LocalFilePath,
                FileSize = result?.FileSize
            };
        }
        catch (TimeoutException)
        {
            _installTaskSources.TryRemove(url, out _);
            return new InstallResult { State = GeneralState.Timeout };
        }
        catch (Exception ex)
        {
            _installTaskSources.TryRemove(url, out _);
            AutoUpdaterLogger.Error("InstallAsync Error", ex);
            return new InstallResult { State = GeneralState.Failed, Message = ex.Message };
        }
    }

    /// <summary>
    /// Subscribes without posting and turns any exception into false, so the caller learns only
    /// whether it worked.
    /// </summary>
    private async Task<bool> SubscribeAsync(string url, Action<string, string>? callBack)
    {
        try
        {
            await _udiClient.SubscribeEventAsync(url, callBack);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// 订阅后发布消息
    /// </summary>
    /// <param name="url">话题id</param>
    /// <param name="appName">应用名</param>
    /// <param name="appKey">应用密钥</param>
    /// <param name="callBack">回调函数</param>
    /// <returns>发布与订阅消息的结果</returns>
    private async Task<bool> SubscribeAndPostAsync(string url, string appName, string appKey,
        Action<string, string>? callBack)
    {
        // The subscription comes before the post so the reply already has a handler. The body is a
        // JSON object with appName and appKey; for example, appName demo and appKey k1 give
        // {"appName":"demo","appKey":"k1"}. An exception from either call yields false.
        try
        {
            // 订阅
            await _udiClient.SubscribeEventAsync(url, callBack);
            // 发布
            await _udiClient.PostAsync(url, $"{{\"appName\":\"{appName}\",\"appKey\":\"{appKey}\"}}");
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Completes the pending check source with the reply's Data, or faults it with a
    /// DeserializeDataException when the reply can't be read. Because TrySet is used, a second
    /// reply changes nothing, and a reply with no registered source is dropped. The topic is
    /// unsubscribed in every case, so each request handles a single reply.
    /// </summary>
    private void OnCanUpdate(string url, string content)
    {
        _checkUpdateTaskSources.TryGetValue(url, out var tcs);
        if (TryDeserializeData(content, AutoUpdaterJsonContext.Default.UdiEventObjectUpdateInfo,
                out UdiEventObject<UpdateInfo>? udiEventObject))
            tcs?.TrySetResult(udiEventObject.Data);
        else
            tcs?.TrySetException(new DeserializeDataException($"DeserializeData {content} to {nameof(UpdateInfo)} Error"));
        _udiClient.UnsubscribeEventAsync(url);
    }

    /// <summary>
    /// Handles a reply the same way as OnCanUpdate, but against the download dictionary.
    /// </summary>
    private void OnDownload(string url, string content)
    {
        _downloadTaskSources.TryGetValue(url, out var tcs);
        if (TryDeserializeData(content, AutoUpdaterJsonContext.Default.UdiEventObjectUpdateInfo,
                out UdiEventObject<UpdateInfo>? udiEventObject))
            tcs?.TrySetResult(udiEventObject.Data);
        else
            tcs?.TrySetException(new DeserializeDataException($"DeserializeData {content} to {nameof(UpdateInfo)} Error"));
        _udiClient.UnsubscribeEventAsync(url);
    }

    /// <summary>
    /// Handles a reply the same way as OnCanUpdate against the install dictionary, and also drops
    /// the progress subscription that InstallAsync made.
    /// </summary>
    private void OnInstall(string url, string content)
    {
        _installTaskSources.TryGetValue(url, out var tcs);
        if (TryDeserializeData(content, AutoUpdaterJsonContext.Default.UdiEventObjectUpdateInfo,
                out UdiEventObject<UpdateInfo>? udiEventObject))
            tcs?.TrySetResult(udiEventObject.Data);
        else
            tcs?.TrySetException(new DeserializeDataException($"DeserializeData {content} to {nameof(UpdateInfo)} Error"));
        _udiClient.UnsubscribeEventAsync(url);
        // Rebuilds the progress topic from the last path segment of the install topic:
        // /v1/ota/install/demo gives demo, so /v1/ota/progress/demo is unsubscribed.
        _udiClient.UnsubscribeEventAsync("/v1/ota/progress/" + url.Split('/', StringSplitOptions.None).LastOrDefault());
    }

    /// <summary>
    /// Turns a progress message into a ProgressData event, and raises nothing when the message
    /// fails to deserialize.
    /// </summary>
    private void OnProgress(string url, string content)
    {
        // Enum.Parse accepts a member name or a numeric string, and "2" is parsed when State is
        // null. An unknown value, or an exception from an event handler, is caught and logged
        // here, so it never propagates into the UdiClient callback.
        try
        {
            // url 中包含应用名称
            if (TryDeserializeData(content, AutoUpdaterJsonContext.Default.ProgressInfo,
                    out ProgressInfo? progressInfo))
                ProgressChanged?.Invoke(this,
                    new ProgressData
                    {
                        Progress = Convert.ToInt16(progressInfo.Progress),
                        State = Enum.Parse<ProgressState>(progressInfo.State ?? "2")
                    });
        }
        catch (Exception e)
        {
            AutoUpdaterLogger.Error("OnProgress Error", e);
        }
    }

    /// <summary>
    /// Returns true with data only when content is non-empty and deserializes to a non-null value
    /// through the source-generated type info. Empty content, a JSON null and a parse error all
    /// return false, and a parse error is also logged.
    /// </summary>
    private bool TryDeserializeData<T>(string content, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> dataType,
        [NotNullWhen(true)] out T? data)
    {
        try
        {
            if (!string.IsNullOrEmpty(content))
            {
                var result = JsonSerializer.Deserialize<T>(content, dataType);
                if (result != null)
                {
                    data = result;
                    return true;
                }
            }
        }
        catch (Exception e)
        {
            AutoUpdaterLogger.Error($"DeserializeData to {typeof(T).Name} Error", e);
        }

        data = default;
        return false;
    }


    /// <summary>
    /// Releases the UdiClient shared by all steps; any pending sources in the dictionaries are left
    /// untouched.
    /// </summary>
    public void Dispose()
    {
        _udiClient.Dispose();
    }
}
