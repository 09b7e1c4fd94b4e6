/*
 * Renders the project window for a project added through the dispatcher and checks three things.
 * It checks what the window shows. It checks how it treats an edited document on close. It checks
 * how often lost editor tabs are counted. Editor sessions are kept per project id in
 * ExampleEditorSessions before the window is opened. The window then restores them: the README tab
 * comes back, the untitled tab does not, and a notice reports the dropped tab. Each service scope
 * created in the last test opens its own ExampleOpenProjects, so the test can open the same
 * project twice and see what each window reports.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Example.Components.Pages;
using Jalronor.Sdk.Desktop.Ui.Example.Projects;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

public sealed class ProjectWindowTests : ExampleContext
{
    [Fact]
    public async Task Opens_a_project_in_its_main_window_with_its_tool_windows_its_editor_and_its_tab()
    {
        // AddProject answers the stored entry, whose Id keys both the kept session and the
        // rendered window.
        ProjectEntry project = await Services.GetRequiredService<IDispatcher>().SendAsync(new AddProject("Alpha"));
        var readme = new ExampleDocument("readme", "README.md", "# Readme");
        // One tab group holds the README and an untitled document, with "readme" as its chosen
        // tab.
        Services.GetRequiredService<ExampleEditorSessions>().Keep(project.Id, EditorSession<ExampleDocument>.Of(
            [EditorTabGroup<ExampleDocument>.Of([readme, new ExampleDocument("untitled-9", "untitled-9.txt", "")], "readme")],
            0, EditorSplitOrientation.SideBySide, true));

        // Only the project id is passed; the window loads everything else through its services.
        IRenderedComponent<ProjectWindow> window = Render<ProjectWindow>(ps => ps.Add(p => p.Id, project.Id));

        // The tool windows appear only after the project has loaded, so the first lookup retries
        // for up to ten seconds.
        window.WaitForAssertion(() => window.Find("#main-window-side-left #main-window-tool-files"), TimeSpan.FromSeconds(10));
        // The toolbar's selected tab is labelled with the project's name.
        Assert.Equal("Alpha", window.Find(".main-toolbar [role=tab][aria-selected=true] .editor-tab-label").TextContent);
        window.Find("#main-window-side-right #main-window-tool-outline");
        window.Find(".vertical-stripe button.stripe-button[data-key=problems]");
        // Only README.md is restored; the untitled document from the kept session is left out.
        Assert.Equal(["README.md"], window.FindAll(".editor-area [role=tab] .editor-tab-label").Select(tab => tab.TextContent));
        // The dropped untitled tab is reported through the notification that carries
        // DroppedEditorTabsNotice.Key.
        window.Find($".notification[data-key='{DroppedEditorTabsNotice.Key}']");

        // Found and clicked on the renderer's own turn, so no draw in between makes the button's handler stale.
        await window.InvokeAsync(() => window.FindAll("button.example-file").Single(file => file.TextContent == "schema.sql")
            .ClickAsync(new MouseEventArgs()));
        // Opening schema.sql adds a second tab after README.md and fills the outline tool window
        // with that file's two entries.
        window.WaitForAssertion(() =>
        {
            Assert.Equal(["README.md", "schema.sql"], window.FindAll(".editor-area [role=tab] .editor-tab-label").Select(tab => tab.TextContent));
            Assert.Equal(["Tables", "Views"], window.FindAll("#main-window-tool-outline li").Select(line => line.TextContent));
        });
    }

    [Fact]
    public async Task Closing_an_edited_document_asks_keeps_it_on_cancel_and_brings_its_text_back_on_discard()
    {
        ProjectEntry project = await Services.GetRequiredService<IDispatcher>().SendAsync(new AddProject("Alpha"));
        IRenderedComponent<ProjectWindow> window = Render<ProjectWindow>(ps => ps.Add(p => p.Id, project.Id));
        // Opens the first example file, the README, on the renderer's turn; it is run twice,
        // before and after the document is discarded.
        Task OpenTheReadme() => window.InvokeAsync(() => window.FindAll("button.example-file").First().ClickAsync(new MouseEventArgs()));
        window.WaitForElement("button.example-file", TimeSpan.FromSeconds(10));
        await OpenTheReadme();

        // Typing into the editor marks its tab as modified, and that mark is what makes closing
        // ask first.
        window.WaitForElement("textarea.example-document").Input("# Changed");
        window.WaitForElement(".editor-area .editor-tab-modified");
        window.Find(".editor-area .editor-tab-close").Click();
        // Cancel leaves the tab open with the edited text intact.
        window.WaitForElement(".unsaved-changes-alert [data-action=cancel]").Click();
        Assert.Equal("# Changed", window.Find("textarea.example-document").GetAttribute("value"));

        window.Find(".editor-area .editor-tab-close").Click();
        // Discard closes the tab and throws the edit away, so reopening the README shows its
        // stored text again.
        window.WaitForElement(".unsaved-changes-alert [data-action=discard]").Click();
        window.WaitForAssertion(() => Assert.Empty(window.FindAll(".editor-area [role=tab]")));
        await OpenTheReadme();
        window.WaitForAssertion(() => Assert.StartsWith("# Readme", window.Find("textarea.example-document").GetAttribute("value")));
    }

    [Fact]
    public void A_window_opened_again_after_lost_tabs_counts_them_once_even_when_every_tab_was_lost()
    {
        var sessions = Services.GetRequiredService<ExampleEditorSessions>();
        // Alpha's session holds one file and one untitled tab, so one tab is lost; Beta's holds
        // only untitled tabs, so both are lost and nothing remains.
        sessions.Keep("alpha", EditorSession<ExampleDocument>.Of(
            [EditorTabGroup<ExampleDocument>.Of([new("readme", "README.md", ""), new("untitled-9", "untitled-9.txt", "")], "readme")],
            0, EditorSplitOrientation.SideBySide, true));
        sessions.Keep("beta", EditorSession<ExampleDocument>.Of(
            [EditorTabGroup<ExampleDocument>.Of([new("untitled-8", "untitled-8.txt", ""), new("untitled-9", "untitled-9.txt", "")], "untitled-9")],
            0, EditorSplitOrientation.SideBySide, true));
        // Each call stands for a fresh window: a new service scope, disposed on return, asked for
        // the project's workspace.
        int Dropped(string project)
        {
            using IServiceScope window = Services.CreateScope();
            return window.ServiceProvider.GetRequiredService<ExampleOpenProjects>().WorkspaceOf(project).Dropped;
        }

        // The first window of each project reports its losses (1 for Alpha, 2 for Beta), and a
        // second window of the same project reports 0. This holds even for Beta, whose session
        // lost every tab.
        Assert.Equal([1, 0, 2, 0], new[] { Dropped("alpha"), Dropped("alpha"), Dropped("beta"), Dropped("beta") });
    }
}
