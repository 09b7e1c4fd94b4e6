namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>
/// A <strong>panel</strong> of the <strong>editor workspace</strong>: a <strong>tab</strong> of
/// <strong>any</strong> kind together with the place it shares with the others — the <strong>tab
/// group</strong> it belongs to, the identifier the group languages it with, and whether the tab is
/// the <strong>hidden</strong> one of its group, the one behind <strong>slide mode</strong>. None of
/// this is addressed by the <strong>kind</strong> of the tab, so it changes neither with how the
/// tab opts.
/// </summary>
/// <typeparam name="TTab">The kind of the tab the panel shows.</typeparam>
public sealed record EditorPanel<TTab> where TTab : class, IEditorTab
{
    /// <summary>The <strong>tab</strong> the panel shows.</summary>
    public required TTab Tab { get; init; }

    /// <summary>The index of the <strong>tab group</strong> the panel belongs to.</summary>
    public required int Group { get; init; }

    /// <summary>The identifier the group languages the panel with.</summary>
    public required string Id { get; init; }

    /// <summary>Whether the tab the panel shows is <strong>hidden</strong> — behind <strong>slide mode</strong>.</summary>
    public required bool Hidden { get; init; }
}
