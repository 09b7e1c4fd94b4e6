namespace Jalronor.Sdk.Desktop.History;

/// <summary>Which day a group of the history is, seen from the local clock.</summary>
public enum HistoryDayKind
{
    Today,
    Yesterday,
    Earlier,
}

/// <summary>One thing of the history, with when it last ran.</summary>
public sealed class HistoryEntry<T>(T value, DateTimeOffset lastRun)
{
    public T Value { get; } = value;

    public DateTimeOffset LastRun { get; } = lastRun;
}

/// <summary>
/// One day of the history, its entries latest first. The days are told apart on the local calendar
/// of the clock, the one that words the times.
/// </summary>
public sealed class HistoryListingDay<T>(HistoryDayKind kind, DateOnly day, IReadOnlyList<HistoryEntry<T>> entries)
{
    public HistoryDayKind Kind { get; } = kind;

    public DateOnly Day { get; } = day;

    public IReadOnlyList<HistoryEntry<T>> Entries { get; } = entries;
}
