using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.About;
using Jalronor.Sdk.Desktop.Settings;

namespace Jalronor.Sdk.Desktop.Updates;

/// <summary>
/// The program's update offer: what the feed offers beyond the running version, and how far
/// applying it has come. Every change is told to the watchers.
/// </summary>
public sealed class DesktopUpdates(IDesktopUpdateFeed feed, DesktopSettingsFile settings, TimeProvider time)
    : IStreamQueryHandler<WatchDesktopUpdateOffer, DesktopUpdateOfferState>,
      ICommandHandler<StartDesktopUpdateChecks>,
      ICommandHandler<CheckForDesktopUpdate, DesktopUpdateCheck>,
      ICommandHandler<ApplyDesktopUpdate>,
      ICommandHandler<DismissDesktopUpdate>,
      IQueryHandler<GetDesktopVersionRunning, string>
{
    /// <summary>
    /// The first check runs at once, then one runs every six hours.
    /// </summary>
    public static readonly TimeSpan CheckInterval = TimeSpan.FromHours(6);

    private readonly Lock _gate = new();
    /// <summary>
    /// A build without a version counts as "0.0.0", so any parsable offer is newer.
    /// </summary>
    private DesktopUpdateOfferState _state = new() { CurrentVersion = RunningBuild.OfThisProcess().Version ?? "0.0.0" };
    /// <summary>
    /// This is the version the user dismissed. Later checks do not offer it again unless it is
    /// mandatory.
    /// </summary>
    private string? _dismissed;
    private ITimer? _checks;

    private event Action<DesktopUpdateOfferState>? Changed;

    /// <summary>
    /// CurrentVersion is set at construction and every later state is made with `with`, so it is
    /// never null here.
    /// </summary>
    public Task<string> HandleAsync(GetDesktopVersionRunning query, CancellationToken cancellationToken) =>
        Task.FromResult(_state.CurrentVersion!);

    public async IAsyncEnumerable<DesktopUpdateOfferState> HandleAsync(WatchDesktopUpdateOffer query,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        Channel<DesktopUpdateOfferState> changes = Channel.CreateUnbounded<DesktopUpdateOfferState>();
        void Tell(DesktopUpdateOfferState state) => changes.Writer.TryWrite(state);
        // Subscribing before yielding the current state means no change is missed, though a
        // watcher may see one state twice.
        Changed += Tell;
        try
        {
            yield return _state;
            while (true)
            {
                yield return await changes.Reader.ReadAsync(cancellationToken);
            }
        }
        finally
        {
            Changed -= Tell;
        }
    }

    public Task HandleAsync(StartDesktopUpdateChecks command, CancellationToken cancellationToken)
    {
        lock (_gate)
        {
            // Under the lock, repeated start commands make only one timer. Checks run with no
            // token, so they are not tied to the caller.
            _checks ??= time.CreateTimer(_ => _ = CheckAsync(CancellationToken.None), null, TimeSpan.Zero, CheckInterval);
        }
        return Task.CompletedTask;
    }

    public Task<DesktopUpdateCheck> HandleAsync(CheckForDesktopUpdate command, CancellationToken cancellationToken) =>
        CheckAsync(cancellationToken);

    public async Task HandleAsync(ApplyDesktopUpdate command, CancellationToken cancellationToken)
    {
        OfferedDesktopUpdate? offered = _state.Offered;
        // Applying does nothing when no offer exists or one is already downloading or restarting,
        // so a second apply starts no second download.
        if (offered is null or { Downloading: true } or { Restarting: true }) return;
        DesktopUpdate update = offered.Update;
        try
        {
            // A download update is fetched first and then handled as a restart. A restart update
            // goes straight to the restart.
            if (update.Mode == DesktopUpdateMode.Download)
            {
                Offer(offered with { Downloading = true, Failed = false, Progress = 0 });
                // Progress goes through Change, so a report arriving after the offer was cleared
                // is dropped.
                await feed.DownloadAsync(update, new Reported(percent => Change(o => o with { Progress = percent })), cancellationToken);
                update = update with { Mode = DesktopUpdateMode.Restart };
            }
            Change(o => o with { Update = update, Downloading = false, Restarting = true, Failed = false, Progress = 100 });
            await feed.RestartOntoAsync(update, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // A stopped download leaves the offer to be taken again.
            Change(o => o with { Update = update, Downloading = false, Restarting = false });
            // The flags are reset before rethrowing, so the caller still sees the cancellation.
            // Failed keeps its earlier value.
            throw;
        }
        catch (Exception)
        {
            // Other failures are not thrown. Failed tells the watchers, and the offer stays so it
            // can be applied again.
            Change(o => o with { Update = update, Downloading = false, Restarting = false, Failed = true });
        }
    }

    public Task HandleAsync(DismissDesktopUpdate command, CancellationToken cancellationToken)
    {
        // A mandatory offer cannot be dismissed.
        if (_state.Offered is { Mandatory: false } offered)
        {
            _dismissed = offered.Update.Version;
            Publish(_state with { Offered = null });
        }
        return Task.CompletedTask;
    }

    private async Task<DesktopUpdateCheck> CheckAsync(CancellationToken cancellationToken)
    {
        DesktopUpdateRelease? release;
        try
        {
            // The channel is read on every check, so a changed channel takes effect from the next
            // check.
            DesktopUpdateChannel channel = (await settings.ReadAsync(cancellationToken)).Settings.UpdateChannel;
            release = await feed.LatestAsync(channel, cancellationToken);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // A failed check leaves the offer and LastChecked as they were. Cancellation still
            // propagates.
            return new DesktopUpdateCheck(DesktopUpdateCheckOutcome.Failed);
        }

        DateTimeOffset now = time.GetUtcNow();
        // Only the part before '-' is parsed. "1.2.0" is newer than running "1.2.0-beta", but
        // "1.2.0-rc2" is not newer than "1.2.0-rc1". When a version fails to parse, such as "3",
        // any different text counts as newer.
        if (release is null || !IsNewer(release.Update.Version, _state.CurrentVersion!))
        {
            // An offer being downloaded or restarted is not withdrawn. In that case nothing is
            // published, and LastChecked stays as it was.
            if (_state.Offered is not { Downloading: true } and not { Restarting: true })
            {
                Publish(_state with { Offered = null, LastChecked = now });
            }
            return new DesktopUpdateCheck(DesktopUpdateCheckOutcome.UpToDate);
        }

        OfferedDesktopUpdate? offered = _state.Offered;
        // An offer for the same version is kept with its progress and flags. A new version is
        // offered unless it was dismissed and is not mandatory.
        if (offered?.Update.Version != release.Update.Version)
        {
            offered = release.Mandatory || _dismissed != release.Update.Version
                ? new OfferedDesktopUpdate { Update = release.Update, Notes = release.Notes, Mandatory = release.Mandatory }
                : null;
        }
        Publish(_state with { Offered = offered, LastChecked = now });
        // The outcome says an update is available even when a dismissed offer stays hidden.
        return new DesktopUpdateCheck(DesktopUpdateCheckOutcome.UpdateAvailable, release.Update);
    }

    /// <summary>Whether <paramref name="offered"/> is a later version than <paramref name="running"/>.</summary>
    private static bool IsNewer(string offered, string running) =>
        Version.TryParse(offered.Split('-')[0], out Version? a) && Version.TryParse(running.Split('-')[0], out Version? b)
            ? a > b || (a == b && running.Contains('-') && !offered.Contains('-'))
            : !string.Equals(offered, running, StringComparison.Ordinal);

    private void Offer(OfferedDesktopUpdate offered) => Publish(_state with { Offered = offered });

    private void Change(Func<OfferedDesktopUpdate, OfferedDesktopUpdate> change)
    {
        lock (_gate)
        {
            // Nothing happens when no offer exists.
            if (_state.Offered is not { } offered) return;
            _state = _state with { Offered = change(offered) };
        }
        // Watchers are told outside the lock, so their handlers never run while holding it.
        Changed?.Invoke(_state);
    }

    private void Publish(DesktopUpdateOfferState state)
    {
        lock (_gate)
        {
            _state = state;
        }
        Changed?.Invoke(state);
    }

    /// <summary>
    /// This reports on the calling thread, unlike Progress&lt;T&gt;, which posts to the captured
    /// synchronization context.
    /// </summary>
    private sealed class Reported(Action<int> report) : IProgress<int>
    {
        public void Report(int value) => report(value);
    }
}
