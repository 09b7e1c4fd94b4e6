// Stand-in for the update server and the installer of the native shell. It offers the release that
// the feed file named by the setting Stubs:UpdateFeed holds, read at each check, or the one a test's
// own call to Offer names; with neither it offers nothing, so a check answers up to date. The file is
// { "version": "9.0.0", "mandatory": false, "notes": "one line\nanother" }. A download reports its
// progress in steps, and restarting onto an update only records which one it was asked for.
using System.Text.Json;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.Configuration;

namespace Jalronor.Sdk.Stubs.Settings;

public sealed class UpdateFeedStandIn(IConfiguration configuration) : IDesktopUpdateFeed
{
    private DesktopUpdateRelease? _offered;

    /// <summary>The update a restart was asked for; <c>null</c> until one was.</summary>
    public DesktopUpdate? RestartedOnto { get; private set; }

    /// <summary>Offers <paramref name="release"/> from now on, on every channel.</summary>
    public void Offer(DesktopUpdateRelease release) => _offered = release;

    public async Task<DesktopUpdateRelease?> LatestAsync(DesktopUpdateChannel channel, CancellationToken cancellationToken)
    {
        if (_offered is not null || configuration["Stubs:UpdateFeed"] is not { Length: > 0 } path)
        {
            return _offered;
        }

        await using FileStream file = File.OpenRead(path);
        FeedFile? feed = await JsonSerializer.DeserializeAsync<FeedFile>(file, JsonSerializerOptions.Web, cancellationToken);
        return feed is null ? null : new DesktopUpdateRelease
        {
            Update = new DesktopUpdate(feed.Version, DesktopUpdateMode.Download),
            Mandatory = feed.Mandatory,
            Notes = feed.Notes,
        };
    }

    /// <summary>The feed file's release.</summary>
    private sealed record FeedFile(string Version, bool Mandatory, string? Notes);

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
