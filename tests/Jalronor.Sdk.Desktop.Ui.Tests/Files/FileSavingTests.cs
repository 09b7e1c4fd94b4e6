/*
 * Saves through DesktopFileSaving with the page's download script mocked, as the example renders
 * in a browser. A successful save returns the name with the kind's extension, passes it to the
 * download call, and leaves nothing to reveal. A writer that throws gives null and a notification
 * that names the file but differs from the download one.
 */
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Jalronor.Sdk.Stubs.Shell;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Files;

public sealed class FileSavingTests : ExampleContext
{
    [Fact]
    public async Task TheBrowserDownloadsTheFileAndAFailedWriteIsNamed()
    {
        // Setting up the module lets VerifyInvoke check the download call and its arguments.
        var download = JSInterop.SetupModule(BrowserFiles.Script);
        download.SetupVoid("download", _ => true).SetVoidResult();
        var saving = Services.GetRequiredService<DesktopFileSaving>();
        var kind = new FileKind("Text", [".txt"]);

        string? path = await saving.SaveAsync("notes", kind, (stream, token) => stream.WriteAsync("hello"u8.ToArray(), token).AsTask(), default);

        Assert.Equal("notes.txt", path);
        Assert.Equal("notes.txt", download.VerifyInvoke("download").Arguments[0]);
        Assert.False(saving.CanReveal);

        // The writer's IOException is not thrown out of SaveAsync; it yields null and a titled
        // notification instead.
        string? failed = await saving.SaveAsync("notes", kind, (_, _) => throw new IOException("The disk is full."), default);

        Assert.Null(failed);
        var titles = Services.GetRequiredService<WindowNotificationCentre>().Items.Select(shown => shown.Item.Title).ToList();
        Assert.Contains("Downloaded notes.txt", titles);
        Assert.Contains(titles, title => title.Contains("notes.txt") && title != "Downloaded notes.txt");
    }
}
