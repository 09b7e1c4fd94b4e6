/*
 * Checks that a dialog with a size key keeps its size across renders. KeepSizeAsync writes
 * dialog-sizes.json into the context's data folder. A later dialog with the same key opens at the
 * kept width and height, and a double-click on its header forgets the size.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Overlays;

public sealed class DialogSizesTests : ExampleContext
{
    [Fact]
    public async Task AResizedDialogIsKeptInTheDataFolderAndOpensAtThatSize()
    {
        var dialog = Render<Dialog>(p => p
            .Add(d => d.Title, "Settings").Add(d => d.SizeKey, SettingsDialog.SizeKey)
            .Add(d => d.MinimumWidth, 400).Add(d => d.MinimumHeight, 300));
        // KeepSizeAsync is run through the renderer's dispatcher.
        await dialog.InvokeAsync(() => dialog.Instance.KeepSizeAsync(900, 700));
        Assert.True(File.Exists(Path.Combine(DataFolder, "dialog-sizes.json")));

        // The second dialog passes no minimum sizes; only the kept 900 by 700 can set its style.
        var again = Render<Dialog>(p => p.Add(d => d.Title, "Settings").Add(d => d.SizeKey, SettingsDialog.SizeKey));
        // The kept size is read after the first render, so the check retries for up to five
        // seconds.
        again.WaitForAssertion(() => Assert.Contains("width:900px;height:700px", again.Find(".dialog").GetAttribute("style")), TimeSpan.FromSeconds(5));

        await again.Find(".dialog-header").DoubleClickAsync(new());
        // The double-click clears the entry, so reading the key answers null.
        Assert.Null(await Services.GetRequiredService<IDialogSizes>().ReadAsync(SettingsDialog.SizeKey));
    }
}
