using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.OAuth.Waits;

/// <summary>Whether a sign-in is running for a slot: at once, then on each change.</summary>
public sealed record WatchOAuthWait(string SlotName) : IStreamQuery<bool>;

/// <summary>Cancels the sign-in running for a slot.</summary>
public sealed record CancelOAuthWait(string SlotName) : ICommand;

/// <summary>The sign-ins running, by slot name, each cancellable.</summary>
public sealed class OAuthWaits
{
    private readonly Watched<bool> _running = new(false);
    private readonly Lock _gate = new();
    private readonly Dictionary<string, CancellationTokenSource> _cancels = [];

    /// <summary>Marks a wait as running for <paramref name="slotName"/>; disposing the answer ends it.</summary>
    public Wait Begin(string slotName, CancellationToken cancellationToken)
    {
        CancellationTokenSource cancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        lock (_gate)
        {
            if (_cancels.Remove(slotName, out CancellationTokenSource? earlier))
                earlier.Cancel();
            _cancels[slotName] = cancel;
        }

        _running.Set(slotName, true);
        return new Wait(this, slotName, cancel);
    }

    public void Cancel(string slotName)
    {
        lock (_gate)
            if (_cancels.GetValueOrDefault(slotName) is { } cancel)
                cancel.Cancel();
    }

    public IAsyncEnumerable<bool> Watch(string slotName, CancellationToken cancellationToken) =>
        _running.Watch(slotName, cancellationToken);

    private void End(string slotName, CancellationTokenSource cancel)
    {
        lock (_gate)
        {
            if (_cancels.GetValueOrDefault(slotName) != cancel)
                return;
            _cancels.Remove(slotName);
        }

        _running.Set(slotName, false);
    }

    /// <summary>One running wait; its token is cancelled by <see cref="CancelOAuthWait"/> or its caller.</summary>
    public sealed class Wait(OAuthWaits waits, string slotName, CancellationTokenSource cancel) : IDisposable
    {
        public CancellationToken Token => cancel.Token;

        public void Dispose()
        {
            waits.End(slotName, cancel);
            cancel.Dispose();
        }
    }
}

public sealed class WatchOAuthWaitHandler(OAuthWaits waits) : IStreamQueryHandler<WatchOAuthWait, bool>
{
    public IAsyncEnumerable<bool> HandleAsync(WatchOAuthWait query, CancellationToken cancellationToken) =>
        waits.Watch(query.SlotName, cancellationToken);
}

public sealed class CancelOAuthWaitHandler(OAuthWaits waits) : ICommandHandler<CancelOAuthWait>
{
    public Task HandleAsync(CancelOAuthWait command, CancellationToken cancellationToken)
    {
        waits.Cancel(command.SlotName);
        return Task.CompletedTask;
    }
}
