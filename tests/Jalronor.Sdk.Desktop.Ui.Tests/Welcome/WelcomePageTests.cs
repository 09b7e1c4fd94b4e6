/*
 * Drives the example app's Welcome page and checks the projects state it leaves behind, read and
 * written through the inherited Dispatcher. The tests cover adding a project, putting it in a new
 * folder and taking it out again, how a folder that is made again after removal is shown, and the
 * confirmation asked before removing a folder, with its help link and its option not to ask again.
 */
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Example.Components.Pages;
using Jalronor.Sdk.Desktop.Ui.Tests.Projects;
using Jalronor.Sdk.Stubs.Browser;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Welcome;

public sealed class WelcomePageTests : ProjectsContext
{
    [Fact]
    public async Task Adds_a_project_puts_it_in_a_new_folder_and_takes_it_out_through_the_menu()
    {
        IRenderedComponent<Example.Components.Pages.Welcome> page = Render<Example.Components.Pages.Welcome>();

        // Ctrl+N on the page opens the add dialog, whose autofocused input takes the name.
        page.Find(".welcome").KeyDown(new KeyboardEventArgs { Key = "n", CtrlKey = true });
        page.WaitForElement(".dialog input[data-autofocus]").Input("Orders db");
        page.Find(".dialog [data-action=submit]").Click();
        page.WaitForAssertion(() => Assert.Equal("Orders db", page.Find(".project-item-name").TextContent));

        // A single click selects the project, so the new folder is made with it inside and the
        // header shows a count of one.
        page.Find(".project-item").Click(new MouseEventArgs { Detail = 1 });
        page.Find("[data-action=new-folder]").Click();
        page.WaitForElement(".dialog input[data-autofocus]").Input("Shop");
        page.Find(".dialog [data-action=submit]").Click();
        page.WaitForAssertion(() => Assert.Equal("Shop (1)", page.Find(".project-group-header-title").TextContent));

        page.Find(".project-item").ContextMenu(new MouseEventArgs { ClientX = 5, ClientY = 5 });
        // The move entry opens a submenu; its line with the same key takes the project out of
        // every folder, leaving the folder's count at zero.
        page.WaitForElement(".popup-line[data-key='move:']").Click();
        page.WaitForElement(".popup-child .popup-line[data-key='move:']").Click();
        page.WaitForAssertion(() => Assert.Equal("Shop (0)", page.Find(".project-group-header-title").TextContent));

        ProjectListLines stored = await Dispatcher.QueryAsync(new GetProjectList());
        ProjectEntry project = stored.All.Select(line => line.Project).OfType<ProjectEntry>().Single();
        // The stored project keeps its name, has the initials OD for "Orders db", and ends in no
        // folder.
        Assert.Equal(("Orders db", "OD", null), (project.Name, project.Initials, project.Folder));
    }

    [Fact]
    public async Task A_folder_made_again_after_a_collapsed_one_of_its_name_was_removed_starts_open()
    {
        string id = (await Dispatcher.SendAsync(new AddProject("Orders db"))).Id;
        await Dispatcher.SendAsync(new CreateProjectFolder("Archive", []));
        await Dispatcher.SendAsync(new CollapseProjectFolders(new HashSet<string> { "Archive" }));
        await Dispatcher.SendAsync(new RemoveProjectFolder("Archive"));
        // The removed folder was collapsed; the new one differs only in case and must still start
        // open, which the project's name being shown confirms.
        await Dispatcher.SendAsync(new CreateProjectFolder("archive", [id]));

        IRenderedComponent<Example.Components.Pages.Welcome> page = Render<Example.Components.Pages.Welcome>();

        page.WaitForAssertion(() => Assert.Equal("Orders db", page.Find(".project-item-name").TextContent));
    }

    [Fact]
    public async Task Removing_a_folder_asks_first_offers_its_help_and_not_asking_again()
    {
        await StoreProjectsAsync();
        IRenderedComponent<Example.Components.Pages.Welcome> page = Render<Example.Components.Pages.Welcome>();

        page.WaitForElement(".project-group-header-expandable").ContextMenu(new MouseEventArgs { ClientX = 5, ClientY = 5 });
        page.WaitForElement(".popup-line[data-key=remove]").Click();
        // Clicking help opens the page in the recording browser and does not remove anything, so
        // the folder header is still there.
        page.WaitForElement(".alert-help").Click();
        Assert.Equal([new Uri("https://docs.example.org/folders")], Services.GetRequiredService<RecordingBrowser>().Opened);
        Assert.Single(page.FindAll(".project-group-header-expandable"));

        // Ticking the box before confirming both removes the folder and stores that removing a
        // folder should no longer be asked about.
        page.Find(".alert-checkbox input").Change(true);
        page.Find("[data-action=confirm]").Click();
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".project-group-header-expandable")));
        Assert.False((await Dispatcher.QueryAsync(new GetConfirmations())).ShouldAsk(Example.Components.Pages.Welcome.RemovingAFolder));
    }
}
