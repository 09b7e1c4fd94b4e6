using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Shell;

/// <summary>One project of the project switcher: its key, name, and initials on its colour.</summary>
public sealed record ProjectSwitcherEntry
{
    public required string Key { get; init; }

    public required string Name { get; init; }

    public required string Initials { get; init; }

    public ProjectColor Color { get; init; }
}
