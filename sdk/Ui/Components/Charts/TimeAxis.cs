using System.Globalization;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>A tick of an axis: where it sits and what it reads.</summary>
public sealed record ChartTick(double At, string Label);

/// <summary>The round times between two instants, read in a time zone.</summary>
internal static class TimeAxis
{
    private static readonly TimeSpan[] Steps =
    [
        TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2),
        TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(30),
        TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(3), TimeSpan.FromHours(6),
        TimeSpan.FromHours(12), TimeSpan.FromDays(1),
    ];

    /// <summary>The fraction of the window from <paramref name="from"/> to <paramref name="to"/> at which <paramref name="at"/> falls.</summary>
    public static double FractionOf(DateTimeOffset at, DateTimeOffset from, DateTimeOffset to) =>
        to > from ? (at - from) / (to - from) : 0;

    /// <summary>Ticks at round local times, at most <paramref name="most"/>, placed as fractions of the window.</summary>
    public static IReadOnlyList<ChartTick> Ticks(DateTimeOffset from, DateTimeOffset to, TimeZoneInfo zone, int most)
    {
        if (to <= from)
        {
            return [];
        }
        TimeSpan step = Steps.FirstOrDefault(step => (to - from) / step <= most, Steps[^1]);
        string format = step < TimeSpan.FromMinutes(1) ? "HH:mm:ss" : step < TimeSpan.FromDays(1) ? "HH:mm" : "d MMM";
        DateTimeOffset local = TimeZoneInfo.ConvertTime(from, zone);
        // Round up in local time, so the ticks fall on the zone's round minutes and hours.
        long ticks = local.DateTime.Ticks;
        long rounded = (ticks + step.Ticks - 1) / step.Ticks * step.Ticks;
        DateTimeOffset at = from + TimeSpan.FromTicks(rounded - ticks);
        List<ChartTick> marks = [];
        for (; at <= to; at += step)
        {
            marks.Add(new ChartTick(FractionOf(at, from, to), TimeZoneInfo.ConvertTime(at, zone).ToString(format, CultureInfo.CurrentCulture)));
        }
        return marks;
    }
}
