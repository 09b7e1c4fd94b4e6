/*
 * Exercises the confirmation alerts through the example context. A delete confirmation is
 * registered as skippable, and its "do not ask again" choice is stored through the dispatcher. The
 * tests also cover the Confirmations settings page that turns asking back on, and the
 * unsaved-changes alert shown on quit. Each stored choice is checked twice: in the rendered markup
 * and by querying GetConfirmations.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Ui.Components.Confirmations;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Confirmations;

public sealed class ConfirmationTests : ExampleContext
{
    /// <summary>
    /// One shared confirmation ties together the registered skippable entry, the rendered alerts
    /// and the GetConfirmations queries. The settings page finds its field by the same key,
    /// delete-project.
    /// </summary>
    private static readonly DesktopConfirmation Delete = new("delete-project");

    /// <summary>
    /// Registering the confirmation as a SkippableConfirmation singleton is what lets the alert
    /// offer its checkbox and the Confirmations page list it.
    /// </summary>
    public ConfirmationTests() : base(services: services => services.AddSingleton(new SkippableConfirmation
    {
        Confirmation = Delete,
        Labels = typeof(SettingsDialog),
        Label = "SettingsDialog_Confirmations",
    }))
    {
    }

    private IRenderedComponent<ConfirmationAlert> RenderTheAlert(Action confirmed) =>
        Render<ConfirmationAlert>(p => p
            .Add(a => a.Confirmation, Delete)
            .Add(a => a.Title, "Delete the project?")
            .Add(a => a.ConfirmLabel, "Delete")
            .Add(a => a.CancelLabel, "Cancel")
            .Add(a => a.OnConfirm, confirmed));

    [Fact]
    public async Task DoNotAskAgainIsKeptBeforeTheActionAndTheNextTimeTheActionRunsAtOnce()
    {
        int confirmed = 0;
        var alert = RenderTheAlert(() => confirmed++);
        // Ticking the box before confirming is what marks the confirmation as skipped.
        alert.WaitForElement(".alert-checkbox input", TimeSpan.FromSeconds(5)).Change(true);
        alert.Find("[data-action=confirm]").Click();

        alert.WaitForAssertion(() => Assert.Equal(1, confirmed), TimeSpan.FromSeconds(5));
        var dispatcher = Services.GetRequiredService<IDispatcher>();
        // The skip must already be stored once OnConfirm has run. ShouldAsk returning false means
        // later alerts for Delete are not shown.
        Assert.True(await KeptAsync(async () => !(await dispatcher.QueryAsync(new GetConfirmations())).ShouldAsk(Delete)));
        Assert.Contains(Services.GetRequiredService<WindowNotificationCentre>().Items, shown => shown.Item.Title == "You will not be asked again");

        // A second alert for the same confirmation calls OnConfirm by itself, so the count reaches
        // 2 with no click and no .alert markup drawn.
        var again = RenderTheAlert(() => confirmed++);
        again.WaitForAssertion(() => Assert.Equal(2, confirmed), TimeSpan.FromSeconds(5));
        Assert.Empty(again.FindAll(".alert"));
    }

    [Fact]
    public async Task TheConfirmationsPageAsksAgainOnceApplied()
    {
        // Starts from a skipped confirmation, so the page shows its box unticked.
        await Services.GetRequiredService<IDispatcher>().SendAsync(new SkipConfirmation(Delete));
        var dialog = Render<SettingsDialog>();
        dialog.WaitForElement(".tree-row[data-key=confirmations]", TimeSpan.FromSeconds(5)).Click();

        var asked = dialog.WaitForElement("[data-field=delete-project] input", TimeSpan.FromSeconds(5));
        Assert.Equal("Questions about losing work are always asked.", dialog.Find(".confirmations-page-note").TextContent.Trim());
        Assert.False(asked.HasAttribute("checked"));
        // Ticking alone changes nothing stored. Apply does, and the query after it checks that
        // asking is back.
        asked.Change(true);
        dialog.Find("[data-action=apply]").Click();
        var dispatcher = Services.GetRequiredService<IDispatcher>();
        Assert.True(await KeptAsync(async () => (await dispatcher.QueryAsync(new GetConfirmations())).ShouldAsk(Delete)));
    }

    [Fact]
    public void TheUnsavedChangesAlertNamesTheQuitAndOffersSavingAll()
    {
        int discarded = 0, saved = 0;
        var alert = Render<UnsavedChangesAlert>(p => p
            .Add(a => a.Count, 2)
            .Add(a => a.Action, UnsavedChangesAction.Quit)
            .Add(a => a.Product, "Example")
            .Add(a => a.OnDiscard, () => discarded++)
            .Add(a => a.OnSaveAll, () => saved++));

        Assert.Equal("Quit Example with 2 unsaved tabs?", alert.Find(".alert-title").TextContent);
        alert.Find("[data-action=save-all]").Click();
        alert.Find("[data-action=discard]").Click();
        // Each button raises only its own callback, once, so both counters end at 1.
        Assert.Equal((1, 1), (saved, discarded));
    }
}
