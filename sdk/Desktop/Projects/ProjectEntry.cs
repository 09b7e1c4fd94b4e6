namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>One project of the projects store, as the project list shows it.</summary>
public sealed record ProjectEntry
{
    public required string Id { get; init; }

    public required string Name { get; init; }

    public required string Initials { get; init; }

    public IdentityColor Color { get; init; }

    /// <summary>The line under the name.</summary>
    public string Detail { get; init; } = string.Empty;

    public bool Tunneled { get; init; }

    public bool Favorite { get; init; }

    /// <summary>The labels of the secrets the project still lacks.</summary>
    public IReadOnlyList<string> MissingSecrets { get; init; } = [];

    /// <summary>The folder the project sits in; null when in none.</summary>
    public string? Folder { get; init; }
}
