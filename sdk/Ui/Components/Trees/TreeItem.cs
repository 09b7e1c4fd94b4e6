namespace Jalronor.Sdk.Ui.Components.Trees;

/// <summary>One node of a <see cref="Tree"/>, with its children.</summary>
public sealed record TreeItem
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    public string? Icon { get; init; }

    /// <summary>Whether the node starts expanded, beside the keys the tree is laid out with.</summary>
    public bool Expanded { get; init; }

    /// <summary>The children; <c>null</c> for a leaf, where an empty list is a folder with nothing in it.</summary>
    public IReadOnlyList<TreeItem>? Children { get; init; }

    /// <summary>Whether the node may be dragged; <c>null</c> where it may not.</summary>
    public Func<TreeItem, bool>? CanDrag { get; init; }

    /// <summary>A node that shows no checkbox in a checkable tree.</summary>
    public bool Uncheckable { get; init; }

    /// <summary>A muted stand-in row, such as "empty", that can't be selected, checked or moved.</summary>
    public bool Placeholder { get; init; }

    /// <summary>The node's cells in the tree's columns, by column key.</summary>
    public IReadOnlyDictionary<string, TreeCell>? Cells { get; init; }

    /// <summary>The part of the label a search matched.</summary>
    public SearchHighlight? Highlight { get; init; }
}

/// <summary>One cell of a row in a column of the tree.</summary>
public sealed record TreeCell
{
    public required string Text { get; init; }

    public bool Muted { get; init; }
}

/// <summary>A column shown beside the tree's labels.</summary>
public sealed record TreeColumn
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    /// <summary>The width in pixels; <c>null</c> shares what is left.</summary>
    public int? Width { get; init; }
}

/// <summary>
/// A node dragged to a new place: under <see cref="Parent"/> (<c>null</c> for the root), at
/// <see cref="Position"/> among its children counted once the node is taken out.
/// </summary>
public sealed record TreeMove
{
    public required string Key { get; init; }

    public string? Parent { get; init; }

    public int Position { get; init; }
}
