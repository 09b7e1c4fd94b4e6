// Stand-in for the update server and the installer of the native shell. It offers nothing until a
// test's own call to Offer names a release, so a check answers up to date; a download reports its
// progress in steps, and restarting onto an update only records which one it was asked for.
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Updates;

namespace Jalronor.Sdk.Stubs.Settings;

public sealed class UpdateFeedStandIn : IDesktopUpdateFeed
{
    private DesktopUpdateRelease? _offered;

    /// <summary>The update a restart was asked for; <c>null</c> until one was.</summary>
    public DesktopUpdate? RestartedOnto { get; private set; }

    /// <summary>Offers <paramref name="release"/> from now on, on every channel.</summary>
    public void Offer(DesktopUpdateRelease release) => _offered = release;

    public Task<DesktopUpdateRelease?> LatestAsync(DesktopUpdateChannel channel, CancellationToken cancellationToken) =>
        Task.FromResult(_offered);

    public async Task DownloadAsync(DesktopUpdate update, IProgress<int> progress, CancellationToken cancellationToken)
    {
        for (int percent = 0; percent <= 100; percent += 25)
        {
            cancellationToken.ThrowIfCancellationRequested();
            progress.Report(percent);
            await Task.Yield();
        }
    }

    public Task RestartOntoAsync(DesktopUpdate update, CancellationToken cancellationToken)
    {
        RestartedOnto = update;
        return Task.CompletedTask;
    }
}
