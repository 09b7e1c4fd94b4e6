/*
 * Renders the tab strip for two example projects, with "alpha" marked current, and wires its two
 * callbacks into lists. The selected tab is checked for its aria state, its tooltip and its icon
 * letters. A left click on "beta" should reach only CurrentChanged, and a middle-button release on
 * it only OnClose.
 */
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Shell;
using Jalronor.Sdk.Desktop.Ui.Example.Projects;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

public sealed class ScopeTabsTests : ExampleContext
{
    [Fact]
    public void Shows_the_open_scopes_and_tells_of_the_one_chosen_and_the_one_closed()
    {
        var chosen = new List<string>();
        var closed = new List<string>();
        IOpenScope[] scopes =
        [
            new ExampleProject("alpha", "Alpha", "AL", IdentityColor.Amber, "On the server"),
            new ExampleProject("beta", "Beta", "BE", IdentityColor.Teal, ""),
        ];
        IRenderedComponent<ScopeTabs> tabs = Render<ScopeTabs>(ps => ps
            .Add(p => p.Scopes, scopes)
            .Add(p => p.Current, "alpha")
            .Add(p => p.Label, "Projects")
            .Add(p => p.CurrentChanged, chosen.Add)
            .Add(p => p.OnClose, closed.Add));

        var alpha = tabs.Find("[role=tab][data-key=alpha]");
        Assert.Equal("true", alpha.GetAttribute("aria-selected"));
        // The tooltip joins the project's name and its last constructor argument with a newline.
        Assert.Equal("Alpha\nOn the server", alpha.GetAttribute("title"));
        Assert.Equal("AL", alpha.QuerySelector(".project-icon")!.TextContent);

        tabs.Find("[role=tab][data-key=beta]").Click();
        // In DOM mouse events, Button 1 is the middle button, the one that closes a tab.
        tabs.Find("[role=tab][data-key=beta]").MouseUp(new MouseEventArgs { Button = 1 });

        // Each list holds "beta" once, so the click did not also close the tab and the middle
        // button did not also select it.
        Assert.Equal(["beta"], chosen);
        Assert.Equal(["beta"], closed);
    }
}
