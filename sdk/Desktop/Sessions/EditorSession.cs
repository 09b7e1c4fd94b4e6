namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>A tab the editor session keeps, told apart by its <see cref="Key"/>.</summary>
public interface IEditorSessionTab
{
    string Key { get; }
}

/// <summary>How the two groups of a split editor lie: side by side, or one above the other.</summary>
public enum EditorSplitOrientation
{
    SideBySide,
    Down,
}

/// <summary>One group of a kept editor: its tabs in order and the key of the selected one.</summary>
public sealed record EditorTabGroup<TTab>(IReadOnlyList<TTab> Tabs, string? Selected)
    where TTab : class, IEditorSessionTab
{
    public static EditorTabGroup<TTab> Of(IReadOnlyList<TTab> tabs, string? selected)
    {
        ArgumentNullException.ThrowIfNull(tabs);
        return new EditorTabGroup<TTab>([.. tabs], selected);
    }
}

/// <summary>
/// What the session keeps of an editor, to restore it at the next start: its groups, the focused
/// one, how they are split and whether its tool window is open.
/// </summary>
public sealed record EditorSession<TTab>(
    IReadOnlyList<EditorTabGroup<TTab>> Groups,
    int FocusedGroup,
    EditorSplitOrientation Orientation,
    bool ToolWindowOpen)
    where TTab : class, IEditorSessionTab
{
    public static EditorSession<TTab> Of(
        IReadOnlyList<EditorTabGroup<TTab>> groups,
        int focusedGroup,
        EditorSplitOrientation orientation,
        bool toolWindowOpen)
    {
        ArgumentNullException.ThrowIfNull(groups);
        return new EditorSession<TTab>([.. groups], focusedGroup, orientation, toolWindowOpen);
    }
}
