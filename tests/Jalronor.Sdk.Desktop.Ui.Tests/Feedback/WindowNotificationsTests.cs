/*
 * Checks how update releases reach the window. An optional release appears as a notification whose
 * link opens its notes line by line and whose update action has the feed restarted onto that
 * version. A mandatory release replaces the notification with a modal dialog. The first test
 * offers releases to the update feed resolved from the services and sends CheckForDesktopUpdate
 * through the dispatcher. The second points the Stubs:UpdateFeed setting at a JSON file in the
 * data folder and rewrites it between checks, showing the file is read again each time. Both
 * render with DesktopHostKind.Desktop cascaded.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Stubs.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Feedback;

public sealed class WindowNotificationsTests : ExampleContext
{
    [Fact]
    public async Task AnOptionalUpdateIsNotifiedWithItsNotesAndAMandatoryOneTakesTheWindow()
    {
        var feed = Services.GetRequiredService<UpdateFeedStandIn>();
        // Offered in Download mode, yet after the update action the feed is expected to be
        // restarted onto 99.0.0 in Restart mode.
        feed.Offer(new DesktopUpdateRelease { Update = new("99.0.0", DesktopUpdateMode.Download), Notes = "Faster start\nSafer saves" });
        var window = Render<WindowNotifications>(p => p
            .Add(n => n.Product, "Example")
            .AddCascadingValue(DesktopHostKind.Desktop));

        // Sending the check is what carries the feed's offer to the window.
        await Services.GetRequiredService<IDispatcher>().SendAsync(new CheckForDesktopUpdate());
        var offer = window.WaitForElement("[data-key=desktop-update]", TimeSpan.FromSeconds(5));
        Assert.Equal("Example 99.0.0 is available", offer.QuerySelector(".notification-title")!.TextContent);
        offer.QuerySelector(".notification-actions .link")!.Click();
        // The notes string is split at its newline, giving one release-notes line each.
        window.WaitForAssertion(() => Assert.Equal(["Faster start", "Safer saves"],
            window.FindAll(".release-notes-line").Select(line => line.TextContent)), TimeSpan.FromSeconds(5));

        window.Find("[data-action=update]").Click();
        window.WaitForAssertion(() => Assert.Equal(new DesktopUpdate("99.0.0", DesktopUpdateMode.Restart), feed.RestartedOnto), TimeSpan.FromSeconds(5));

        // A mandatory release takes over: the dialog appears, and the earlier optional
        // notification is gone.
        feed.Offer(new DesktopUpdateRelease { Update = new("100.0.0", DesktopUpdateMode.Restart), Mandatory = true });
        await Services.GetRequiredService<IDispatcher>().SendAsync(new CheckForDesktopUpdate());
        window.WaitForAssertion(() =>
        {
            Assert.NotNull(window.Find("dialog.mandatory-update"));
            Assert.Empty(window.FindAll("[data-key=desktop-update]"));
        }, TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task TheFeedFileTheSettingNamesIsOfferedAndReadAgainAtEachCheck()
    {
        string feed = Path.Combine(DataFolder, "feed.json");
        // No check is sent before the wait below, so the file's release must reach the window once
        // it renders.
        Configuration["Stubs:UpdateFeed"] = feed;
        File.WriteAllText(feed, """{ "version": "99.0.0", "notes": "Faster start\nSafer saves" }""");
        var window = Render<WindowNotifications>(p => p
            .Add(n => n.Product, "Example")
            .AddCascadingValue(DesktopHostKind.Desktop));
        window.WaitForAssertion(() => Assert.Equal("Example 99.0.0 is available",
            window.Find("[data-key=desktop-update] .notification-title").TextContent), TimeSpan.FromSeconds(5));

        // Rewriting the file and checking again yields the mandatory dialog, which shows the file
        // is not read only once.
        File.WriteAllText(feed, """{ "version": "99.1.0", "mandatory": true }""");
        await Services.GetRequiredService<IDispatcher>().SendAsync(new CheckForDesktopUpdate());
        window.WaitForAssertion(() => Assert.NotNull(window.Find("dialog.mandatory-update")), TimeSpan.FromSeconds(5));
    }
}
