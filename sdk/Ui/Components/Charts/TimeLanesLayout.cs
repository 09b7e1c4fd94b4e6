using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>A row of a time-lanes drawing and what happened in it.</summary>
public sealed record TimeLane
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    public string Caption { get; init; } = "";

    public IReadOnlyList<TimeLaneItem> Items { get; init; } = [];
}

/// <summary>
/// One thing in a lane: an instant (no <see cref="End"/>), a span up to <see cref="End"/>, or,
/// when <see cref="Open"/>, a span still running up to now; <see cref="Count"/> above one groups
/// that many occurrences.
/// </summary>
public sealed record TimeLaneItem
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    public DateTimeOffset Start { get; init; }

    public DateTimeOffset? End { get; init; }

    public bool Open { get; init; }

    public StatusTone? Tone { get; init; }

    public int Count { get; init; }
}

/// <summary>An item laid out: where it starts and how wide it is, in percent of the window.</summary>
public sealed record TimeLaneBox(TimeLaneItem Item, double Left, double Width, bool Instant);

/// <summary>A lane laid out.</summary>
public sealed record TimeLaneRow(TimeLane Lane, IReadOnlyList<TimeLaneBox> Boxes);

/// <summary>
/// Lanes laid out over a window of time: each item's place and length in percent of the window
/// (instants as markers, open items up to now, what falls outside left out and what crosses an edge
/// cut there), items too close to tell apart set side by side, the now line and the time ticks.
/// </summary>
public sealed class TimeLanesLayout
{
    /// <summary>The width of an instant's marker, and the least width of a span, in percent.</summary>
    public const double MarkerWidth = 1.6;

    /// <summary>The room kept between two items set side by side, in percent.</summary>
    public const double Gap = 0.3;

    public IReadOnlyList<TimeLaneRow> Rows { get; private init; } = [];

    /// <summary>Where now falls, in percent of the window, or null when outside it.</summary>
    public double? Now { get; private init; }

    /// <summary>Time ticks with their place in percent of the window.</summary>
    public IReadOnlyList<ChartTick> Ticks { get; private init; } = [];

    public static TimeLanesLayout Of(
        IReadOnlyList<TimeLane> lanes, DateTimeOffset from, DateTimeOffset to, DateTimeOffset now, TimeZoneInfo zone)
    {
        double PercentOf(DateTimeOffset at) => Math.Clamp(TimeAxis.FractionOf(at, from, to), 0, 1) * 100;

        TimeLaneRow RowOf(TimeLane lane)
        {
            List<TimeLaneBox> boxes = [];
            double taken = double.NegativeInfinity;
            foreach (TimeLaneItem item in lane.Items.OrderBy(item => item.Start))
            {
                DateTimeOffset end = item.End ?? (item.Open ? now : item.Start);
                if (end < from || item.Start > to || (item.Open && item.End is null && now < item.Start))
                {
                    continue;
                }
                bool instant = item.End is null && !item.Open;
                double left = PercentOf(item.Start);
                double width = Math.Max(MarkerWidth, PercentOf(end) - left);
                // Too close to the item before to be told apart: set beside it, not on it.
                left = Math.Min(Math.Max(left, taken + Gap), 100 - width);
                taken = left + width;
                boxes.Add(new TimeLaneBox(item, left, width, instant));
            }
            return new TimeLaneRow(lane, boxes);
        }

        return new TimeLanesLayout
        {
            Rows = [.. lanes.Select(RowOf)],
            Now = now >= from && now <= to ? PercentOf(now) : null,
            Ticks = [.. TimeAxis.Ticks(from, to, zone, 6).Select(tick => tick with { At = tick.At * 100 })],
        };
    }
}
