/*
 * Shares one read of the running version among all callers. Each caller waits on the shared task
 * with its own token, so one caller cancelling does not stop the read for the others. Dispose
 * cancels _window, which ends the shared read and makes later calls return a cancelled task.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Updates;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// Reads the running program's version once and shares that read; a failed or cancelled read is started again.
/// </summary>
public sealed class VersionRunning : IDisposable
{
    private readonly IDispatcher _dispatcher;
    private readonly CancellationTokenSource _window = new();
    private readonly Lock _gate = new();
    private Task<string>? _reading;
    private bool _gone;

    public VersionRunning(IDispatcher dispatcher)
    {
        ArgumentNullException.ThrowIfNull(dispatcher);
        _dispatcher = dispatcher;
    }

    public Task<string> ReadAsync(CancellationToken cancellationToken)
    {
        Task<string> reading;
        lock (_gate)
        {
            if (_gone)
                return Task.FromCanceled<string>(new CancellationToken(true));
            // A null, faulted or cancelled read is replaced; a read that is still running or has
            // succeeded is reused.
            if (_reading is not { IsFaulted: false, IsCanceled: false })
                _reading = _dispatcher.QueryAsync(new GetDesktopVersionRunning(), _window.Token).WaitAsync(_window.Token);
            reading = _reading;
        }
        // A finished read is returned as is; otherwise the caller's token bounds only its own
        // wait.
        return reading.IsCompleted ? reading : reading.WaitAsync(cancellationToken);
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_gone)
                return;
            _gone = true;
        }
        _window.Cancel();
        _window.Dispose();
    }
}
