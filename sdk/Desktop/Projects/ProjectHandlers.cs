using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Answers the messages of the project list from the <see cref="ProjectsStore"/>.</summary>
public sealed class ProjectHandlers(ProjectsStore store, TimeProvider clock) :
    IQueryHandler<GetProjectList, ProjectListLines>,
    ICommandHandler<AddProject, ProjectEntry>,
    ICommandHandler<CreateProjectFolder, ProjectOrganizeRefusal?>,
    ICommandHandler<RenameProjectFolder, ProjectOrganizeRefusal?>,
    ICommandHandler<RemoveProjectFolder>,
    ICommandHandler<MoveProjects>,
    ICommandHandler<FavorProjects>,
    ICommandHandler<CollapseProjectFolders>
{
    /// <summary>
    /// A blank or whitespace-only search lists everything. Otherwise projects are matched by a
    /// substring of their name, ignoring case in the current culture, and only folders holding a
    /// match are kept.
    /// </summary>
    public async Task<ProjectListLines> HandleAsync(GetProjectList query, CancellationToken cancellationToken)
    {
        ProjectsStore.Kept kept = await store.ReadAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(query.Search))
        {
            return ProjectListLines.Of(kept.Projects, kept.Folders, kept.Collapsed);
        }

        // The search is trimmed, so "  alp " finds "Alpha".
        List<ProjectEntry> found = kept.Projects
            .Where(project => project.Name.Contains(query.Search.Trim(), StringComparison.CurrentCultureIgnoreCase))
            .ToList();
        // Folders with no match drop out while searching, so empty folders never show in a
        // filtered list. The collapsed set passes through unchanged.
        return ProjectListLines.Of(found,
            kept.Folders.Where(folder => found.Any(project => Same(project.Folder, folder))).ToList(),
            kept.Collapsed);
    }

    public Task<ProjectEntry> HandleAsync(AddProject command, CancellationToken cancellationToken)
    {
        // The name is trimmed and refused when empty, so InitialsOf always gets at least one word.
        string name = command.Name.Trim();
        if (name.Length == 0)
        {
            throw new ArgumentException("A project needs a name.", nameof(command));
        }

        return store.ChangeAsync(kept =>
        {
            // The new project goes last. Detail is the creation date in the current culture's
            // short date form.
            ProjectEntry project = new()
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = name,
                Initials = InitialsOf(name),
                // The colours go round, so the projects next to each other differ.
                Color = (IdentityColor)(kept.Projects.Count % Enum.GetValues<IdentityColor>().Length),
                Detail = clock.GetLocalNow().ToString("d"),
            };
            return (kept with { Projects = [.. kept.Projects, project] }, project);
        }, cancellationToken);
    }

    /// <summary>
    /// Creating reuses an existing empty folder of that name, ignoring case, instead of adding a
    /// second one. The named projects are moved into it.
    /// </summary>
    public Task<ProjectOrganizeRefusal?> HandleAsync(CreateProjectFolder command, CancellationToken cancellationToken)
        => OrganizeAsync(command.Name, null, (kept, name) => kept with
        {
            Folders = Has(kept.Folders, name) ? kept.Folders : [.. kept.Folders, name],
            Projects = Moved(kept.Projects, command.Projects, name),
        }, cancellationToken);

    /// <summary>
    /// Any other folder already bearing the new name is dropped, so names stay unique ignoring
    /// case. Projects and the collapsed list follow the rename. A rename that changes only the case
    /// is allowed.
    /// </summary>
    public Task<ProjectOrganizeRefusal?> HandleAsync(RenameProjectFolder command, CancellationToken cancellationToken)
        => OrganizeAsync(command.Name, command.Folder, (kept, name) => kept with
        {
            Folders = kept.Folders
                .Where(folder => Same(folder, command.Folder) || !Same(folder, name))
                .Select(folder => Same(folder, command.Folder) ? name : folder)
                .ToList(),
            Projects = kept.Projects
                .Select(project => Same(project.Folder, command.Folder) ? project with { Folder = name } : project)
                .ToList(),
            Collapsed = kept.Collapsed.Select(folder => Same(folder, command.Folder) ? name : folder).ToList(),
        }, cancellationToken);

    /// <summary>
    /// Removing a folder never deletes its projects. They go back to having no folder.
    /// </summary>
    public Task HandleAsync(RemoveProjectFolder command, CancellationToken cancellationToken)
        => store.ChangeAsync(kept => kept with
        {
            Folders = kept.Folders.Where(folder => !Same(folder, command.Folder)).ToList(),
            Projects = kept.Projects
                .Select(project => Same(project.Folder, command.Folder) ? project with { Folder = null } : project)
                .ToList(),
            Collapsed = kept.Collapsed.Where(folder => !Same(folder, command.Folder)).ToList(),
        }, cancellationToken);

    public Task HandleAsync(MoveProjects command, CancellationToken cancellationToken)
        => store.ChangeAsync(kept => kept with { Projects = Moved(kept.Projects, command.Projects, command.Folder) },
            cancellationToken);

    public Task HandleAsync(FavorProjects command, CancellationToken cancellationToken)
        => store.ChangeAsync(kept => kept with
        {
            Projects = kept.Projects
                .Select(project => command.Projects.Contains(project.Id) ? project with { Favorite = command.Favorite } : project)
                .ToList(),
        }, cancellationToken);

    /// <summary>
    /// Names that are not existing folders are dropped, and the order follows the folder list.
    /// </summary>
    public Task HandleAsync(CollapseProjectFolders command, CancellationToken cancellationToken)
        => store.ChangeAsync(kept => kept with
        {
            Collapsed = kept.Folders.Where(command.Collapsed.Contains).ToList(),
        }, cancellationToken);

    // Takes the name for a folder - refused when it is no folder's name, or when another folder of
    // that name holds projects - and writes the change made with it.
    private Task<ProjectOrganizeRefusal?> OrganizeAsync(string text, string? renamed,
        Func<ProjectsStore.Kept, string, ProjectsStore.Kept> change, CancellationToken cancellationToken)
    {
        // A name that does not parse is refused without touching the store.
        if (!ProjectFolderName.TryParse(text, out ProjectFolderName? folder, out Error error))
        {
            return Task.FromResult<ProjectOrganizeRefusal?>(ProjectFolderName.RefusalOf(error));
        }

        // The check runs inside the change, so it sees the same state the change is applied to. A
        // refusal writes the state back unchanged.
        return store.ChangeAsync<ProjectOrganizeRefusal?>(kept =>
            !Same(folder.Value, renamed) && kept.Projects.Any(project => Same(project.Folder, folder.Value))
                ? (kept, ProjectOrganizeRefusal.FolderNotEmpty)
                : (change(kept, folder.Value), null), cancellationToken);
    }

    /// <summary>
    /// Ids that match no project are ignored. A null folder moves projects out of any folder.
    /// </summary>
    private static IReadOnlyList<ProjectEntry> Moved(IReadOnlyList<ProjectEntry> projects, IReadOnlyList<string> ids, string? folder)
        => projects.Select(project => ids.Contains(project.Id) ? project with { Folder = folder } : project).ToList();

    private static bool Has(IReadOnlyList<string> folders, string name) => folders.Any(folder => Same(folder, name));

    /// <summary>
    /// Folder names are compared ordinally, ignoring case, everywhere in this class: "Work" and
    /// "work" are one folder.
    /// </summary>
    private static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    // The first letters of the first two words, or the first two letters of a single word.
    private static string InitialsOf(string name)
    {
        // Only spaces split words. "alpha beta gamma" gives "AB", "project" gives "PR", and "x"
        // gives "X".
        string[] words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string initials = words.Length > 1 ? $"{words[0][0]}{words[1][0]}" : words[0][..Math.Min(2, words[0].Length)];
        return initials.ToUpperInvariant();
    }
}
