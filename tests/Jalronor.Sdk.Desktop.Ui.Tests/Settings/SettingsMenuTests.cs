/*
 * Checks that the settings menu and the settings shortcut both open the settings through the
 * shared SettingsOpening service, and that the menu's about entry shows a dialog titled with the
 * product name.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Settings;

public sealed class SettingsMenuTests : ExampleContext
{
    [Fact]
    public void TheMenuOpensTheSettingsAndTheAboutDialog()
    {
        var menu = Render<SettingsMenu>(p => p.Add(m => m.Product, "Example").Add(m => m.Logo, "logo.svg"));

        menu.Find(".settings-menu-anchor button").Click();
        menu.Find("[data-key=settings]").Click();
        Assert.True(Services.GetRequiredService<SettingsOpening>().IsOpen);
        // Choosing a menu entry also closes its popup.
        Assert.Empty(menu.FindAll(".popup"));

        menu.Find(".settings-menu-anchor button").Click();
        menu.Find("[data-key=about]").Click();
        Assert.Contains("Example", menu.Find(".dialog-title").TextContent);
    }

    [Fact]
    public void TheShortcutTheMenuShowsOpensTheSettings()
    {
        var opening = Services.GetRequiredService<SettingsOpening>();
        var shortcut = Render<SettingsShortcut>();

        // Ctrl+Q is not the settings shortcut, so only Ctrl+comma opens them.
        shortcut.Instance.Press(new() { Key = "q", CtrlKey = true });
        Assert.False(opening.IsOpen);
        shortcut.Instance.Press(new() { Key = ",", CtrlKey = true });
        Assert.True(opening.IsOpen);
    }
}
