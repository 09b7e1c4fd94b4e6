/*
 * Renders a keyboard- and mouse-driven list of project and folder lines, each drawn as a
 * ProjectListRow, and after each render uses a browser script module to keep the list and scroll
 * the active row into view. The focused line is held as an index into Lines, resolved from the
 * Selected parameter, and every change goes back to the parent through SelectedChanged. When a
 * SelectedProjectsChanged handler is bound, a set of project ids also goes back. Presses, keys and
 * menu requests all pass through FocusOnAsync and TellProjectsAsync, so the parent owns the
 * selection and returns it as parameters. Creating a folder opens an inline naming mode that
 * checks the name after a typing pause and submits on Enter.
 */
using System.Collections.Immutable;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

public sealed partial class ProjectList : ComponentBase, IAsyncDisposable
{
    internal const float LineHeight = 48f;
    internal const int Margin = 10;
    /// <summary>
    /// Lists up to this many lines render whole; longer ones are virtualized.
    /// </summary>
    internal const int WholeLimit = 60;

    /// <summary>
    /// This module is imported on the first render; its "keep" and "reveal" functions are called
    /// here, and "release" is passed to LetGoAsync on disposal.
    /// </summary>
    internal const string TheModule = "./_content/Jalronor.Sdk.Desktop.Ui/Components/Projects/ProjectList.razor.js";
    /// <summary>
    /// This shared empty set is the default, so when the parent passes nothing there is no
    /// multi-selection.
    /// </summary>
    private static readonly IReadOnlySet<string> NoneSelected = new HashSet<string>(StringComparer.Ordinal);

    /// <summary>
    /// IdOf prefixes each row's element id with this per-instance value, which keeps ids distinct
    /// when several lists share a page.
    /// </summary>
    private readonly string _id = $"projects-{Guid.NewGuid():N}";
    private ElementReference _list;
    private IJSObjectReference? _module;
    private bool _disposed;
    private string _folderName = string.Empty;
    /// <summary>
    /// _revealed holds the id last reported as scrolled into view and _revealing holds the one
    /// whose reveal call is still pending; together they stop a reveal for the same row from being
    /// repeated across renders.
    /// </summary>
    private string? _revealed;
    private string? _revealing;
    /// <summary>
    /// This is the project id where Shift range selection starts. It is stored as an id and turned
    /// back into an index through Lines.ProjectAt.
    /// </summary>
    private string? _anchor;
    /// <summary>
    /// This records the project a single press already opened, so the double press that follows
    /// does not open it a second time.
    /// </summary>
    private string? _openedByPress;
    private bool _creating;
    private string? _folderError;
    /// <summary>
    /// This is the index into Lines of the focused line, or -1 when no line is focused.
    /// </summary>
    private int _at = -1;

    [Inject] private IJSRuntime Scripts { get; set; } = default!;
    [Inject] private Jalronor.Sdk.Ui.Keyboard Keyboard { get; set; } = default!;
    [Inject] private TimeProvider Clock { get; set; } = default!;
    [Inject] private IStringLocalizer<ProjectList> Text { get; set; } = default!;

    [Parameter, EditorRequired] public required string Label { get; set; }

    [Parameter, EditorRequired]
    public required ProjectListLines Lines { get; set; }

    [Parameter] public ProjectListSelection Selected { get; set; }
    [Parameter] public EventCallback<ProjectListSelection> SelectedChanged { get; set; }

    [Parameter] public IReadOnlySet<string> SelectedProjects { get; set; } = NoneSelected;
    [Parameter] public EventCallback<IReadOnlySet<string>> SelectedProjectsChanged { get; set; }
    [Parameter] public EventCallback<IReadOnlySet<string>> CollapsedChanged { get; set; }
    [Parameter] public string? BusyProject { get; set; }
    [Parameter] public string? BusyText { get; set; }
    [Parameter] public bool BusyInBrowser { get; set; }
    [Parameter] public string? BusyBrowserProvider { get; set; }
    [Parameter] public EventCallback<ProjectEntry> OnCancelBusy { get; set; }
    [Parameter] public EventCallback<ProjectEntry> OnOpen { get; set; }
    [Parameter] public EventCallback<ProjectMenuRequest> OnMore { get; set; }
    [Parameter] public EventCallback<ProjectMenuRequest> OnContextMenu { get; set; }
    [Parameter] public EventCallback<ProjectFolderCreation> OnCreateFolder { get; set; }

    public ElementReference Element => _list;

    /// <summary>
    /// _laid and _asked hold the Lines instance and Selected value that _at was last resolved from.
    /// </summary>
    private ProjectListLines? _laid;
    private ProjectListSelection? _asked;

    public Task CreateFolderAsync()
    {
        // Without a handler nothing could receive the new folder, so naming mode never starts.
        if (!OnCreateFolder.HasDelegate) return Task.CompletedTask;
        _creating = true;
        _folderName = string.Empty;
        _folderError = null;
        return InvokeAsync(StateHasChanged);
    }

    public ValueTask FocusAsync() => _list.FocusAsync();

    public async ValueTask DisposeAsync()
    {
        // The timer is disposed first so that no further name check is scheduled once teardown
        // begins.
        _naming?.Dispose();
        _naming = null;
        _disposed = true;
        await Jalronor.Sdk.Ui.ScriptModules.LetGoAsync(_module, "release", _list);
    }

    protected override void OnParametersSet()
    {
        // Lines is compared by reference. If the parent passes the same instance and the same
        // Selected, _at stays as it is, so a focus move made locally in FocusOnAsync survives
        // re-renders that the parent has not yet answered.
        if (ReferenceEquals(Lines, _laid) && Equals(Selected, _asked)) return;
        _laid = Lines;
        _asked = Selected;
        _at = Lines.ResolvedAt(Selected);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // A JSException is swallowed only after disposal, when script calls racing the
            // teardown are expected; otherwise it propagates.
            await KeepAndRevealAsync(firstRender);
        }
        catch (JSException) when (_disposed)
        {
        }
    }

    private async Task KeepAndRevealAsync(bool first)
    {
        if (first)
        {
            IJSObjectReference? module = await Scripts.InvokeAsync<IJSObjectReference>("import", TheModule);
            // The import can finish after DisposeAsync has already run with _module still null, so
            // the module is released here instead.
            if (_disposed)
            {
                await Jalronor.Sdk.Ui.ScriptModules.LetGoAsync(module, null);
                return;
            }
            _module = module;
            await _module!.InvokeVoidAsync("keep", _list);
        }

        var active = ActiveId;
        // The method skips when there is no module or no focused line, and also when this id is
        // already revealed or its reveal is still pending. Otherwise renders during the await
        // would start a second reveal.
        if (_module is null || active is null || active == _revealed || active == _revealing) return;
        _revealing = active;
        try
        {
            // Only a true result marks the id as revealed, so a false result is retried on the
            // next render.
            if (await _module!.InvokeAsync<bool>("reveal", _list, active, _at, Lines.Count))
                _revealed = active;
        }
        finally
        {
            // If a later render began revealing a different id during the await, _revealing now
            // holds that id and is left alone.
            if (_revealing == active) _revealing = null;
        }
    }

    private RenderFragment RowOf(ProjectLine line) => builder => DrawRow(builder, line);

    private ProjectLine? SelectedLine => _at < 0 ? null : Lines[_at];
    private string? ActiveId => SelectedLine is { } s ? IdOf(s) : null;
    private bool SelectsSeveral => SelectedProjectsChanged.HasDelegate;
    private bool HasSeveral => SelectsSeveral && SelectedProjects.Count > 0;
    private RenderFragment AllRows => DrawAllRows;
    private void DrawAllRows(RenderTreeBuilder builder)
    {
        foreach (var line in Lines.All) DrawRow(builder, line);
    }

    private void DrawRow(RenderTreeBuilder builder, ProjectLine line)
    {
        builder.OpenComponent<ProjectListRow>(0);
        // Keying by line.Key lets the renderer match each row component to its line when lines are
        // inserted, removed or reordered.
        builder.SetKey(line.Key);
        builder.AddComponentParameter(1, nameof(ProjectListRow.Owner), this);
        builder.AddComponentParameter(2, nameof(ProjectListRow.Line), line);
        builder.AddComponentParameter(3, nameof(ProjectListRow.Selected), IsSelected(line));
        builder.AddComponentParameter(4, nameof(ProjectListRow.ListId), _id);
        // Only the busy row receives the busy text and browser details; every other row gets null
        // or false.
        var busy = IsBusy(line);
        builder.AddComponentParameter(5, nameof(ProjectListRow.Busy), busy);
        builder.AddComponentParameter(6, nameof(ProjectListRow.BusyText), busy ? BusyText : null);
        builder.AddComponentParameter(7, nameof(ProjectListRow.BusyInBrowser), busy && BusyInBrowser);
        builder.AddComponentParameter(8, nameof(ProjectListRow.BusyBrowserProvider), busy ? BusyBrowserProvider : null);
        builder.CloseComponent();
    }

    /// <summary>
    /// Folder lines have no Project, so they are never busy.
    /// </summary>
    private bool IsBusy(ProjectLine line) => BusyProject is { } and var id
        && line.Project is { } project
        && string.Equals(project.Id, id, StringComparison.Ordinal);
    private string IdOf(ProjectLine line) => _id + "-" + line.Id;

    /// <summary>
    /// For a favorite line whose project sits in a folder, this returns a copy whose Detail is
    /// localized text combining the folder and the original detail. Any other line's project is
    /// returned as it is.
    /// </summary>
    private ProjectEntry Drawn(ProjectLine line, ProjectEntry project)
        => !line.AmongFavorites || project.Folder is not { } folder
            ? project
            : project with { Detail = Text["ProjectList_FavoriteInFolder", folder, project.Detail] };

    /// <summary>
    /// With a non-empty multi-selection, project rows follow the set and folder rows are never
    /// selected. An empty set makes HasSeveral false, so only the focused index counts.
    /// </summary>
    private bool IsSelected(ProjectLine line) => line switch
    {
        { Project: { } project } when HasSeveral => SelectedProjects.Contains(project.Id),
        { Folder: not null } when HasSeveral => false,
        _ => line.Index == _at,
    };

    /// <summary>
    /// This yields the projects that actions apply to: the multi-selection, or else the focused
    /// line's project alone, or an empty list.
    /// </summary>
    private IReadOnlyList<ProjectEntry> Chosen()
        => HasSeveral
            ? Lines.ProjectsAmong(SelectedProjects)
            : SelectedLine?.Project is { } project ? [project] : [];

    private Task FocusOnAsync(ProjectLine line)
    {
        // _at changes at once so the row renders as focused before the parent answers. A line with
        // a null Selection moves focus without reporting anything.
        _at = line.Index;
        return line.Selection is { } value ? SelectedChanged.InvokeAsync(value) : Task.CompletedTask;
    }

    private async Task SelectAloneAsync(ProjectLine line)
    {
        _anchor = line.Project?.Id;
        await FocusOnAsync(line);
        // A folder line clears the anchor and reports an empty set; a project line reports a
        // one-element set.
        await TellProjectsAsync(new HashSet<string>(line.Project is { } p ? [p.Id] : [], StringComparer.Ordinal));
    }

    private async Task PressAsync(ProjectLine line, MouseEventArgs press)
    {
        // Detail is the click count, so 0 or 1 counts as a first press and clears any earlier
        // pairing.
        var first = press.Detail <= 1;
        if (first) _openedByPress = null;
        switch (line.Project)
        {
            // Shift spans from the anchor and the toggle modifier flips one project. Both need a
            // project line and a bound multi-select handler, and neither opens anything.
            case { } when press is { ShiftKey: true } && SelectsSeveral:
                await SpanToAsync(line);
                return;
            case { } when SelectsSeveral && Keyboard.Toggles(press):
                await ToggleAsync(line);
                return;
        }

        await SelectAloneAsync(line);
        // A plain first press opens the project at once unless it is busy, and records its id for
        // DoublePressAsync.
        if (first && line.Project is { } project && !IsBusy(line))
        {
            _openedByPress = project.Id;
            await OnOpen.InvokeAsync(project);
        }
    }

    private Task DoublePressAsync(ProjectLine line, ProjectEntry project)
    {
        // Example: a first press opens A and records A, so a double press on A then does nothing.
        // A double press on B, which is not the recorded id, opens B. The record is cleared in
        // either case.
        var paired = string.Equals(_openedByPress, project.Id, StringComparison.Ordinal);
        _openedByPress = null;
        return paired || IsBusy(line) ? Task.CompletedTask : OnOpen.InvokeAsync(project);
    }

    private async Task ToggleAsync(ProjectLine line)
    {
        // With no multi-selection yet, the set starts from the focused project. Example: with A
        // focused, a toggle press on B gives {A, B}, and a second toggle press on A then gives
        // {B}.
        var chosen = HasSeveral
            ? new HashSet<string>(SelectedProjects, StringComparer.Ordinal)
            : new HashSet<string>(SelectedLine?.Project is { } current ? [current.Id] : [], StringComparer.Ordinal);
        var id = line.Project!.Id;
        if (!chosen.Remove(id)) chosen.Add(id);
        _anchor = id;
        await FocusOnAsync(line);
        await TellProjectsAsync(chosen);
    }

    private async Task SpanToAsync(ProjectLine line)
    {
        // A negative result means the anchor id is null or no longer found. The anchor then falls
        // back to the focused project line, or else the pressed line, and is stored again as an
        // id.
        var anchor = Lines.ProjectAt(_anchor);
        if (anchor < 0)
        {
            anchor = SelectedLine is { Project: not null } state ? state.Index : line.Index;
            _anchor = Lines[anchor].Project?.Id;
        }
        // The anchor and target indices are passed unordered, so the target may lie above or below
        // the anchor.
        var span = Lines.ProjectsBetween(anchor, line.Index);
        await FocusOnAsync(line);
        await TellProjectsAsync(span);
    }

    /// <summary>
    /// Nothing is raised when multi-select is not bound or when the new set equals the current one,
    /// so repeated presses cause no redundant events.
    /// </summary>
    private Task TellProjectsAsync(IReadOnlySet<string> projects)
        => !SelectsSeveral || SelectedProjects.SetEquals(projects)
            ? Task.CompletedTask
            : SelectedProjectsChanged.InvokeAsync(projects);

    private async Task<IReadOnlyList<ProjectEntry>> SelectForTheMenuAsync(ProjectLine line)
    {
        // Opening a menu on a project that is already in the multi-selection keeps the whole
        // selection. Any other line replaces the selection with itself, and a folder line yields
        // no projects.
        if (line.Project is { } project && HasSeveral && SelectedProjects.Contains(project.Id))
        {
            await FocusOnAsync(line);
            return Chosen();
        }

        await SelectAloneAsync(line);
        return line.Project is not { } unselected ? [] : [unselected];
    }

    private ITimer? _naming;

    private void NameFolder(string written)
    {
        _folderName = written;
        _naming?.Dispose();
        // Each keystroke restarts a one-shot timer, so the check runs only after typing pauses for
        // NameDialog.DefaultInterval. The callback arrives off the renderer, so it goes through
        // InvokeAsync.
        _naming = Clock.CreateTimer(
            _ => InvokeAsync(HoldTheNameToTheRules),
            null, NameDialog.DefaultInterval, Timeout.InfiniteTimeSpan);
    }

    private void HoldTheNameToTheRules()
    {
        // The timer may fire after naming has ended. A blank name shows no error while typing;
        // pressing Enter reports it through RefusalOf.
        if (!_creating) return;
        _folderError = _folderName!.Trim().Length == 0 ? null : RefusalOf(_folderName);
        StateHasChanged();
    }

    private string? RefusalOf(string written)
    {
        // Parse error codes map to localized messages, and any unlisted code falls back to the
        // "required" message. A name that parses is still refused when a folder line with that
        // name exists.
        if (!ProjectFolderName.TryParse(written, out var folder, out var error))
            return (error.Code switch
            {
                ProjectFolderName.TooLong => Text["ProjectList_FolderTooLong", ProjectFolderName.Limit].Value,
                ProjectFolderName.HasSlash => Text["ProjectList_FolderHasSlash"].Value,
                _ => Text["ProjectList_FolderRequired"].Value,
            });
        return IsTaken(folder!.Value) ? Text["ProjectList_FolderTaken"].Value : null;
    }

    private bool IsTaken(string name) => Lines.IndexOf(ProjectListSelection.OfFolder(name)) >= 0;

    private async Task PressInTheNameAsync(KeyboardEventArgs key)
    {
        switch (key.Key)
        {
            // Chosen is captured before StopNaming, so the new folder receives the projects
            // selected at the moment Enter is pressed. Focus then returns to the list.
            case "Enter" when ProjectFolderName.TryParse(_folderName, out var folder, out _) && !IsTaken(folder!.Value):
                var included = Chosen();
                StopNaming();
                await OnCreateFolder.InvokeAsync(new ProjectFolderCreation
                {
                    Name = folder!.Value,
                    Projects = included,
                });
                await FocusAsync();
                break;
            case "Enter":
                // An invalid or taken name shows its error at once instead of waiting for the
                // timer.
                _folderError = RefusalOf(_folderName);
                break;
            case "Escape":
                StopNaming();
                await FocusAsync();
                break;
        }
    }

    private void StopNaming()
    {
        _creating = false;
        _naming?.Dispose();
        _naming = null;
    }

    private Task ToggleAsync(string name) => Collapse(name, !Lines.Collapsed.Contains(name));

    private Task Collapse(string name, bool closed)
    {
        if (Lines.Collapsed.Contains(name) == closed) return Task.CompletedTask;
        // The reported set compares names ignoring case and is sent only when the folder's state
        // actually changes.
        var collapsed = new HashSet<string>(Lines.Collapsed, StringComparer.OrdinalIgnoreCase);
        if (closed) collapsed.Add(name);
        else collapsed.Remove(name);
        return CollapsedChanged.InvokeAsync(collapsed);
    }

    private async Task AskForTheMenuAsync(ProjectLine line, PopupOrigin origin)
    {
        var selected = await SelectForTheMenuAsync(line);
        // The context-menu request also carries the folder name for folder lines. The "more"
        // request below omits it and anchors beside the row's "-more" element.
        await OnContextMenu.InvokeAsync(new ProjectMenuRequest
        {
            Project = line.Project,
            Projects = selected,
            Folder = line.Folder?.Name,
            Origin = origin,
        });
    }

    private async Task AskForMoreAsync(ProjectLine line)
    {
        var selected = await SelectForTheMenuAsync(line);
        await OnMore.InvokeAsync(new ProjectMenuRequest
        {
            Project = line.Project,
            Projects = selected,
            Origin = PopupOrigin.Beside(IdOf(line) + "-more"),
        });
    }

    private async Task PressAsync(KeyboardEventArgs key)
    {
        var selected = SelectedLine;
        switch (key)
        {
            // Every branch requires a focused line, so keys do nothing while nothing is focused.
            // Shift+F10 or the ContextMenu key opens the menu beside the focused row. Enter
            // toggles a folder or opens a project, ArrowRight expands a folder and ArrowLeft
            // collapses it.
            case { } when key is { Key: "F10", ShiftKey: true } or { Key: "ContextMenu" } && selected is not null:
                await AskForTheMenuAsync(selected, PopupOrigin.Beside(IdOf(selected)));
                break;
            case { } when selected is not null && key.Key == "Enter" && selected.Folder is { } folder:
                await ToggleAsync(folder.Name);
                break;
            case { } when selected is not null && key.Key == "Enter" && selected.Project is { } project:
                await OnOpen.InvokeAsync(project);
                break;
            case { } when selected is not null && key.Key == "ArrowRight" && selected.Folder is { } closed:
                await Collapse(closed.Name, closed: false);
                break;
            case { } when selected is not null && key.Key == "ArrowLeft" && selected.Folder is { } open:
                await Collapse(open.Name, closed: true);
                break;
            case { } when selected is not null:
                await MoveAsync(key, selected);
                break;
        }
    }

    private Task MoveAsync(KeyboardEventArgs key, ProjectLine selected)
    {
        var delta = key.Key switch
        {
            "ArrowDown" => 1,
            "ArrowUp" => -1,
            _ => 0,
        };
        // Shift with an arrow key steps to the nearest project line in that direction and spans to
        // it from the anchor; a negative result means there is none.
        if (delta is not 0 && key.ShiftKey && SelectsSeveral)
        {
            var adjacent = Lines.StepToProject(selected.Index, delta);
            return adjacent < 0 ? Task.CompletedTask : SpanToAsync(Lines[adjacent]);
        }

        // Example: ArrowDown on index 3 asks Lines.Step(3, 1). Home and End jump to Lines.First
        // and Lines.Last, and any other key gives null and does nothing.
        var next = key.Key switch
        {
            "ArrowDown" or "ArrowUp" => Lines.Step(selected.Index, delta),
            "Home" => Lines.First,
            "End" => Lines.Last,
            _ => (int?)null,
        };
        return next is { } at ? SelectAloneAsync(Lines[at]) : Task.CompletedTask;
    }
}
