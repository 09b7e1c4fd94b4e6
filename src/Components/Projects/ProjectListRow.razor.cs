using Jalronor.Sdk.Desktop.Projects;
using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>One row of the open-project list. The drawing itself comes from
/// <see cref="ProjectList" />; this row only decides whether it needs redrawing.</summary>
internal sealed class ProjectListRow : ComponentBase
{
    /// <summary>
    /// Stays false until the first OnParametersSet, so a fresh row always draws once.
    /// </summary>
    private bool _drawn;
    private ProjectLine? _line;
    private bool _selected;
    private bool _busy;
    private string? _busyText;
    private bool _busyInBrowser;
    private string? _busyBrowserProvider;
    private string? _listId;
    private bool _changed;

    /// <summary>The list that owns this row and draws it.</summary>
    [Parameter, EditorRequired]
    public required ProjectList Owner { get; set; }

    /// <summary>The line to draw. Compared against the previous one to tell whether
    /// this row's output changed; see <see cref="OnParametersSet"/>.</summary>
    [Parameter, EditorRequired]
    public required ProjectLine Line { get; set; }

    [Parameter]
    public bool Selected { get; set; }

    [Parameter]
    public bool Busy { get; set; }

    /// <summary>The displayed text while a row waits.</summary>
    [Parameter]
    public string? BusyText { get; set; }

    /// <summary>Whether a browser sign-in is the wait.</summary>
    [Parameter]
    public bool BusyInBrowser { get; set; }

    /// <summary>Which provider the browser sign-in is for, when
    /// <see cref="BusyInBrowser"/> is true.</summary>
    [Parameter]
    public string? BusyBrowserProvider { get; set; }

    /// <summary>The id of the list this row belongs to.</summary>
    [Parameter, EditorRequired]
    public required string ListId { get; set; }

    /// <summary>Remembers the last parameters, <c>_drawn</c> telling a row's first
    /// draw apart, which always counts as a change.</summary>
    protected override void OnParametersSet()
    {
        // A row is redrawn when any remembered value differs; Line.Equals decides equality for the
        // line, so a line type without value equality makes every new instance count as a change.
        // The first draw counts as changed because _drawn starts false.
        _changed = !_drawn
            || !Line.Equals(_line)
            || Selected != _selected
            || Busy != _busy
            || BusyText != _busyText
            || BusyInBrowser != _busyInBrowser
            || BusyBrowserProvider != _busyBrowserProvider
            || ListId != _listId;
        // Store the current values after comparing, so the next parameter set is compared against
        // what this draw used.
        _drawn = true;
        _line = Line;
        _selected = Selected;
        _busy = Busy;
        _busyText = BusyText;
        _busyInBrowser = BusyInBrowser;
        _busyBrowserProvider = BusyBrowserProvider;
        _listId = ListId;
    }

    /// <summary>Redraws only when a parameter changed.</summary>
    protected override bool ShouldRender() => _changed;

    /// <summary>
    /// Only Line, Selected and Busy reach the drawing; the other parameters still force a redraw
    /// when they change.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        => builder.AddContent(0, Owner.Drawing(Line, Selected, Busy));
}
