using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Example.Components.Pages;
using Jalronor.Sdk.Desktop.Ui.Tests.Projects;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Welcome;

public sealed class WelcomePageTests : ProjectsContext
{
    [Fact]
    public async Task Adds_a_project_puts_it_in_a_new_folder_and_takes_it_out_through_the_menu()
    {
        IRenderedComponent<Example.Components.Pages.Welcome> page = Render<Example.Components.Pages.Welcome>();

        page.Find(".welcome").KeyDown(new KeyboardEventArgs { Key = "n", CtrlKey = true });
        page.WaitForElement(".dialog input[data-autofocus]").Input("Orders db");
        page.Find(".dialog [data-action=submit]").Click();
        page.WaitForAssertion(() => Assert.Equal("Orders db", page.Find(".project-item-name").TextContent));

        page.Find(".project-item").Click(new MouseEventArgs { Detail = 1 });
        page.Find("[data-action=new-folder]").Click();
        page.WaitForElement(".dialog input[data-autofocus]").Input("Shop");
        page.Find(".dialog [data-action=submit]").Click();
        page.WaitForAssertion(() => Assert.Equal("Shop (1)", page.Find(".project-group-header-title").TextContent));

        page.Find(".project-item").ContextMenu(new MouseEventArgs { ClientX = 5, ClientY = 5 });
        page.WaitForElement(".popup-line[data-key='move:']").Click();
        page.WaitForElement(".popup-child .popup-line[data-key='move:']").Click();
        page.WaitForAssertion(() => Assert.Equal("Shop (0)", page.Find(".project-group-header-title").TextContent));

        ProjectListLines stored = await Dispatcher.QueryAsync(new GetProjectList());
        ProjectEntry project = stored.All.Select(line => line.Project).OfType<ProjectEntry>().Single();
        Assert.Equal(("Orders db", "OD", null), (project.Name, project.Initials, project.Folder));
    }
}
