// Stand-in for dotnetCampus.AsyncWorkerCollection (not served by NuGet): KeepLastReentrancyTask, which runs an
// async job one call at a time and, of the calls made during a run, runs only the last.
namespace dotnetCampus.Threading.Reentrancy;

/// <summary>
/// Runs an async job for one parameter at a time. Calls made while a run is in progress wait; when it ends, only
/// the parameter of the last of them is run, and every waiting call gets the result (or error) of that run.
/// </summary>
public class KeepLastReentrancyTask<TParameter, TResult>
{
    private readonly Func<TParameter, Task<TResult>> _task;
    private readonly bool _configureAwait;
    private readonly object _locker = new();
    private bool _isRunning;
    private TParameter _queuedParameter = default!;
    private TaskCompletionSource<TResult>? _queuedCompletion;

    /// <param name="task">The job to run.</param>
    /// <param name="configureAwait">
    /// Whether the queued runs continue on the context of the first call (true, e.g. the UI thread) or on any thread.
    /// </param>
    public KeepLastReentrancyTask(Func<TParameter, Task<TResult>> task, bool configureAwait = false)
    {
        _task = task;
        _configureAwait = configureAwait;
    }

    /// <summary>
    /// Runs the job for <paramref name="parameter" /> now, or after the current run if one is in progress, unless a
    /// later call replaces it first; then the result is that of the later call's run.
    /// </summary>
    public Task<TResult> InvokeAsync(TParameter parameter)
    {
        TaskCompletionSource<TResult> completion;
        bool start;
        lock (_locker)
        {
            _queuedParameter = parameter;
            completion = _queuedCompletion ??=
                new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            start = !_isRunning;
            _isRunning = true;
        }

        if (start)
        {
            _ = RunAsync();
        }

        return completion.Task;
    }

    private async Task RunAsync()
    {
        while (true)
        {
            TParameter parameter;
            TaskCompletionSource<TResult> completion;
            lock (_locker)
            {
                if (_queuedCompletion is null)
                {
                    _isRunning = false;
                    return;
                }

                parameter = _queuedParameter;
                completion = _queuedCompletion;
                _queuedParameter = default!;
                _queuedCompletion = null;
            }

            try
            {
                completion.SetResult(await _task(parameter).ConfigureAwait(_configureAwait));
            }
            catch (Exception ex)
            {
                completion.SetException(ex);
            }
        }
    }
}
