using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// Carries one tool window into the shared main window's frame: its
/// frame title and its body.
/// </summary>
public sealed record MainWindowToolWindow
{
    /// <summary>Gets the window's name.</summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the window's title. A window that sets <see cref="TitleHidden"/> takes
    /// its name from its own headings.
    /// </summary>
    public required string Title { get; init; }

    /// <summary>Gets the window's icon token.</summary>
    public required string Icon { get; init; }

    /// <summary>Gets the window's body.</summary>
    public required RenderFragment Content { get; init; }

    /// <summary>
    /// Gets the window's outer tab strip, when the window carries its current view there
    /// rather than under a title and icon frame head.
    /// </summary>
    public RenderFragment? Tabs { get; init; }

    /// <summary>
    /// Gets a value indicating whether the frame has no title and icon
    /// row at all, for a window whose visible name reads from its headings.
    /// </summary>
    public bool TitleHidden { get; init; }

    /// <summary>Gets the window's optional title-row actions.</summary>
    public RenderFragment? Actions { get; init; }

    /// <summary>Gets a value indicating whether the window draws its own scrolling body.</summary>
    public bool ScrollsItself { get; init; }

    /// <summary>
    /// Gets a value indicating whether the title row carries the tab's count badge;
    /// it reads the window's <see cref="BadgeLabel"/>.
    /// </summary>
    public bool Badge { get; init; }

    /// <summary>Gets the accessible name the badge reads, naming the count.</summary>
    public string? BadgeLabel { get; init; }
}
