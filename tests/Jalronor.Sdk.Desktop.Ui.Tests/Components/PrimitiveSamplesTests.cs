/*
 * Renders the PrimitiveSamples screen afresh in every test and drives it the way a user would,
 * through clicks, key presses, drag and drop events, text input and checkbox changes. Each test
 * then checks the markup through data attributes and ARIA attributes. Updates that arrive after an
 * event are awaited with WaitForAssertion or WaitForElement rather than asserted at once. Together
 * the tests cover menus, the tree, the table, the chart legend, the graph search, lane selection,
 * line flashing, the list popup, timed readings and the mixed checkbox.
 */
using Jalronor.Sdk.Desktop.Ui.Screens.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Components;

public sealed class PrimitiveSamplesTests : ExampleContext
{
    [Fact]
    public void AMenuLineIsReportedAsPressedAndTheShowMenuCountsItsLines()
    {
        var samples = Render<PrimitiveSamples>();
        Assert.Equal("Nothing pressed", samples.Find("[data-pressed]").TextContent);

        // The selector matches the button whose id ends in "-links"; the menu line to press is
        // then looked up by its data-key inside the popup.
        samples.Find("button[id$=-links]").Click();
        samples.WaitForElement(".popup [data-key=PrimitiveSamples_Rename]").Click();
        samples.WaitForAssertion(() => Assert.Equal("Last pressed: Rename", samples.Find("[data-pressed]").TextContent));

        // A second menu, the one ending in "-shown", must report that all three of its lines are
        // shown once its counts line is pressed.
        samples.Find("button[id$=-shown]").Click();
        samples.WaitForElement(".popup [data-key=counts]").Click();
        samples.WaitForAssertion(() => Assert.Equal("3 of 3 shown", samples.Find("[data-shown]").TextContent));
    }

    [Fact]
    public void ATreeNodeMovesIntoAFolderButNotIntoTheReadOnlyOne()
    {
        var samples = Render<PrimitiveSamples>();

        // Moving a node into a folder is simulated by a dragstart on the node followed by a drop
        // on the folder; the moved node then no longer appears under the selector used here.
        samples.Find("[role=treeitem][data-key=changelog]").TriggerEvent("ondragstart", new DragEventArgs());
        samples.Find("[role=treeitem][data-key=archive]").TriggerEvent("ondrop", new DragEventArgs());
        samples.WaitForAssertion(() => Assert.Empty(samples.FindAll("[role=treeitem][data-key=changelog]")));

        samples.Find("[role=treeitem][data-key=plan]").TriggerEvent("ondragstart", new DragEventArgs());
        // Dropping onto the read-only folder must leave plan where it was, which is checked right
        // away, with no wait.
        samples.Find("[role=treeitem][data-key=read-only]").TriggerEvent("ondrop", new DragEventArgs());
        Assert.Single(samples.FindAll("[role=treeitem][data-key=plan]"));
    }

    [Fact]
    public void TheTableSortsByAColumnAndResizesTheNames()
    {
        var samples = Render<PrimitiveSamples>();
        string[] Keys() => [.. samples.FindAll("[data-sample=table] tbody tr").Select(row => row.GetAttribute("data-key")!)];
        Assert.Equal(["first", "second"], Keys());

        // The first click on the value column's sort button turns the order to second, first; the
        // second click turns it back.
        samples.Find("[data-sample=table] button[data-sort=value]").Click();
        samples.WaitForAssertion(() => Assert.Equal(["second", "first"], Keys()));
        samples.Find("[data-sample=table] button[data-sort=value]").Click();
        samples.WaitForAssertion(() => Assert.Equal(["first", "second"], Keys()));

        // ArrowRight on the name column's resize handle must widen the table's first col to 176px.
        samples.Find("[data-sample=table] [data-resize=name]").KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        samples.WaitForAssertion(() => Assert.Equal("width: 176px", samples.Find("[data-sample=table] col").GetAttribute("style")));
    }

    [Fact]
    public void TheChartLegendHidesASeries()
    {
        var samples = Render<PrimitiveSamples>();
        Assert.Single(samples.FindAll("path[data-series=average]"));

        // The legend button toggles its series: the average path disappears, the button reports
        // aria-pressed "false", and the usage series stays drawn.
        samples.Find("button[data-series=average]").Click();

        samples.WaitForAssertion(() => Assert.Empty(samples.FindAll("path[data-series=average]")));
        Assert.Equal("false", samples.Find("button[data-series=average]").GetAttribute("aria-pressed"));
        Assert.Single(samples.FindAll("path[data-series=usage]"));
    }

    [Fact]
    public void FindingInTheGraphSelectsTheFirstNodeWhoseLabelHoldsTheText()
    {
        var samples = Render<PrimitiveSamples>();
        Assert.Equal("true", samples.Find("g[data-node=service]").GetAttribute("aria-selected"));

        // The search text is padded and in capitals, yet "cache" must still be found, so the test
        // expects the match to trim the text and ignore case.
        samples.Find("input[id$=-graph-find]").Input("  CACHE ");
        samples.Find("input[id$=-graph-find]").KeyDown(new KeyboardEventArgs { Key = "Enter" });

        samples.WaitForAssertion(() => Assert.Equal("true", samples.Find("g[data-node=cache]").GetAttribute("aria-selected")));
        Assert.Equal("false", samples.Find("g[data-node=service]").GetAttribute("aria-selected"));
    }

    [Fact]
    public void ALaneItemIsSelected()
    {
        var samples = Render<PrimitiveSamples>();
        // The release lane's head starts out selected; clicking the backup item must move the
        // selection to it and clear it from the head.
        Assert.Equal("true", samples.Find("[data-lane=release] .time-lane-head").GetAttribute("aria-selected"));

        samples.Find("[data-item=backup]").Click();

        samples.WaitForAssertion(() => Assert.Equal("true", samples.Find("[data-item=backup]").GetAttribute("aria-selected")));
        Assert.Equal("false", samples.Find("[data-lane=release] .time-lane-head").GetAttribute("aria-selected"));
    }

    [Fact]
    public void AChangeFromOutsideFlashesTheLinesItChanged()
    {
        var samples = Render<PrimitiveSamples>();

        samples.Find("[data-sample=flash] button").Click();

        samples.WaitForAssertion(() => Assert.Equal(["3", "4", "5"],
            samples.FindAll("[data-sample=flash] .code-editor-flash").Select(line => line.GetAttribute("data-line"))));
        Assert.Contains("\"carrier\": \"Acme\"", samples.Find("[data-sample=flash] [data-line='5']").TextContent);
    }

    [Fact]
    public void TheListPopupMovesItsActiveOptionByKeysAndChoosesIt()
    {
        var samples = Render<PrimitiveSamples>();

        // Index 1 opens the second list's popup; ArrowDown must make "date" the active option, and
        // Enter must choose it and close the popup.
        samples.FindAll("[data-sample=lists] .primitive-samples-list-button")[1].Click();
        samples.WaitForElement(".anchored-popup-resizable .option-list").KeyDown(new KeyboardEventArgs { Key = "ArrowDown" });
        samples.WaitForAssertion(() => Assert.Equal("date", samples.Find(".option-list-active").GetAttribute("data-value")));
        samples.Find(".option-list").KeyDown(new KeyboardEventArgs { Key = "Enter" });

        samples.WaitForAssertion(() => Assert.Empty(samples.FindAll(".anchored-popup")));
        Assert.Equal("date", samples.Find("[data-list-order]").GetAttribute("data-list-order"));
    }

    [Fact]
    public void TheObservedCountAndThePolledReadingMoveOnTheirOwn()
    {
        var samples = Render<PrimitiveSamples>();

        // Both values change on their own timers, so the wait is stretched to five seconds, and
        // the test only checks that each has moved off its starting text.
        samples.WaitForAssertion(() =>
        {
            Assert.NotEqual("Readings: 0", samples.Find("[data-refreshed]").TextContent);
            Assert.NotEqual("Counted 0", samples.Find("[data-observed]").TextContent);
        }, TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void TheSomeSelectedBoxIsMixedUntilItIsChecked()
    {
        var samples = Render<PrimitiveSamples>();
        // box is a lambda so that every call finds the element currently in the markup after a
        // re-render; it must read "mixed" first and lose aria-checked once checked.
        var box = () => samples.FindAll("[data-sample=choices] .checkbox").First(c => c.TextContent.Trim() == "Some selected").QuerySelector("input")!;
        Assert.Equal("mixed", box().GetAttribute("aria-checked"));

        box().Change(true);
        samples.WaitForAssertion(() => Assert.Null(box().GetAttribute("aria-checked")));
    }
}
