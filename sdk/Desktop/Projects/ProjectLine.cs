namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>A shelf of the project list: its title line over the projects it gathers.</summary>
public enum ProjectShelf
{
    Favorites,

    /// <summary>The projects in no folder.</summary>
    Loose,
}

/// <summary>A folder's line of the project list: its name, how many projects it holds, whether they show.</summary>
public sealed record ProjectFolderLine(string Name, int Count, bool Expanded);

/// <summary>
/// What the project list has selected: a project, where it is listed, or a folder;
/// <c>default</c> selects nothing.
/// </summary>
public readonly record struct ProjectListSelection(string? Project, string? Folder, bool AmongFavorites)
{
    public static ProjectListSelection OfProject(string id, bool amongFavorites = false) => new(id, null, amongFavorites);

    public static ProjectListSelection OfFolder(string name) => new(null, name, false);
}

/// <summary>
/// One line of the project list: a shelf's title, a folder or a project. Compared by value, so an
/// unchanged line is not drawn again.
/// </summary>
public sealed record ProjectLine
{
    /// <summary>Where the line is in the list.</summary>
    public required int Index { get; init; }

    /// <summary>The line's name in the page's ids: unique in the list.</summary>
    public required string Id { get; init; }

    /// <summary>The line's lasting identity, across changes of the list.</summary>
    public required string Key { get; init; }

    public ProjectShelf? Title { get; init; }

    public ProjectFolderLine? Folder { get; init; }

    public ProjectEntry? Project { get; init; }

    /// <summary>Whether the project line is one of the favourites shelf.</summary>
    public bool AmongFavorites { get; init; }

    /// <summary>What selecting the line selects; null for a line that takes no selection.</summary>
    public ProjectListSelection? Selection { get; init; }
}
