using Jalronor.Sdk.Ui.Components.Forms;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// One subpage of the settings window. Holds whatever draft the page edits; Apply writes the
/// draft through to its store, and HasChanges is what the window asks before offering Apply and
/// before switching pages.
public sealed class SettingsPage
{
    /// Unique, and stable for as long as the window stays open.
    public required string Key { get; init; }

    /// The name shown in the page list.
    public required string Name { get; init; }

    /// Words the search should match this page by beyond its name and the page's own text.
    public IReadOnlyList<string> Keywords { get; init; } = [];

    /// The page body. Receives whether the window is busy saving, while which the page's inputs
    /// stay disabled; the search reaches the page through the cascaded SearchMark.
    public required RenderFragment<bool> Content { get; init; }

    /// <summary>
    /// Writes the draft through to its store. Settle runs only after this has completed without
    /// throwing.
    /// </summary>
    public required Func<CancellationToken, Task> Apply { get; init; }

    /// <summary>
    /// Asked repeatedly, both before offering Apply and before switching pages.
    /// </summary>
    public required Func<bool> HasChanges { get; init; }

    /// <summary>
    /// Optional. When null, the page supplies no completeness check.
    /// </summary>
    public Func<bool>? IsComplete { get; init; }

    /// Run after Apply succeeds.
    public Func<CancellationToken, Task>? Settle { get; init; }
}
