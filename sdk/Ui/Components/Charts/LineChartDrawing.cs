using System.Globalization;
using System.Text;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>One drawn line of a series: its SVG path in the drawing's coordinates.</summary>
public sealed record ChartLine(string Key, string Name, int Index, bool Dashed, string Path);

/// <summary>One legend entry: every series has one, hidden or not.</summary>
public sealed record ChartLegendEntry(string Key, string Name, int Index, bool Dashed, bool Hidden);

/// <summary>A guide laid out: the height it is drawn at.</summary>
public sealed record ChartGuideLine(string Name, double Y, string Value);

/// <summary>A mark laid out: a line at <see cref="X"/>, or a band up to <see cref="X2"/>.</summary>
public sealed record ChartMarkShape(string Key, string Label, double X, double? X2, StatusTone Tone);

/// <summary>
/// A line chart worked out for drawing as SVG: the scales from the window and the visible series,
/// one path per visible series, the guides, the marks and the ticks of both axes.
/// </summary>
public sealed class LineChartDrawing
{
    public const double Width = 640;
    public const double Left = 48;
    public const double Right = 12;
    public const double Top = 12;
    public const double Bottom = 22;

    private LineChartDrawing(int height, double low, double high, DateTimeOffset from, DateTimeOffset to)
    {
        Height = height;
        Low = low;
        High = high;
        From = from;
        To = to;
    }

    /// <summary>The drawing's height; its width is <see cref="Width"/>.</summary>
    public int Height { get; }

    public double PlotWidth => Width - Left - Right;

    public double PlotBottom => Height - Bottom;

    /// <summary>The value at the bottom of the plot and the value at its top.</summary>
    public double Low { get; }

    public double High { get; }

    public DateTimeOffset From { get; }

    public DateTimeOffset To { get; }

    public IReadOnlyList<ChartLine> Lines { get; private init; } = [];

    public IReadOnlyList<ChartLegendEntry> Legend { get; private init; } = [];

    public IReadOnlyList<ChartGuideLine> Guides { get; private init; } = [];

    public IReadOnlyList<ChartMarkShape> Marks { get; private init; } = [];

    /// <summary>Time ticks with their X in the drawing.</summary>
    public IReadOnlyList<ChartTick> TimeTicks { get; private init; } = [];

    /// <summary>Value ticks with their Y in the drawing.</summary>
    public IReadOnlyList<ChartTick> ValueTicks { get; private init; } = [];

    /// <summary>
    /// Lays out <paramref name="series"/> between <paramref name="from"/> and <paramref name="to"/>.
    /// The value scale runs from zero (or the lowest value, when negative) to the highest visible value
    /// or guide, rounded to a tick, or to <paramref name="maximum"/> when given. The scale of
    /// <paramref name="previous"/> is kept while the values still fill more than half of it, so
    /// hiding a series does not make the axis jump.
    /// </summary>
    public static LineChartDrawing Of(
        IReadOnlyList<ChartSeries> series, DateTimeOffset from, DateTimeOffset to, IReadOnlyList<ChartGuide> guides,
        IReadOnlyList<ChartMark> marks, ChartValueFormat format, int height, double? maximum, TimeZoneInfo zone,
        LineChartDrawing? previous)
    {
        List<double> values = [.. guides.Select(guide => guide.Value)];
        foreach (ChartSeries line in series.Where(line => !line.Hidden))
        {
            values.AddRange(line.Points.Where(point => point.At >= from && point.At <= to).Select(point => point.Value));
        }
        double low = Math.Min(0, values.Count == 0 ? 0 : values.Min());
        double high = maximum ?? (values.Count == 0 ? 1 : values.Max());
        double step = StepOf(high - low);
        low = Math.Floor(low / step) * step;
        high = maximum ?? Math.Max(low + step, Math.Ceiling(high / step) * step);
        if (maximum is null && previous is { } kept && kept.Height == height && kept.Low == low
            && high <= kept.High && high > kept.High / 2)
        {
            high = kept.High;
            step = StepOf(high - low);
        }

        LineChartDrawing drawing = new(height, low, high, from, to);
        return new LineChartDrawing(height, low, high, from, to)
        {
            Lines = [.. series.Select((line, index) => (line, index)).Where(pair => !pair.line.Hidden)
                .Select(pair => new ChartLine(pair.line.Key, pair.line.Name, pair.index, pair.line.Dashed, drawing.PathOf(pair.line.Points)))],
            Legend = [.. series.Select((line, index) => new ChartLegendEntry(line.Key, line.Name, index, line.Dashed, line.Hidden))],
            Guides = [.. guides.Where(guide => guide.Value >= low && guide.Value <= high)
                .Select(guide => new ChartGuideLine(guide.Name, drawing.YOf(guide.Value), Write(guide.Value, format)))],
            Marks = [.. marks.Where(mark => (mark.End ?? mark.At) >= from && mark.At <= to)
                .Select(mark => new ChartMarkShape(mark.Key, mark.Label, drawing.XOf(Max(mark.At, from)),
                    mark.End is { } end ? drawing.XOf(Min(end, to)) : null, mark.Tone))],
            TimeTicks = [.. TimeAxis.Ticks(from, to, zone, 6).Select(tick => tick with { At = Left + (tick.At * drawing.PlotWidth) })],
            ValueTicks = [.. Enumerable.Range(0, (int)Math.Round((high - low) / step) + 1)
                .Select(at => low + (at * step)).Select(value => new ChartTick(drawing.YOf(value), Write(value, format)))],
        };
    }

    public double XOf(DateTimeOffset at) => Left + (TimeAxis.FractionOf(at, From, To) * PlotWidth);

    public double YOf(double value) => PlotBottom - ((value - Low) / (High - Low) * (PlotBottom - Top));

    /// <summary>The path through the points in the window; a segment crossing an edge is cut at the edge.</summary>
    private string PathOf(IReadOnlyList<ChartPoint> points)
    {
        StringBuilder path = new();
        ChartPoint? before = null;
        foreach (ChartPoint point in points.OrderBy(point => point.At))
        {
            if (before is { } last)
            {
                if (last.At < From && point.At > From)
                {
                    Add(Between(last, point, From));
                }
                if (last.At <= To && point.At > To)
                {
                    Add(Between(last, point, To));
                }
            }
            if (point.At >= From && point.At <= To)
            {
                Add(point);
            }
            before = point;
        }
        return path.ToString();

        void Add(ChartPoint point) => path.Append(path.Length == 0 ? "M" : " L")
            .Append(Number(XOf(point.At))).Append(' ').Append(Number(YOf(point.Value)));
    }

    private static ChartPoint Between(ChartPoint a, ChartPoint b, DateTimeOffset at) =>
        new(at, a.Value + ((b.Value - a.Value) * TimeAxis.FractionOf(at, a.At, b.At)));

    /// <summary>A round step (1, 2 or 5 times a power of ten) that cuts the range into about four.</summary>
    private static double StepOf(double range)
    {
        if (range <= 0)
        {
            return 1;
        }
        double rough = range / 4;
        double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
        double scaled = rough / power;
        return (scaled <= 1 ? 1 : scaled <= 2 ? 2 : scaled <= 5 ? 5 : 10) * power;
    }

    private static string Write(double value, ChartValueFormat format) => format switch
    {
        ChartValueFormat.Number => value.ToString("#,0.##", CultureInfo.CurrentCulture),
        _ => value.ToString(CultureInfo.CurrentCulture),
    };

    internal static string Number(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    private static DateTimeOffset Max(DateTimeOffset a, DateTimeOffset b) => a > b ? a : b;

    private static DateTimeOffset Min(DateTimeOffset a, DateTimeOffset b) => a < b ? a : b;
}
