namespace Jalronor.Sdk.Ui;

/// <summary>
/// Saves on request, but no sooner than an interval after the last save: requests in between
/// are gathered into one save at the interval's end.
/// </summary>
public sealed class SpacedSave(
    TimeProvider clock,
    TimeSpan interval,
    Func<Func<Task>, Task> invoke,
    Func<CancellationToken, Task> save) : IAsyncDisposable
{
    private readonly object _gate = new();
    private ITimer? _timer;
    private bool _pending;
    private bool _disposed;
    private DateTimeOffset? _last;
    private CancellationToken _token;
    private Task _saving = Task.CompletedTask;

    /// <summary>Asks for a save: at once where the last one is an interval ago, else at the interval's end.</summary>
    public Task AskAsync(CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return Task.CompletedTask;
            }

            _pending = true;
            _token = cancellationToken;
            if (_timer is not null)
            {
                return Task.CompletedTask;
            }

            TimeSpan wait = _last is { } last ? last + interval - clock.GetUtcNow() : TimeSpan.Zero;
            if (wait > TimeSpan.Zero)
            {
                _timer = clock.CreateTimer(_ => _ = SaveOnTimeAsync(), null, wait, Timeout.InfiniteTimeSpan);
                return Task.CompletedTask;
            }
        }

        return SaveAsync();
    }

    /// <summary>Saves a pending change now, once a running save has finished.</summary>
    public async Task FlushAsync()
    {
        Task saving;
        lock (_gate)
        {
            _timer?.Dispose();
            _timer = null;
            saving = _saving;
        }

        await SaveAsync();
        await saving;
    }

    /// <summary>Saves a pending change and lets a running save finish; asks after this do nothing.</summary>
    public async ValueTask DisposeAsync()
    {
        await FlushAsync();
        lock (_gate)
        {
            _disposed = true;
        }
    }

    private async Task SaveOnTimeAsync()
    {
        lock (_gate)
        {
            _timer?.Dispose();
            _timer = null;
        }

        try
        {
            await invoke(SaveAsync);
        }
        catch (Exception)
        {
            // A save on time has no caller to hear of its failure; the next ask tries again.
        }
    }

    private async Task SaveAsync()
    {
        Task before;
        TaskCompletionSource done = new(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_gate)
        {
            if (!_pending)
            {
                return;
            }

            _pending = false;
            before = _saving;
            _saving = done.Task;
        }

        try
        {
            // Saves never overlap: each waits for the one before.
            await before;
            CancellationToken token;
            lock (_gate)
            {
                _last = clock.GetUtcNow();
                token = _token;
            }

            await save(token);
        }
        finally
        {
            done.SetResult();
        }
    }
}
