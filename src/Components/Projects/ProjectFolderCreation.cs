/*
 * Immutable record pairing a required folder name with a required list of project entries.
 */
using Jalronor.Sdk.Desktop.Projects;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

public sealed record ProjectFolderCreation
{
    public required string Name { get; init; }
    public required IReadOnlyList<ProjectEntry> Projects { get; init; }
}
