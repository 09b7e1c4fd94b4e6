using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Components.Overlays;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>What one open project's context menu was opened for: the project,
/// every open project, the folder, and where the menu opens.</summary>
public sealed record ProjectMenuRequest
{
    /// <summary>The project the menu was opened for.</summary>
    public ProjectEntry? Project { get; init; }

    /// <summary>The open projects.</summary>
    public IReadOnlyList<ProjectEntry> Projects { get; init; } = [];

    /// <summary>The folder the menu opened inside.</summary>
    public string? Folder { get; init; }

    /// <summary>Where the menu opens.</summary>
    public required PopupOrigin Origin { get; init; }
}
