using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Tabs;

/// <summary>One tab of an <see cref="EditorTabs"/> strip.</summary>
public sealed record EditorTabItem
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    /// <summary>What a screen reader says for the tab in place of its label, where that says more.</summary>
    public string? SpokenLabel { get; init; }

    /// <summary>The tab's tooltip; a line break starts a line under it.</summary>
    public string? Title { get; init; }

    /// <summary>What the tab draws before its label.</summary>
    public RenderFragment? Before { get; init; }

    /// <summary>The id of the panel the tab controls.</summary>
    public string? Controls { get; init; }

    /// <summary>Whether the tab holds changes not saved.</summary>
    public bool Modified { get; init; }
}

/// <summary>A line of a tab's own lines, chosen from its menu: the tab's key and the line's.</summary>
public sealed record EditorTabLine(string Tab, string Line);
