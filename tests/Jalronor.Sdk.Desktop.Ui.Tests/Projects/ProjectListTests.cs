/*
 * Renders the project list from the lines of three stored projects and routes every callback into
 * its own list for the assertions. Alpha is in the folder "work", Beta is a favourite, and Gamma
 * is loose. The rows come out as favourite Beta, Alpha, Beta and Gamma, so project-item indexes 0
 * to 3 are those four rows, and ids[0], ids[1] and ids[2] are Alpha, Beta and Gamma. The tests
 * cover the layout, opening a project, selecting several, keys, menus, a busy row, and naming a
 * new folder.
 */
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Projects;

public sealed class ProjectListTests : ProjectsContext
{
    private readonly List<ProjectEntry> _opened = [];
    private readonly List<ProjectListSelection> _selected = [];
    private readonly List<IReadOnlySet<string>> _chosen = [];
    private readonly List<IReadOnlySet<string>> _collapsed = [];
    private readonly List<ProjectMenuRequest> _menus = [];
    private readonly List<ProjectFolderCreation> _created = [];
    private readonly List<ProjectEntry> _cancelled = [];

    /// <summary>
    /// busy names the project drawn as busy; BusyText is the text shown on that row.
    /// </summary>
    private async Task<(IRenderedComponent<ProjectList> List, string[] Ids)> RenderAsync(string? busy = null)
    {
        string[] ids = await StoreProjectsAsync();
        ProjectListLines lines = await Dispatcher.QueryAsync(new GetProjectList());
        IRenderedComponent<ProjectList> list = Render<ProjectList>(ps => ps
            .Add(p => p.Label, "Projects")
            .Add(p => p.Lines, lines)
            .Add(p => p.BusyProject, busy)
            .Add(p => p.BusyText, "Cloning")
            .Add(p => p.SelectedChanged, _selected.Add)
            .Add(p => p.SelectedProjectsChanged, _chosen.Add)
            .Add(p => p.CollapsedChanged, _collapsed.Add)
            .Add(p => p.OnOpen, _opened.Add)
            .Add(p => p.OnContextMenu, _menus.Add)
            .Add(p => p.OnMore, _menus.Add)
            .Add(p => p.OnCreateFolder, _created.Add)
            .Add(p => p.OnCancelBusy, _cancelled.Add));
        return (list, ids);
    }

    [Fact]
    public async Task Lays_out_the_favourites_the_folders_and_the_rest_and_opens_a_project_at_the_first_click()
    {
        (IRenderedComponent<ProjectList> list, string[] ids) = await RenderAsync();

        // Beta is listed twice, under Favourites and under No folder. The folder header carries
        // its project count, "(1)".
        Assert.Equal(["Favourites", "Beta", "work (1)", "Alpha", "No folder", "Beta", "Gamma"],
            list.FindAll("li").Select(li => li.QuerySelector(".project-item-name, .project-group-header-title")!.TextContent));

        list.FindAll("li.project-item")[1].Click(new MouseEventArgs { Detail = 1 });
        // The first click opened Alpha, and the double-click that follows does not open it again.
        list.FindAll("li.project-item")[1].DoubleClick(new MouseEventArgs { Detail = 2 });

        Assert.Equal(ids[0], Assert.Single(_opened).Id);
        Assert.Equal(ProjectListSelection.OfProject(ids[0]), _selected[^1]);
    }

    [Fact]
    public async Task Selects_several_with_the_toggle_and_the_span()
    {
        (IRenderedComponent<ProjectList> list, string[] ids) = await RenderAsync();

        list.FindAll("li.project-item")[1].Click(new MouseEventArgs { Detail = 1 });
        // Ctrl-click adds Gamma to Alpha instead of replacing it.
        list.FindAll("li.project-item")[3].Click(new MouseEventArgs { Detail = 1, CtrlKey = true });
        Assert.Equal(new HashSet<string> { ids[0], ids[2] }, _chosen[^1]);

        // The chosen set is handed back as a parameter, as a parent would, before the span is
        // taken from it.
        list.Render(ps => ps.Add(p => p.SelectedProjects, _chosen[^1]));
        list.FindAll("li.project-item")[0].Click(new MouseEventArgs { Detail = 1, ShiftKey = true });
        // The shift-click span reaches the favourite Beta row, so all three projects end up
        // chosen.
        Assert.Equal(new HashSet<string> { ids[0], ids[1], ids[2] }, _chosen[^1]);
        // Only the plain first click opened a project; the Ctrl and Shift clicks opened nothing.
        Assert.Single(_opened);
    }

    [Fact]
    public async Task Moves_with_the_keys_and_opens_and_closes_a_folder()
    {
        (IRenderedComponent<ProjectList> list, string[] ids) = await RenderAsync();
        var keys = list.Find("ul.project-list");

        list.FindAll("li.project-item")[3].Click(new MouseEventArgs { Detail = 1 });
        keys.KeyDown(new KeyboardEventArgs { Key = "Home" });
        // Home lands on the first project row, the favourite Beta, not on the Favourites header.
        // amongFavorites tells that row apart from Beta's row under No folder.
        Assert.Equal(ProjectListSelection.OfProject(ids[1], amongFavorites: true), _selected[^1]);
        keys.KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        // The next row down is the "work" folder header, which can be selected.
        Assert.Equal(ProjectListSelection.OfFolder("work"), _selected[^1]);
        keys.KeyDown(new KeyboardEventArgs { Key = "ArrowLeft" });
        // ArrowLeft on a folder reports it as collapsed.
        Assert.Contains("work", _collapsed[^1]);

        list.Find("li.project-group-header-expandable").Click();
        // The header click reports the collapsed set a second time.
        Assert.Equal(2, _collapsed.Count);
        keys.KeyDown(new KeyboardEventArgs { Key = "End" });
        keys.KeyDown(new KeyboardEventArgs { Key = "Enter" });
        // Gamma was opened once by the first click and once by Enter on the last row.
        Assert.Equal([ids[2], ids[2]], _opened.Select(project => project.Id));
    }

    [Fact]
    public async Task Asks_for_the_menus_where_they_open()
    {
        (IRenderedComponent<ProjectList> list, string[] ids) = await RenderAsync();

        // OnContextMenu and OnMore both feed _menus, so its entries follow the order of these
        // three calls.
        list.FindAll("li.project-item")[3].ContextMenu(new MouseEventArgs { ClientX = 12, ClientY = 34 });
        list.Find("li.project-group-header-expandable").ContextMenu(new MouseEventArgs { ClientX = 1, ClientY = 2 });
        list.FindAll("[data-action=more]")[1].Click();

        Assert.Equal(ids[2], _menus[0].Project!.Id);
        // A right-click menu opens at the pointer's client position.
        Assert.Equal((12d, 34d), (_menus[0].Origin.X, _menus[0].Origin.Y));
        Assert.Equal("work", _menus[1].Folder);
        // More button 1 belongs to Alpha's row, since button 0 sits on the favourite Beta.
        Assert.Equal(ids[0], Assert.Single(_menus[2].Projects).Id);
        Assert.EndsWith("-more", _menus[2].Origin.ElementId);
        // A "more" menu is placed by the id of its button, which exists in the list.
        Assert.NotNull(list.Find("#" + _menus[2].Origin.ElementId));
    }

    [Fact]
    public async Task Shows_the_busy_row_that_neither_opens_nor_offers_its_menu()
    {
        // Delta is stored before RenderAsync, so the list shows it as a fourth project.
        string busy = (await Dispatcher.SendAsync(new AddProject("Delta"))).Id;
        (IRenderedComponent<ProjectList> list, _) = await RenderAsync(busy);

        var row = list.Find("li[aria-busy=true]");
        Assert.Contains("Cloning", row.TextContent);
        Assert.Empty(row.QuerySelectorAll("[data-action=more]"));
        row.Click(new MouseEventArgs { Detail = 1 });
        // A click on the busy row opens nothing.
        Assert.Empty(_opened);

        list.Find("li[aria-busy=true] .link, li[aria-busy=true] button").Click();
        // The row's own link or button cancels the busy work and reports Delta's entry.
        Assert.Equal(busy, Assert.Single(_cancelled).Id);
    }

    [Fact]
    public async Task Names_a_new_folder_and_refuses_one_taken()
    {
        (IRenderedComponent<ProjectList> list, string[] ids) = await RenderAsync();
        // Gamma is selected, so the new folder will be created with it.
        list.FindAll("li.project-item")[3].Click(new MouseEventArgs { Detail = 1 });

        await list.InvokeAsync(list.Instance.CreateFolderAsync);
        var field = list.Find("[data-new-folder] input");
        field.Input("Work");
        field.KeyDown(new KeyboardEventArgs { Key = "Enter" });
        // "Work" matches the existing "work" regardless of case, so it is refused inside the name
        // field.
        Assert.Contains("already exists", list.Find("[data-new-folder]").TextContent);

        list.Find("[data-new-folder] input").Input("Later on");
        list.Find("[data-new-folder] input").KeyDown(new KeyboardEventArgs { Key = "Enter" });

        ProjectFolderCreation created = Assert.Single(_created);
        Assert.Equal("Later on", created.Name);
        Assert.Equal(ids[2], Assert.Single(created.Projects).Id);
        // An accepted name closes the field.
        Assert.Empty(list.FindAll("[data-new-folder]"));
    }
}
