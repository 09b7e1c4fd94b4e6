/*
 * Checks how RelativeTime words a time against a fixed clock. The clock reads 13:00 UTC and sits
 * in a zone two hours ahead, so local time is 15:00 on 14 March. The invariant culture fixes the
 * date formats. Hours count within the local day, while "yesterday" and a plain date follow local
 * calendar days. The history day titles come from the day kind, and entry times are shown in local
 * time.
 */
using System.Globalization;
using Jalronor.Sdk.Desktop.History;
using Jalronor.Sdk.Desktop.Ui.Components.History;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Projects;

public sealed class RelativeTimeTests : ProjectsContext
{
    // 14 March 2025, 15:00 in a zone two hours ahead of UTC.
    private sealed class Clock : TimeProvider
    {
        /// <summary>
        /// Fixed UTC now; the expected values below are counted from it.
        /// </summary>
        public override DateTimeOffset GetUtcNow() => new(2025, 3, 14, 13, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// A two-hour offset with no daylight rules, so local time is UTC + 2 all year.
        /// </summary>
        public override TimeZoneInfo LocalTimeZone { get; } =
            TimeZoneInfo.CreateCustomTimeZone("test", TimeSpan.FromHours(2), "test", "test");
    }

    [Fact]
    public void Words_a_time_from_the_clock_in_its_zone()
    {
        // The invariant culture gives the MM/dd/yyyy dates and 24-hour times expected below.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        RelativeTime time = new(Services.GetRequiredService<IStringLocalizer<RelativeTime>>(), new Clock());
        DateTimeOffset now = new(2025, 3, 14, 13, 0, 0, TimeSpan.Zero);

        Assert.Equal("just now", time.Of(now.AddSeconds(-30)));
        // 59.9 minutes is shown as 59; the part minute is dropped.
        Assert.Equal("59 min ago", time.Of(now.AddMinutes(-59.9)));
        // 00:30 local is 14.5 hours earlier on the same local day, shown as 14 h.
        Assert.Equal("14 h ago", time.Of(new DateTimeOffset(2025, 3, 14, 0, 30, 0, TimeSpan.FromHours(2))));
        // 21:30 UTC is 23:30 on 13 March locally, the previous local day, so it reads yesterday
        // even though it is only 15.5 hours back.
        Assert.Equal("yesterday", time.Of(new DateTimeOffset(2025, 3, 13, 21, 30, 0, TimeSpan.Zero)));
        // 21:00 UTC on 12 March is 23:00 locally that day, two local days back, so the date is
        // shown.
        Assert.Equal("03/12/2025", time.Of(new DateTimeOffset(2025, 3, 12, 21, 0, 0, TimeSpan.Zero)));

        HistoryEntry<string> entry = new("query", new DateTimeOffset(2025, 3, 13, 8, 5, 0, TimeSpan.Zero));
        HistoryListingDay<string> yesterday = new(HistoryDayKind.Yesterday, new DateOnly(2025, 3, 13), [entry]);
        Assert.Equal("Yesterday", time.TitleOf(yesterday));
        // 08:05 UTC is shown as 10:05 in the clock's zone.
        Assert.Equal("10:05", time.TimeOf(yesterday, entry));
        Assert.Equal("Today", time.TitleOf(new HistoryListingDay<string>(HistoryDayKind.Today, new DateOnly(2025, 3, 14), [])));
        // The exact form gives the local date and time with seconds.
        Assert.Equal("03/13/2025 10:05:00", time.Exact(entry.LastRun));
    }
}
