/*
 * Drives a rendered settings dialog through clicks, changes and key presses, then checks what
 * reached the settings file on disk. Each test renders the dialog through RenderTheDialog, which
 * counts OnClose calls in _closed and waits for the dialog to report itself loaded before
 * returning. Checks of saved values go through SavedAsync, which reads the file fresh from
 * DataFolder, so they see what was written and not the dialog's own state.
 */
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Settings;

public sealed class SettingsDialogTests : ExampleContext
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this count starts at zero in every test.
    /// </summary>
    private int _closed;

    private IRenderedComponent<SettingsDialog> RenderTheDialog(IReadOnlyList<SettingsPage>? pages = null)
    {
        var dialog = Render<SettingsDialog>(p => p
            .Add(d => d.OnClose, () => _closed++)
            .Add(d => d.Pages, pages ?? []));
        // Acting before data-loaded reads "true" could change fields the dialog then overwrites
        // with the loaded settings.
        dialog.WaitForAssertion(() => Assert.Equal("true", dialog.Find("[data-loaded]").GetAttribute("data-loaded")), TimeSpan.FromSeconds(5));
        return dialog;
    }

    /// <summary>
    /// New file and folder objects are built on each call, so every call rereads the file rather
    /// than reusing a cached copy.
    /// </summary>
    private async Task<DesktopSettings> SavedAsync() =>
        (await new DesktopSettingsFile(new DesktopDataFolder(DataFolder), new DesktopSettingsSetAside()).ReadAsync(default)).Settings;

    [Fact]
    public async Task ApplyKeepsTheDialogOpenOkClosesItAndTheSearchNarrowsTheCategories()
    {
        var dialog = RenderTheDialog();

        dialog.Find("[data-field=theme] select").Change("Dark");
        dialog.Find("[data-action=apply]").Click();
        // The Apply button turning disabled is the sign that the save finished and nothing is left
        // unsaved.
        dialog.WaitForAssertion(() => Assert.True(dialog.Find("[data-action=apply]").HasAttribute("disabled")), TimeSpan.FromSeconds(5));
        Assert.True(await KeptAsync(async () => (await SavedAsync()).Theme == DesktopTheme.Dark));
        Assert.Equal(0, _closed);

        dialog.Find(".settings-search input").Input("channel");
        // Searching "channel" must leave exactly one category row, keyed "updates", which the next
        // click selects.
        dialog.WaitForAssertion(() => Assert.Equal(["updates"], dialog.FindAll(".tree-row").Select(row => row.GetAttribute("data-key"))), TimeSpan.FromSeconds(5));
        dialog.Find(".tree-row").Click();
        dialog.Find("[data-field=channel] select").Change("Beta");
        dialog.Find("[data-action=ok]").Click();
        dialog.WaitForAssertion(() => Assert.Equal(1, _closed), TimeSpan.FromSeconds(5));
        Assert.True(await KeptAsync(async () => (await SavedAsync()).UpdateChannel == DesktopUpdateChannel.Beta));

        // The dialog is still rendered after OK, so Cancel can be clicked and raises OnClose a
        // second time, taking the count to 2.
        dialog.Find("[data-action=cancel]").Click();
        Assert.Equal(2, _closed);
    }

    [Fact]
    public async Task ASaveThatFailsPartlyNamesWhatWasSavedAndWhatWasNot()
    {
        bool kept = false, changed = false;
        // A page of the caller's own: HasChanges reads the local flag and Apply records that it
        // ran, so the test can see whether the dialog applied it.
        SettingsPage page = new()
        {
            Key = "example",
            Name = "Example",
            Content = _ => builder => builder.AddContent(0, "Example page"),
            HasChanges = () => changed,
            Apply = _ => { kept = true; return Task.CompletedTask; },
        };
        var dialog = RenderTheDialog([page]);
        // The settings file can't be written where its new copy would go is taken by a folder.
        Directory.CreateDirectory(Path.Combine(DataFolder, DesktopSettingsFile.FileName + ".new"));

        dialog.Find("[data-field=theme] select").Change("Light");
        // The theme change marks the built-in appearance page as changed, and this marks the
        // example page too, so OK has two pages to save.
        changed = true;
        dialog.Find("[data-action=ok]").Click();

        var refusal = dialog.WaitForElement(".settings-refusal", TimeSpan.FromSeconds(5));
        Assert.Equal("SettingsDialog_PartlySaved", refusal.GetAttribute("data-message"));
        // The example page saves in memory and succeeds, while the appearance page cannot write
        // past the blocking folder, so the refusal names one of each.
        Assert.Equal("example", refusal.GetAttribute("data-saved"));
        Assert.Equal("appearance", refusal.GetAttribute("data-unsaved"));
        Assert.True(kept);
        // After a partial failure the dialog stays open and the file still holds the default
        // System theme.
        Assert.Equal(0, _closed);
        Assert.Equal(DesktopTheme.System, (await SavedAsync()).Theme);
    }

    [Fact]
    public async Task EscapeInTheSearchClearsItAndOnlyThenCancels()
    {
        var dialog = RenderTheDialog();
        dialog.Find(".settings-search input").Input("channel");

        // The first Escape only empties the search text; the close count staying at zero shows it
        // did not cancel.
        await dialog.Find(".settings-search input").KeyDownAsync(new KeyboardEventArgs { Key = "Escape" });
        Assert.Equal(("", 0), (dialog.Find(".settings-search input").GetAttribute("value"), _closed));
        await dialog.Find(".settings-search input").KeyDownAsync(new KeyboardEventArgs { Key = "Escape" });
        Assert.Equal(1, _closed);
    }
}
