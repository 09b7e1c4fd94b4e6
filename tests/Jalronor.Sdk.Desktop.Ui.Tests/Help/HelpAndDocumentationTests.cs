/*
 * Checks that a known help topic opens its registered page in the recorded browser, while an
 * unknown topic gives a callback with no delegate. It also checks that DocumentationReading passes
 * its topics to the page script as JSON on render and calls withdraw when disposed. The second
 * test switches to the invariant UI culture so the exposed title is the plain Settings, and
 * restores the earlier culture in finally.
 */
using System.Globalization;
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Stubs.Browser;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Help;

public sealed class HelpAndDocumentationTests : ExampleContext
{
    [Fact]
    public async Task AHelpTopicOpensItsPageAndAnUnknownOneDoesNothing()
    {
        var help = Services.GetRequiredService<HelpTopics>();

        // Only the settings topic is opened, so Opened must hold just its page.
        await help.HelpFor("settings").InvokeAsync();

        Assert.Equal([new Uri("https://docs.example.org/settings")], Services.GetRequiredService<RecordingBrowser>().Opened);
        // HasDelegate being false means invoking the callback does nothing.
        Assert.False(help.HelpFor("no-such-topic").HasDelegate);
    }

    [Fact]
    public async Task TheReadingIsExposedToTheShellAndWithdrawnOnDispose()
    {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
        try
        {
            var gadget = JSInterop.SetupModule(DocumentationReading.Script);
            gadget.SetupVoid("expose", _ => true);
            gadget.SetupVoid("withdraw");

            Render<DocumentationReading>();

            var exposed = gadget.VerifyInvoke("expose");
            string json = (string)exposed.Arguments[0]!;
            Assert.Contains("\"slug\":\"settings\"", json);
            Assert.Contains("\"title\":\"Settings\"", json);
            Assert.Contains("https://docs.example.org/settings", json);

            // Disposing the rendered components is what triggers the withdraw call.
            await DisposeComponentsAsync();
            gadget.VerifyInvoke("withdraw");
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
