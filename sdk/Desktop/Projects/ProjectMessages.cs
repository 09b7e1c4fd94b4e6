using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The lines of the project list, from the projects store, the folders collapsed as kept; with a
/// <paramref name="Search"/>, only the projects whose name holds it, and the folders that hold them.
/// </summary>
public sealed record GetProjectList(string? Search = null) : IQuery<ProjectListLines>;

/// <summary>Adds a project named <paramref name="Name"/> at the end of the projects in no folder.</summary>
public sealed record AddProject(string Name) : ICommand<ProjectEntry>;

/// <summary>
/// Makes the folder <paramref name="Name"/> and moves <paramref name="Projects"/> into it; refused
/// when the name is not one a folder can have, or a folder of that name holds projects.
/// </summary>
public sealed record CreateProjectFolder(string Name, IReadOnlyList<string> Projects) : ICommand<ProjectOrganizeRefusal?>;

/// <summary>Renames the folder <paramref name="Folder"/> to <paramref name="Name"/>, with the same refusals.</summary>
public sealed record RenameProjectFolder(string Folder, string Name) : ICommand<ProjectOrganizeRefusal?>;

/// <summary>Removes the folder <paramref name="Folder"/>; its projects go to no folder.</summary>
public sealed record RemoveProjectFolder(string Folder) : ICommand;

/// <summary>Moves <paramref name="Projects"/> into the folder <paramref name="Folder"/>, or into none.</summary>
public sealed record MoveProjects(IReadOnlyList<string> Projects, string? Folder) : ICommand;

/// <summary>Puts <paramref name="Projects"/> among the favourites, or takes them off.</summary>
public sealed record FavorProjects(IReadOnlyList<string> Projects, bool Favorite) : ICommand;

/// <summary>Keeps which folders of the project list are collapsed.</summary>
public sealed record CollapseProjectFolders(IReadOnlySet<string> Collapsed) : ICommand;
