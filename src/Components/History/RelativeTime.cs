namespace Jalronor.Sdk.Desktop.Ui.Components.History;

using Jalronor.Sdk.Desktop.History;
using Microsoft.Extensions.Localization;

/// <summary>
/// Where a point in time falls, in words.
/// </summary>
public sealed class RelativeTime
{
    /// <summary>
    /// The localizer is expected to format its arguments, such as counts and dates, into the texts.
    /// </summary>
    private readonly IStringLocalizer<RelativeTime> texts;
    private readonly TimeProvider clock;

    public RelativeTime(
        IStringLocalizer<RelativeTime> texts,
        TimeProvider clock)
    {
        this.texts = texts;
        this.clock = clock;
    }

    /// <summary>
    /// How long ago, from the clock and in its time zone: a minute, an hour, today, yesterday or
    /// on a named day.
    /// </summary>
    public string Of(DateTimeOffset at)
    {
        var now = clock.GetLocalNow();
        // Brings the point into the clock's zone, so both calendar days below are read on the same
        // local calendar.
        var then = TimeZoneInfo.ConvertTime(at, clock.LocalTimeZone);
        var ago = now - then;

        // A point in the future gives a negative span and so also reads as just now.
        if (ago < TimeSpan.FromMinutes(1))
        {
            return texts["RelativeTime_JustNow"];
        }

        if (ago < TimeSpan.FromHours(1))
        {
            // Truncated, not rounded: 59 minutes 50 seconds reads as 59.
            return texts["RelativeTime_Minutes", (int)ago.TotalMinutes];
        }

        // Compared by calendar day, not by elapsed hours.
        return (DateOnly.FromDateTime(now.DateTime).DayNumber - DateOnly.FromDateTime(then.DateTime).DayNumber) switch
        {
            0 => texts["RelativeTime_Hours", (int)ago.TotalHours],
            1 => texts["RelativeTime_Yesterday"],
            _ => texts["RelativeTime_Date", then.DateTime],
        };
    }

    /// <summary>The title bar of a day's row: today, yesterday, or the day itself.</summary>
    public string TitleOf<T>(HistoryListingDay<T> day)
    {
        ArgumentNullException.ThrowIfNull(day);

        return day.Kind switch
        {
            HistoryDayKind.Today => texts["RelativeTime_Today"],
            HistoryDayKind.Yesterday => texts["RelativeTime_YesterdayTitle"],
            _ => texts["RelativeTime_Date", day.Day.ToDateTime(TimeOnly.MinValue)],
        };
    }

    /// <summary>Text a row shows for the hour: a day group already spells the day out.</summary>
    public string TimeOf<T>(HistoryListingDay<T> day, HistoryEntry<T> entry)
    {
        ArgumentNullException.ThrowIfNull(day);
        ArgumentNullException.ThrowIfNull(entry);

        // Only today's rows read relative; older groups already name the day in their title, so
        // their rows give just the local hour.
        return day.Kind == HistoryDayKind.Today
            ? Of(entry.LastRun)
            : texts["RelativeTime_Hour", TimeZoneInfo.ConvertTime(entry.LastRun, clock.LocalTimeZone).DateTime];
    }

    /// <summary>The point in full, to the second, in words.</summary>
    public string Exact(DateTimeOffset at)
        => texts["RelativeTime_Exact", TimeZoneInfo.ConvertTime(at, clock.LocalTimeZone).DateTime];
}
