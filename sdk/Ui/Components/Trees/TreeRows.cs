namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>One visible row of a tree.</summary>
public sealed record TreeRow
{
    public required TreeItem Item { get; init; }

    public string Key => Item.Key;

    public string? Parent { get; init; }

    /// <summary>The row's place among its parent's children.</summary>
    public int Position { get; init; }

    public int Depth { get; init; }

    public bool Expanded { get; init; }

    /// <summary>Checked, unchecked, or <c>null</c> for a folder partly checked.</summary>
    public bool? Checked { get; init; }

    public bool HasChildren => Item.Children is not null;
}

/// <summary>The rows a tree shows: its items flattened through the expanded nodes.</summary>
public sealed class TreeRows
{
    private readonly List<TreeRow> _rows = [];
    private readonly Dictionary<string, int> _indexes = new(StringComparer.Ordinal);
    private readonly Dictionary<string, TreeItem> _items = new(StringComparer.Ordinal);

    public static readonly TreeRows Empty = Of([]);

    private TreeRows(IReadOnlySet<string> expanded, IReadOnlySet<string>? checkedKeys, IReadOnlyList<TreeColumn> columns)
    {
        Expanded = expanded;
        CheckedKeys = checkedKeys;
        Columns = columns;
    }

    /// <summary>
    /// Lays out <paramref name="items"/>: a node's children show where it is expanded, by its own
    /// <see cref="TreeItem.Expanded"/> or by <paramref name="expanded"/>; given
    /// <paramref name="checkedKeys"/>, the tree shows checkboxes.
    /// </summary>
    public static TreeRows Of(IEnumerable<TreeItem> items, IReadOnlySet<string>? expanded = null,
        IReadOnlySet<string>? checkedKeys = null, IReadOnlyList<TreeColumn>? columns = null)
    {
        HashSet<string> open = new(expanded ?? new HashSet<string>(), StringComparer.Ordinal);
        TreeRows rows = new(open, checkedKeys, columns ?? []);
        rows.Add(items.ToList(), null, 0, visible: true, open);
        return rows;
    }

    /// <summary>Every expanded key, whether its row shows or not.</summary>
    public IReadOnlySet<string> Expanded { get; }

    /// <summary>The checked keys; <c>null</c> where the tree shows no checkboxes.</summary>
    public IReadOnlySet<string>? CheckedKeys { get; }

    public IReadOnlyList<TreeColumn> Columns { get; }

    public int Count => _rows.Count;

    public TreeRow this[int index] => _rows[index];

    /// <summary>The index of the visible row of <paramref name="key"/>, or -1.</summary>
    public int IndexOf(string key) => _indexes.TryGetValue(key, out int index) ? index : -1;

    /// <summary>The item of <paramref name="key"/>, shown or not.</summary>
    public TreeItem? ItemOf(string key) => _items.GetValueOrDefault(key);

    /// <summary>The checkable leaves at and under <paramref name="item"/>.</summary>
    public static IEnumerable<string> LeavesOf(TreeItem item) =>
        item.Uncheckable || item.Placeholder ? []
        : item.Children is null ? [item.Key]
        : item.Children.SelectMany(LeavesOf);

    private void Add(IReadOnlyList<TreeItem> items, string? parent, int depth, bool visible, HashSet<string> open)
    {
        for (int position = 0; position < items.Count; position++)
        {
            TreeItem item = items[position];
            _items[item.Key] = item;
            if (item.Expanded) open.Add(item.Key);
            bool expanded = item.Children is not null && open.Contains(item.Key);
            if (visible)
            {
                _indexes[item.Key] = _rows.Count;
                _rows.Add(new TreeRow
                {
                    Item = item,
                    Parent = parent,
                    Position = position,
                    Depth = depth,
                    Expanded = expanded,
                    Checked = CheckedOf(item),
                });
            }
            if (item.Children is not null)
            {
                Add(item.Children, item.Key, depth + 1, visible && expanded, open);
            }
        }
    }

    private bool? CheckedOf(TreeItem item)
    {
        if (CheckedKeys is null || item.Uncheckable || item.Placeholder) return false;
        if (item.Children is null) return CheckedKeys.Contains(item.Key);
        string[] leaves = [.. LeavesOf(item)];
        int count = leaves.Count(CheckedKeys.Contains);
        return leaves.Length == 0 ? CheckedKeys.Contains(item.Key)
            : count == leaves.Length ? true
            : count == 0 ? false
            : null;
    }
}
