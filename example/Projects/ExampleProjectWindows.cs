using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Desktop.Ui.Components.Editor;
using Jalronor.Sdk.Desktop.Ui.Components.Shell;
using Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Example.Projects;

/// <summary>An open project, as the scope tabs of the example's main window show it.</summary>
public sealed record ExampleProject(string Key, string Name, string Initials, IdentityColor Color, string Detail) : IOpenScope
{
    public static ExampleProject Of(ProjectEntry project) => new(
        project.Id, project.Name, project.Initials, project.Color,
        project.Detail);
}

/// <summary>A document of a project, opened as an editor tab; <see cref="Modified"/> once edited and not saved.</summary>
public sealed record ExampleDocument(string Key, string Title, string Text, bool Modified = false) : IEditorTab
{
    public string? Icon => "tools/document";
}

/// <summary>A tool window of the example whose slots its page draws; <see cref="Draw"/> redraws them.</summary>
public sealed class ExampleToolWindow : IToolWindowSource
{
    public RenderFragment? Actions { get; init; }

    public RenderFragment? Content { get; init; }

    public event Action? Drawn;

    public void Draw() => Drawn?.Invoke();
}

/// <summary>
/// The projects open in one window of the example, each with its editor and the documents made in
/// it; the editor sessions outlive the window in <see cref="ExampleEditorSessions"/>.
/// </summary>
public sealed class ExampleOpenProjects(ExampleEditorSessions sessions)
{
    private static readonly ExampleDocument[] Samples =
    [
        new("readme", "README.md", "# Readme\n\nThe example project.\n\n## Start\n\nOpen a document from Files.\n"),
        new("schema", "schema.sql", "-- Tables\ncreate table person (id int primary key, name text);\n-- Views\ncreate view people as select name from person;\n"),
        new("notes", "notes.txt", "# Notes\n\nWhat is left to do.\n"),
    ];

    private readonly Dictionary<string, EditorWorkspace<ExampleDocument>> _workspaces = new(StringComparer.Ordinal);
    private readonly Dictionary<string, List<ExampleDocument>> _documents = new(StringComparer.Ordinal);

    public OpenScopes<ExampleProject, string> Scopes { get; } = new();

    /// <summary>The documents of <paramref name="project"/>: the samples and those made in this window.</summary>
    public IReadOnlyList<ExampleDocument> DocumentsOf(string project) => DocumentList(project);

    /// <summary>Makes a new document in <paramref name="project"/>.</summary>
    public ExampleDocument NewDocument(string project)
    {
        List<ExampleDocument> documents = DocumentList(project);
        int number = documents.Count - Samples.Length + 1;
        var document = new ExampleDocument($"untitled-{number}", $"untitled-{number}.txt", string.Empty);
        documents.Add(document);
        return document;
    }

    /// <summary>Keeps the text of <paramref name="document"/> for the next opening of it in this window.</summary>
    public void Save(string project, ExampleDocument document)
    {
        List<ExampleDocument> documents = DocumentList(project);
        documents[documents.FindIndex(kept => kept.Key == document.Key)] = document with { Modified = false };
    }

    /// <summary>
    /// The editor of <paramref name="project"/>, made on its first opening in this window from the
    /// session kept of it; answers how many of the kept tabs did not come back.
    /// </summary>
    public (EditorWorkspace<ExampleDocument> Workspace, int Dropped) WorkspaceOf(string project)
    {
        if (_workspaces.TryGetValue(project, out EditorWorkspace<ExampleDocument>? workspace))
        {
            return (workspace, 0);
        }

        workspace = new EditorWorkspace<ExampleDocument>();
        _workspaces[project] = workspace;
        // Kept from the start, so the session restored without its lost tabs is the one kept.
        workspace.Changed += (_, _) => sessions.Keep(project, workspace.ToSession());
        int dropped = 0;
        if (sessions.Of(project) is { } session)
        {
            var known = DocumentsOf(project).Select(document => document.Key).ToHashSet(StringComparer.Ordinal);
            var lost = new HashSet<string>(StringComparer.Ordinal);
            var groups = session.Groups
                .Select(group =>
                {
                    lost.UnionWith(group.Tabs.Where(tab => !known.Contains(tab.Key)).Select(tab => tab.Key));
                    return EditorTabGroup<ExampleDocument>.Of([.. group.Tabs.Where(tab => known.Contains(tab.Key))], group.Selected);
                })
                .Where(group => group.Tabs.Count > 0)
                .ToList();
            dropped = lost.Count;
            if (groups.Count > 0)
            {
                workspace.FromSession(EditorSession<ExampleDocument>.Of(
                    groups, int.Min(session.FocusedGroup, groups.Count - 1), session.Orientation, session.ToolWindowOpen));
            }
            else
            {
                sessions.Keep(project, workspace.ToSession());
            }
        }

        return (workspace, dropped);
    }

    private List<ExampleDocument> DocumentList(string project)
    {
        if (!_documents.TryGetValue(project, out List<ExampleDocument>? documents))
        {
            documents = [.. Samples];
            _documents[project] = documents;
        }

        return documents;
    }
}

/// <summary>The editor session last kept of each project, for as long as the example runs.</summary>
public sealed class ExampleEditorSessions
{
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, EditorSession<ExampleDocument>> _kept = new(StringComparer.Ordinal);

    public EditorSession<ExampleDocument>? Of(string project) => _kept.GetValueOrDefault(project);

    public void Keep(string project, EditorSession<ExampleDocument> session) => _kept[project] = session;
}
