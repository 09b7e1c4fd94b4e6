using System.Text;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The lines of the project list, in order: the favourites shelf, each folder with its projects
/// unless collapsed, then the shelf of the projects in no folder.
/// </summary>
public sealed class ProjectListLines
{
    private readonly ProjectLine[] _lines;

    // The folder of each project that a collapsed folder hides.
    private readonly Dictionary<string, string> _hidden;

    private ProjectListLines(ProjectLine[] lines, IReadOnlySet<string> collapsed, Dictionary<string, string> hidden)
    {
        _lines = lines;
        _hidden = hidden;
        Collapsed = collapsed;
        First = Array.FindIndex(lines, line => line.Selection is not null);
        Last = Array.FindLastIndex(lines, line => line.Selection is not null);
    }

    public static ProjectListLines Empty { get; } = Of([], [], new HashSet<string>());

    public int Count => _lines.Length;

    public ProjectLine this[int index] => _lines[index];

    public ICollection<ProjectLine> All => _lines;

    /// <summary>The first line that takes a selection; -1 when none does.</summary>
    public int First { get; }

    /// <summary>The last line that takes a selection; -1 when none does.</summary>
    public int Last { get; }

    /// <summary>The collapsed folders, compared ignoring case.</summary>
    public IReadOnlySet<string> Collapsed { get; }

    /// <summary>Lays out <paramref name="projects"/> in the <paramref name="folders"/>, both in their order.</summary>
    public static ProjectListLines Of(
        IReadOnlyList<ProjectEntry> projects, IReadOnlyList<string> folders, IEnumerable<string> collapsed)
    {
        HashSet<string> closed = new(collapsed, StringComparer.OrdinalIgnoreCase);
        HashSet<string> named = new(folders, StringComparer.OrdinalIgnoreCase);
        List<ProjectLine> lines = [];
        Dictionary<string, string> hidden = new(StringComparer.Ordinal);

        void Add(string key, ProjectShelf? title = null, ProjectFolderLine? folder = null,
            ProjectEntry? project = null, bool amongFavorites = false, ProjectListSelection? selection = null)
            => lines.Add(new ProjectLine
            {
                Index = lines.Count,
                Id = IdOf(key),
                Key = key,
                Title = title,
                Folder = folder,
                Project = project,
                AmongFavorites = amongFavorites,
                Selection = selection,
            });

        List<ProjectEntry> favorites = projects.Where(project => project.Favorite).ToList();
        if (favorites.Count > 0)
        {
            Add("shelf:favorites", title: ProjectShelf.Favorites);
            foreach (ProjectEntry project in favorites)
            {
                Add("favorite:" + project.Id, project: project, amongFavorites: true,
                    selection: ProjectListSelection.OfProject(project.Id, amongFavorites: true));
            }
        }

        foreach (string folder in folders)
        {
            List<ProjectEntry> inside = projects
                .Where(project => string.Equals(project.Folder, folder, StringComparison.OrdinalIgnoreCase))
                .ToList();
            bool expanded = !closed.Contains(folder);
            Add("folder:" + folder.ToLowerInvariant(), folder: new ProjectFolderLine(folder, inside.Count, expanded),
                selection: ProjectListSelection.OfFolder(folder));
            foreach (ProjectEntry project in inside)
            {
                if (expanded)
                {
                    Add("project:" + project.Id, project: project, selection: ProjectListSelection.OfProject(project.Id));
                }
                else
                {
                    hidden[project.Id] = folder;
                }
            }
        }

        List<ProjectEntry> loose = projects
            .Where(project => project.Folder is null || !named.Contains(project.Folder))
            .ToList();
        if (loose.Count > 0 && lines.Count > 0)
        {
            Add("shelf:loose", title: ProjectShelf.Loose);
        }

        foreach (ProjectEntry project in loose)
        {
            Add("project:" + project.Id, project: project, selection: ProjectListSelection.OfProject(project.Id));
        }

        return new ProjectListLines([.. lines], closed, hidden);
    }

    /// <summary>The line of exactly <paramref name="selection"/>; -1 when none. Folders compare ignoring case.</summary>
    public int IndexOf(ProjectListSelection selection)
        => Array.FindIndex(_lines, line => line.Selection is { } other
            && string.Equals(other.Project, selection.Project, StringComparison.Ordinal)
            && string.Equals(other.Folder, selection.Folder, StringComparison.OrdinalIgnoreCase)
            && other.AmongFavorites == selection.AmongFavorites);

    /// <summary>
    /// The line to focus for <paramref name="selection"/>: its own, else the project's other line,
    /// else the collapsed folder that hides it; -1 when none.
    /// </summary>
    public int ResolvedAt(ProjectListSelection selection)
    {
        if (selection == default)
        {
            return -1;
        }

        int exact = IndexOf(selection);
        if (exact >= 0 || selection.Project is not { } id)
        {
            return exact;
        }

        int other = ProjectAt(id);
        return other >= 0 || !_hidden.TryGetValue(id, out string? folder)
            ? other
            : IndexOf(ProjectListSelection.OfFolder(folder));
    }

    /// <summary>The first line of the project <paramref name="projectId"/>; -1 when absent.</summary>
    public int ProjectAt(string? projectId)
        => projectId is null ? -1 : Array.FindIndex(_lines, line => line.Project?.Id == projectId);

    /// <summary>The projects of the lines from <paramref name="a"/> to <paramref name="b"/>, both included, either way round.</summary>
    public IReadOnlySet<string> ProjectsBetween(int a, int b)
    {
        HashSet<string> ids = new(StringComparer.Ordinal);
        for (int index = Math.Min(a, b); index <= Math.Max(a, b); index++)
        {
            if (_lines[index].Project is { } project)
            {
                ids.Add(project.Id);
            }
        }

        return ids;
    }

    /// <summary>The projects of <paramref name="ids"/>, once each, in the list's order.</summary>
    public IReadOnlyList<ProjectEntry> ProjectsAmong(IReadOnlySet<string> ids)
        => _lines.Select(line => line.Project)
            .OfType<ProjectEntry>()
            .Where(project => ids.Contains(project.Id))
            .DistinctBy(project => project.Id)
            .ToList();

    /// <summary>The next project line from <paramref name="index"/> by <paramref name="delta"/>; -1 past either end.</summary>
    public int StepToProject(int index, int delta)
    {
        for (int at = index + delta; at >= 0 && at < _lines.Length; at += delta)
        {
            if (_lines[at].Project is not null)
            {
                return at;
            }
        }

        return -1;
    }

    /// <summary>The next line that takes a selection; <paramref name="index"/> itself at either end.</summary>
    public int Step(int index, int delta)
    {
        for (int at = index + delta; at >= 0 && at < _lines.Length; at += delta)
        {
            if (_lines[at].Selection is not null)
            {
                return at;
            }
        }

        return index;
    }

    // The key as an id of the page: letters, digits and dashes stay, any other character is written
    // as its code between underscores, so two keys never give one id.
    private static string IdOf(string key)
    {
        StringBuilder id = new(key.Length + 8);
        foreach (char c in key)
        {
            if (char.IsAsciiLetterOrDigit(c) || c == '-')
            {
                id.Append(c);
            }
            else
            {
                id.Append('_').Append(((int)c).ToString("x")).Append('_');
            }
        }

        return id.ToString();
    }
}
