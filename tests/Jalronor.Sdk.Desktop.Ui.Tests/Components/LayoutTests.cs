/*
 * Checks the pure layout calculations behind the line chart, the time lanes and the graph by
 * building their inputs by hand and reading back the positions, paths and labels they produce.
 * Each test calls a static Of method once or more and compares the result against numbers traced
 * from the inputs, with no rendering involved. The fixed hour from 10:00 to 11:00 UTC is the
 * window that both the chart and the lanes are laid out against.
 */
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Components;

public sealed class LayoutTests
{
    private static readonly DateTimeOffset From = new(2026, 1, 5, 10, 0, 0, TimeSpan.Zero);
    private static readonly DateTimeOffset To = From.AddHours(1);

    [Fact]
    public void TheLineChartCutsLinesAtTheWindowScalesToVisibleValuesAndGuidesAndKeepsItsScale()
    {
        // Low starts ten minutes before the window, so its first stretch must be cut at the left
        // edge, and its last point lies ten minutes past the right edge.
        ChartSeries low = new() { Key = "low", Name = "Low", Points = [new(From.AddMinutes(-10), 0), new(From.AddMinutes(10), 20), new(To.AddMinutes(10), 20)] };
        ChartSeries high = new() { Key = "high", Name = "High", Points = [new(From, 50), new(To, 230)] };
        ChartMark[] marks =
        [
            new() { Key = "before", Label = "before", At = From.AddMinutes(-30) },
            new() { Key = "band", Label = "band", At = To.AddMinutes(-5), End = To.AddMinutes(5), Tone = StatusTone.Warning },
        ];

        // No earlier drawing is passed as the last argument, so the scale is worked out fresh from
        // the series, the guide at 80 and the marks.
        var drawing = LineChartDrawing.Of([low, high], From, To, [new() { Name = "Limit", Value = 80 }], marks, ChartValueFormat.Number, 180, null, TimeZoneInfo.Utc, null);

        // The expected range of 0 to 300 covers the highest visible value, 230 from High, as well
        // as the guide at 80.
        Assert.Equal((0d, 300d), (drawing.Low, drawing.High));
        // Cut where it enters (value 10 at the left edge) and where it leaves (at the right edge).
        Assert.Equal($"M48 {drawing.YOf(10):0.##} L{drawing.XOf(From.AddMinutes(10)):0.##} {drawing.YOf(20):0.##} L628 {drawing.YOf(20):0.##}", drawing.Lines[0].Path);
        Assert.Equal(drawing.YOf(80), Assert.Single(drawing.Guides).Y);
        // Only the band is expected back, since the mark at 9:30 falls before the window; the
        // band's end at 11:05 is clipped to the right edge at x 628.
        var band = Assert.Single(drawing.Marks);
        Assert.Equal((drawing.XOf(To.AddMinutes(-5)), 628d), (band.X, band.X2));
        // Ticks fall every ten minutes from the window's start to its end, labelled in the UTC
        // zone that was passed in.
        Assert.Equal(["10:00", "10:10", "10:20", "10:30", "10:40", "10:50", "11:00"], drawing.TimeTicks.Select(tick => tick.Label));

        // Passing the first drawing while High is hidden still leaves High in the legend as
        // hidden, but the scale shrinks to 20, Low's highest value.
        var hidden = LineChartDrawing.Of([low, high with { Hidden = true }], From, To, [], [], ChartValueFormat.Number, 180, null, TimeZoneInfo.Utc, drawing);
        Assert.Equal("low", Assert.Single(hidden.Lines).Key);
        Assert.Equal([false, true], hidden.Legend.Select(entry => entry.Hidden));
        Assert.Equal(20, hidden.High);

        // With High lowered to 200, the earlier scale of 300 still covers it, so the kept drawing
        // holds on to 300.
        var kept = LineChartDrawing.Of([low, high with { Points = [new(From, 200)] }], From, To, [], [], ChartValueFormat.Number, 180, null, TimeZoneInfo.Utc, drawing);
        Assert.Equal(300, kept.High);
    }

    [Fact]
    public void TheLanesSetCloseItemsSideBySideRunOpenItemsToNowAndLeaveOutWhatIsOutside()
    {
        TimeLane lane = new()
        {
            Key = "jobs",
            Label = "Jobs",
            Items =
            [
                new() { Key = "gone", Label = "gone", Start = From.AddMinutes(-20), End = From.AddMinutes(-10) },
                new() { Key = "crossing", Label = "crossing", Start = From.AddMinutes(-10), End = From.AddMinutes(6) },
                new() { Key = "slow-1", Label = "slow", Start = From.AddMinutes(30) },
                new() { Key = "slow-2", Label = "slow", Start = From.AddMinutes(30).AddSeconds(5) },
                new() { Key = "rollout", Label = "rollout", Start = From.AddMinutes(45), Open = true },
            ],
        };

        // Now is 10:54; positions run from 0 to 100 across the hour, so each minute is worth
        // 1/0.6.
        var layout = TimeLanesLayout.Of([lane], from: From, to: To, now: To.AddMinutes(-6), zone: TimeZoneInfo.Utc);

        var boxes = Assert.Single(layout.Rows).Boxes;
        // "gone" ends before 10:00 and is left out; "crossing" is clipped to the left edge, so its
        // six visible minutes give a width of 10.
        Assert.Equal(["crossing", "slow-1", "slow-2", "rollout"], boxes.Select(box => box.Item.Key));
        Assert.Equal((0d, 10d), (boxes[0].Left, Math.Round(boxes[0].Width, 6)));
        Assert.True(boxes[1].Instant);
        // slow-2 starts only five seconds after slow-1, so it is placed one marker width plus the
        // gap to slow-1's right.
        Assert.Equal(boxes[1].Left + TimeLanesLayout.MarkerWidth + TimeLanesLayout.Gap, boxes[2].Left, 6);
        // rollout is open, so it runs from minute 45 (75) to now at minute 54 (90), which gives a
        // width of 15.
        Assert.Equal((75d, 15d), (Math.Round(boxes[3].Left, 6), Math.Round(boxes[3].Width, 6)));
        Assert.Equal(90, layout.Now!.Value, 6);
    }

    [Fact]
    public void TheGraphIsLaidOutInLayersBelowTheFarthestNodeLeadingToEach()
    {
        GraphNode[] nodes = [.. "entry service queue store loop".Split(' ').Select(id => new GraphNode { Id = id, Label = id })];
        GraphEdge[] edges =
        [
            new() { Id = "1", From = "entry", To = "service" },
            new() { Id = "2", From = "service", To = "queue" },
            new() { Id = "3", From = "service", To = "store" },
            new() { Id = "4", From = "queue", To = "store" },
            new() { Id = "5", From = "store", To = "loop" },
            new() { Id = "6", From = "loop", To = "store" },
            new() { Id = "7", From = "store", To = "nowhere" },
        ];

        var drawing = GraphDrawing.Of(nodes, edges);

        // entry has no incoming edge, so it sits at layer 0; service follows at 1 and queue at 2.
        Assert.Equal(0, drawing.BoxOf("entry")!.Layer);
        Assert.Equal(2, drawing.BoxOf("queue")!.Layer);
        // store is reached from both service and queue, so it must sit below queue, the farther of
        // the two; the loop between store and loop must not break the layering.
        Assert.True(drawing.BoxOf("store")!.Layer > drawing.BoxOf("queue")!.Layer);
        // Edge 7 points at "nowhere", which is not a node, so only the other six edges are routed.
        Assert.Equal(6, drawing.Edges.Count);
        var route = drawing.Edges.Single(edge => edge.Edge.Id == "1");
        var entry = drawing.BoxOf("entry")!;
        // The route of edge 1 must begin at the bottom centre of entry's box and continue as a
        // cubic curve.
        Assert.StartsWith($"M{entry.X + (GraphDrawing.NodeWidth / 2):0.##} {entry.Y + GraphDrawing.NodeHeight:0.##} C", route.Path);
        Assert.All(drawing.Nodes, box => Assert.True(box.X + GraphDrawing.NodeWidth <= drawing.Width && box.Y + GraphDrawing.NodeHeight <= drawing.Height));
    }
}
