using System.Collections;

namespace Jalronor.Sdk.Ui.Primitives.Tables;

/// <summary>The heading of one column of a <see cref="DataTable{T}"/>.</summary>
public sealed record DataColumn
{
    public required string Label { get; init; }

    /// <summary>The key the column's width and sort order go by.</summary>
    public string? Key { get; init; }

    /// <summary>Whether a click on the header sorts the rows by this column.</summary>
    public bool Sortable { get; init; }
}

/// <summary>The items of a <see cref="DataTable{T}"/>, each with the key its row keeps across renders.</summary>
public sealed class TableRows<T> : IEnumerable<(string Key, T Item)>
{
    private readonly IReadOnlyList<(string Key, T Item)> _rows;

    private TableRows(IReadOnlyList<(string Key, T Item)> rows) => _rows = rows;

    public int Count => _rows.Count;

    public static TableRows<T> Of(IReadOnlyList<T> items, Func<T, string> key)
    {
        ArgumentNullException.ThrowIfNull(items);
        ArgumentNullException.ThrowIfNull(key);
        List<(string, T)> rows = new(items.Count);
        HashSet<string> keys = [];
        foreach (T item in items)
        {
            // A key met twice would make two rows one; the later one is told apart by its place.
            string named = key(item);
            rows.Add((keys.Add(named) ? named : $"{named}#{rows.Count}", item));
        }

        return new(rows);
    }

    public IEnumerator<(string Key, T Item)> GetEnumerator() => _rows.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
