/*
 * Runs the settings and update commands through the dispatcher against the context's data folder
 * and services. The first test writes a settings file that cannot be parsed. Watching the settings
 * then yields the defaults, and watching the set-aside files yields a path that exists. A chosen
 * culture then reaches the settings watcher and the culture query. The second test offers releases
 * through the update feed in the container: a dismissed version is no longer offered, a newer one
 * is, and a cancelled apply leaves the offer in place without a download running.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Stubs.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Settings;

public sealed class DesktopSettingsRulesTests : ExampleContext
{
    private IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();

    [Fact]
    public async Task AnUnreadableFileIsSetAsideAndAChosenLanguageReachesTheWatchers()
    {
        // The broken file must be in place before anything reads the settings.
        await File.WriteAllTextAsync(Path.Combine(DataFolder, DesktopSettingsFile.FileName), "{ not json");
        using CancellationTokenSource stop = new(TimeSpan.FromSeconds(10));
        await using var settings = Dispatcher.Stream(new WatchDesktopSettings(), stop.Token).GetAsyncEnumerator();
        await using var setAside = Dispatcher.Stream(new WatchSetAsideSettings(), stop.Token).GetAsyncEnumerator();

        Assert.True(await settings.MoveNextAsync());
        // The unreadable file gives way to the default settings.
        Assert.Equal(DesktopSettings.Default, settings.Current);
        Assert.True(await setAside.MoveNextAsync());
        // The stream yields the path of the set-aside copy, and that file exists.
        Assert.True(File.Exists(setAside.Current));

        await Dispatcher.SendAsync(new ChooseCulture("pt-BR"));
        // A chosen culture is pushed to the open watcher as a new value.
        Assert.True(await settings.MoveNextAsync());
        Assert.Equal("pt-BR", settings.Current.Culture);
        Assert.Equal(new CultureChoice("pt-BR", "pt-BR"), await Dispatcher.QueryAsync(new GetCultureChoice()));
    }

    [Fact]
    public async Task ADismissedOfferStaysAwayUntilANewerVersionAndAStoppedDownloadCanBeTakenAgain()
    {
        var feed = Services.GetRequiredService<UpdateFeedStandIn>();
        // With no release offered, the check answers up to date.
        Assert.Equal(DesktopUpdateCheckOutcome.UpToDate, (await Dispatcher.SendAsync(new CheckForDesktopUpdate())).Outcome);

        feed.Offer(new DesktopUpdateRelease { Update = new("99.0.0", DesktopUpdateMode.Download) });
        Assert.Equal(DesktopUpdateCheckOutcome.UpdateAvailable, (await Dispatcher.SendAsync(new CheckForDesktopUpdate())).Outcome);
        await Dispatcher.SendAsync(new DismissDesktopUpdate());
        await Dispatcher.SendAsync(new CheckForDesktopUpdate());
        // After the dismissal, the same version is no longer offered.
        Assert.Null((await OfferAsync()).Offered);

        feed.Offer(new DesktopUpdateRelease { Update = new("99.1.0", DesktopUpdateMode.Download) });
        await Dispatcher.SendAsync(new CheckForDesktopUpdate());
        // A higher version is offered again despite the earlier dismissal.
        Assert.Equal("99.1.0", (await OfferAsync()).Offered?.Update.Version);

        using CancellationTokenSource cancelled = new();
        cancelled.Cancel();
        // The token is already cancelled, so the apply throws before it can finish.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Dispatcher.SendAsync(new ApplyDesktopUpdate(), cancelled.Token));
        // The offer stays, with Downloading false, so the download can be started again.
        Assert.False((await OfferAsync()).Offered!.Downloading);
    }

    /// <summary>
    /// Takes the first value of a fresh offer watch as the current state, then disposes the
    /// enumerator.
    /// </summary>
    private async Task<DesktopUpdateOfferState> OfferAsync()
    {
        await using var offers = Dispatcher.Stream(new WatchDesktopUpdateOffer()).GetAsyncEnumerator();
        await offers.MoveNextAsync();
        return offers.Current;
    }
}
