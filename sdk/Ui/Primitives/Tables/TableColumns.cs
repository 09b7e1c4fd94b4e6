namespace Jalronor.Sdk.Ui.Primitives.Tables;

/// <summary>A column of a table: its key, its header, whether it sorts, and its width in pixels.</summary>
public sealed record TableColumn
{
    public required string Key { get; init; }

    public string Header { get; init; } = "";

    public bool Sortable { get; init; }

    public int Width { get; init; } = TableColumns.DefaultWidth;
}

/// <summary>
/// The columns of a table, named so their widths can be told apart from another table's; a resize
/// gives new columns and leaves these as they are.
/// </summary>
public sealed class TableColumns
{
    public const int DefaultWidth = 160;
    public const int MinimumWidth = 40;

    private TableColumns(string name, IReadOnlyList<TableColumn> columns)
    {
        Name = name;
        Columns = columns;
    }

    /// <summary>Columns of <paramref name="name"/> with these keys and widths.</summary>
    public TableColumns(string name, IReadOnlyList<(string Key, int Width)> widths)
        : this(name, [.. widths.Select(width => new TableColumn { Key = width.Key, Width = Math.Max(MinimumWidth, width.Width) })])
    {
    }

    public string Name { get; }

    public IReadOnlyList<TableColumn> Columns { get; }

    public static TableColumns Of(params TableColumn[] columns) => new("", columns);

    /// <summary>The width of the column <paramref name="key"/>, or the default for a key it lacks.</summary>
    public int WidthOf(string key) => Columns.FirstOrDefault(column => column.Key == key)?.Width ?? DefaultWidth;

    /// <summary>These columns with <paramref name="key"/> set to <paramref name="width"/>, no narrower than the minimum.</summary>
    public TableColumns Resized(string key, int width) => new(Name,
        [.. Columns.Select(column => column.Key == key ? column with { Width = Math.Max(MinimumWidth, width) } : column)]);
}
