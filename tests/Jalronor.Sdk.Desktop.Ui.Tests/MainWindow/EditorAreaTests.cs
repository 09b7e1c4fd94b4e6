/*
 * Drives EditorArea over an EditorWorkspace of ExampleDocument tabs through tab clicks and the tab
 * context menu. It then checks that the workspace's session carries the result into a new
 * workspace. Document gives each key a label of key plus .txt and a text prefixed with "text of",
 * so labels and panel bodies can be told apart. LabelsOf reads a group's tab labels in order.
 * ChooseAsync opens a tab's context menu and invokes the Popup's OnChoose with a menu line on the
 * renderer's dispatcher.
 */
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Example.Projects;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

public sealed class EditorAreaTests : ExampleContext
{
    private static ExampleDocument Document(string key) => new(key, key + ".txt", "text of " + key);

    /// <summary>
    /// Groups are selected by their section's data-group number, counted from 0.
    /// </summary>
    private static string[] LabelsOf(IRenderedComponent<EditorArea<ExampleDocument>> area, int group) =>
        [.. area.FindAll($"section[data-group='{group}'] [role=tab] .editor-tab-label").Select(label => label.TextContent)];

    private static async Task ChooseAsync(IRenderedComponent<EditorArea<ExampleDocument>> area, int group, string key, string line)
    {
        await area.FindAll($"section[data-group='{group}'] [role=tab]").Single(tab => tab.GetAttribute("data-key") == key)
            .ContextMenuAsync(new MouseEventArgs());
        Popup menu = area.FindComponent<Popup>().Instance;
        // Invoked inside InvokeAsync so the change and the re-render run on the renderer's
        // dispatcher.
        await area.InvokeAsync(() => menu.OnChoose.InvokeAsync(line));
    }

    [Fact]
    public async Task Opens_closes_splits_and_moves_tabs_between_the_groups_and_keeps_the_session()
    {
        var workspace = new EditorWorkspace<ExampleDocument>();
        foreach (string key in new[] { "a", "b", "c", "d" })
        {
            workspace.Open(Document(key));
        }

        IRenderedComponent<EditorArea<ExampleDocument>> area = Render<EditorArea<ExampleDocument>>(ps => ps
            .Add(p => p.Workspace, workspace)
            .Add(p => p.Panel, panel => body => body.AddContent(0, panel.Tab.Text)));
        Assert.Equal(["a.txt", "b.txt", "c.txt", "d.txt"], LabelsOf(area, 0));
        // The last opened document, d, is the one whose panel is visible.
        Assert.Equal("text of d", area.Find(".editor-area-panel:not([hidden])").TextContent);

        // Closing b leaves a, c and d; close-others on c then leaves only c.
        await area.Find("[role=tab][data-key=b] .editor-tab-close").ClickAsync(new MouseEventArgs());
        await ChooseAsync(area, 0, "c", "editor-tabs:close-others");
        Assert.Equal(["c.txt"], LabelsOf(area, 0));

        // Reopening a gives group 0 c and a. Splitting a right puts a copy in a new group 1, where
        // d is then opened. Moving d takes it to group 0, leaving c, a, d there and a in group 1.
        await area.InvokeAsync(() => workspace.Open(Document("a")));
        await ChooseAsync(area, 0, "a", "editor-tabs:split-right");
        await area.InvokeAsync(() => workspace.Open(Document("d")));
        await ChooseAsync(area, 1, "d", "editor-tabs:move");
        // A right split gives the vertical layout class, which the session records as SideBySide.
        Assert.Contains("editor-area-vertical", area.Find(".editor-area").ClassName);
        Assert.Equal(["c.txt", "a.txt", "d.txt"], LabelsOf(area, 0));
        Assert.Equal(["a.txt"], LabelsOf(area, 1));

        // The round trip keeps the orientation, the tab order, the selected tab d, and focus on
        // group 0 after the move.
        EditorSession<ExampleDocument> session = workspace.ToSession();
        var restored = new EditorWorkspace<ExampleDocument>();
        restored.FromSession(session);
        Assert.Equal(EditorSplitOrientation.SideBySide, restored.Orientation);
        Assert.Equal(["c", "a", "d"], restored.Groups[0].Tabs.Select(tab => tab.Key));
        Assert.Equal("d", restored.Groups[0].Selected);
        Assert.Equal(0, restored.FocusedGroup);
    }
}
