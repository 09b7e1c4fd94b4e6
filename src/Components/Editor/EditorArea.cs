using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.Sessions;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>A workspace of editor tabs and panels, possibly a couple of tabs and panels side by side.</summary>
public sealed class EditorArea<TTab> : ComponentBase, IAsyncDisposable, IHandleEvent where TTab : class, IEditorTab
{
    #region  details  

    /// <summary>This is the least width of one editor group, side by side.</summary>
    public const int LeastGroupWidth = 320;
    /// <summary>This is the least height of one editor group, one above the other.</summary>
    public const int LeastGroupHeight = 160;
    /// <summary>This module helps with the dragging.</summary>
    internal const string TheModule
        = "./_content/Jalronor.Sdk.Desktop.Ui/Components/Editor/EditorArea.razor.js";
    /// <summary>This is the CSS variable for the size of the first editor group.</summary>
    private const string GroupSize = "--editor-group-size";
    /// <summary>This means one can drop the tab at the end of the other tabs.</summary>
    private const string TabsZone = "tabs";
    /// <summary>This means one can drop the tab before or after another one.</summary>
    private const string GroupZone = "group";
    /// <summary>This means dropping the tab at its right will split the editor.</summary>
    private const string RightZone = "right";
    /// <summary>This means dropping the tab at its down will split the editor.</summary>
    private const string DownZone = "down";
    /// <summary>This is the width to use before the area measures one.</summary>
    private const int UnmeasuredWidth = 1200;
    /// <summary>This is the height to use before the area measures one.</summary>
    private const int UnmeasuredHeight = 700;

    /// <summary>This counts the editor areas, to give each one its own id.</summary>
    private static int _areas;

    /// <summary>This is the unique id, to make ids for the nested tabs.</summary>
    private readonly string _id;
    /// <summary>This is one tab bar per editor group.</summary>
    private readonly Dictionary<int, EditorTabs> _tabs = new();

    /// <summary>This is one live value per editor group.</summary>
    private readonly Dictionary<int, ObservedState<RowView>> _rows = new();
    /// <summary>This is one live value per drop marker.</summary>
    private readonly Dictionary<int, ObservedState<string?>> _drops = new();
    /// <summary>This is one live value per panel, in some editor group.</summary>
    private readonly Dictionary<(int Group, int Panel), ObservedState<PanelView>> _panels = new();
    /// <summary>This has the live values of each editor group, in their new tabs order.</summary>
    private readonly Dictionary<int, List<ObservedState<PanelView>>> _panelsOfGroups = new();

    /// <summary>This is one glyph per kind of tab, to draw before its labels.</summary>
    private readonly Dictionary<string, RenderFragment> _glyphs
        = new(StringComparer.Ordinal);
    /// <summary>This builds the shape of the groups, again each time.</summary>
    private readonly System.Text.StringBuilder _layoutNow = new();
    /// <summary>This draws one editor group.</summary>
    private RenderFragment<RowView>? _rowContent;
    /// <summary>This draws one panel.</summary>
    private RenderFragment<PanelView>? _panelContent;
    /// <summary>This draws one drop marker.</summary>
    private RenderFragment<string?>? _dropContent;

    /// <summary>This is the shape of the groups, to tell one difference from some other.</summary>
    private string? _layout;

    /// <summary>This is the workspace the area last listened to.</summary>
    private EditorWorkspace<TTab>? _listened;
    /// <summary>This is the area, as an html element.</summary>
    private ElementReference _element;
    /// <summary>This is the javascript helper, once it is imported.</summary>
    private IJSObjectReference? _module;
    /// <summary>This lets the helper call this one back.</summary>
    private DotNetObjectReference<EditorArea<TTab>>? _self;
    /// <summary>This is the tab which is dragged right now, if any.</summary>
    private Drag? _drag;
    /// <summary>This is the length of the area, along its groups, when it is measured.</summary>
    private int? _length;
    /// <summary>
    /// This is the id of the editor group whose tab has to own the focus, from now on, if any.
    /// </summary>
    private int? _focusOn;
    /// <summary>This is badly timed feedback to say out loud.</summary>
    private string? _announced;
    /// <summary>This tells which piece of text <see cref="_announced"/> is.</summary>
    private string? _announcedKey;
    /// <summary>This has the new place of the moved tab, counted from one.</summary>
    private int? _announcedAt;
    /// <summary>This has the number of tabs of the group of the moved tab.</summary>
    private int? _announcedCount;
    /// <summary>This completes once the area rendered without its feedback.</summary>
    private TaskCompletionSource? _drawnSilent;

    /// <summary>This is true while a close waits for whoever decides it, to leave without it.</summary>
    private bool _asking;

    /// <summary>This is true once the area has been disposed.</summary>
    private bool _disposed;
    /// <summary>This is true while the area is drawing.</summary>
    private bool _refreshing;
    /// <summary>This is true whenever the workspace changes while the area is drawing.</summary>
    private bool _refreshAgain;
    /// <summary>This is the thread the area draws on.</summary>
    private RendererThread _renderer = null!;
    #endregion

    #region  instantiate  

    /// <summary>This creates a brand new editor area.</summary>
    public EditorArea()
    {
        _id = string.Create(
            CultureInfo.InvariantCulture, $"editor-area-{Interlocked.Increment(ref _areas)}"
        );
        MakeTheRegions();
    }
    #endregion

    #region  parameters  

    /// <summary>This has the workspace to show.</summary>
    /// <remarks><para>
    /// Never change another member of an editor tab once the area drew it.
    /// </para></remarks>
    [Parameter, EditorRequired]
    public required EditorWorkspace<TTab> Workspace { get; set; }
    /// <summary>This draws the content of each tab.</summary>
    /// <remarks><para>
    /// The area draws the hidden tabs of each editor group too, as one panel per tab.
    /// </para></remarks>
    [Parameter, EditorRequired]
    public required RenderFragment<EditorPanel<TTab>> Panel { get; set; }
    /// <summary>This fires once closing the last tab leaves the workspace empty.</summary>
    [Parameter] public EventCallback OnEmptied { get; set; }
    /// <summary>
    /// This asks whether the tabs of a close request may go, before the request closes any of
    /// them.
    /// </summary>
    /// <remarks><para>
    /// It says true once they may, or false when they have to stay. It gets the tabs in their
    /// order in the group.
    /// </para></remarks>
    [Parameter] public Func<IReadOnlyList<TTab>, Task<bool>>? CanClose { get; set; }
    /// <summary>This tells whether the middle button of the mouse closes an editor tab.</summary>
    [Parameter] public bool CloseOnMiddleButton { get; set; }
    /// <summary>This draws something before the label of an editor tab.</summary>
    [Parameter] public Func<TTab, RenderFragment>? Before { get; set; }
    /// <summary>
    /// This gives the lines of breadcrumbs of an editor tab, to show in the popup of its column.
    /// </summary>
    [Parameter] public Func<TTab, IReadOnlyList<PopupCell>>? TabLines { get; set; }
    /// <summary>This fires once someone picks a line of breadcrumbs of an editor tab.</summary>
    [Parameter] public EventCallback<(TTab Tab, string Line)> OnTabLine { get; set; }
    #endregion

    #region  magic  

    /// <summary>This loads the javascript helper.</summary>
    [Inject] private IJSRuntime Script { get; set; } = null!;
    /// <summary>This has the keyboard.</summary>
    [Inject] private Keyboard Keys { get; set; } = null!;
    /// <summary>This makes any local strings in the <i>localized</i> folder.</summary>
    [Inject] private IStringLocalizerFactory Localizers { get; set; } = null!;
    /// <summary>This helps to localize this area.</summary>
    private IStringLocalizer Text { get; set; } = null!;
    #endregion

    #region  value  

    /// <summary>This tells which class the area has, when its groups are side by side.</summary>
    private string OrientationClass
        => Workspace.Orientation == EditorSplitOrientation.SideBySide
            ? "editor-area-vertical"
            : "editor-area-horizontal";

    /// <summary>This has the length of the area, along its groups.</summary>
    private int Length => _length ?? (Workspace.Orientation == EditorSplitOrientation.SideBySide
        ? UnmeasuredWidth
        : UnmeasuredHeight);

    /// <summary>This is the least size one can give one editor group.</summary>
    private int LeastGroup => Workspace.Orientation == EditorSplitOrientation.SideBySide
        ? LeastGroupWidth
        : LeastGroupHeight;

    /// <summary>This has the limits of the size of the first editor group.</summary>
    private SplitterLimits Limits
    {
        get
        {
            var least = LeastGroup;
            // When the area is shorter than two least groups, no size can satisfy both minimums,
            // so the split is held at half. For example, a length of 500 with a least of 320 gives
            // 250 for minimum, maximum and default.
            if (Length < 2 * least)
            {
                var half = Pixels(EditorWorkspace<TTab>.DefaultSplit);
                return new SplitterLimits() {
                    Minimum = half, Maximum = half, Default = half
                };
            }
            // Each group gets at least 20% of the length and the least group size. For example,
            // 1200 side by side gives a minimum of max(240, 320) = 320 and a maximum of min(960,
            // 880) = 880.
            return new SplitterLimits() {
                Minimum = Math.Max(Pixels(EditorWorkspace<TTab>.MinimumSplit), least),
                Maximum = Math.Min(Pixels(EditorWorkspace<TTab>.MaximumSplit), Length - least),
                Default = Pixels(EditorWorkspace<TTab>.DefaultSplit)
            };
        }
    }

    /// <summary>This has the size of the first editor group.</summary>
    private int FirstGroupSize => Limits.Clamp(Pixels(Workspace.SplitFraction));

    /// <summary>This has the size of the first editor group, as css.</summary>
    private string FirstGroupStyle
        => string.Create(CultureInfo.InvariantCulture, $"{GroupSize}: {Math.Round((_length is null or 0 ? Workspace.SplitFraction : (double) FirstGroupSize / Length) * 100.0, 2)}%");
    #endregion

    #region  focus  

    /// <summary>This asks for the focus the next time the tab of the focused group draws.</summary>
    public void FocusTheSelectedTab()
    {
        _focusOn = Workspace.Focused.Id;
        StateHasChanged();
    }
    #endregion

    #region  drag  

    /// <summary>This fires once a tab starts to move over a place.</summary>
    [JSInvokable]
    public Task DragOverAsync(int fromGroup, int fromIndex, string zone, int index)
    {
        // Only the first call of a drag looks up the tab; the bounds checks drop stray indexes
        // sent by the script.
        if (_drag is null)
        {
            if (fromGroup < 0 || fromGroup >= Workspace.Groups.Count) { return Task.CompletedTask; }
            var by = Workspace.Groups[fromGroup];
            if (fromIndex < 0 || fromIndex >= by.Tabs.Count) { return Task.CompletedTask; }
            // The drag records the group id and the tab key, not their indexes, so a later change
            // to the groups cannot point the drop at the wrong tab.
            _drag = new Drag() { Group = by.Id, Key = by.Tabs[fromIndex].Key };
        }
        _drag = _drag with { Zone = zone, Index = index };
        Refresh();
        return Task.CompletedTask;
    }

    /// <summary>This fires once the tab is dropped on the place it is over.</summary>
    [JSInvokable]
    public Task DropAsync()
    {
        var drag = _drag;
        if (drag is null) { return Task.CompletedTask; }
        _drag = null;
        // The group is looked up again by its id, because the groups can change between the drag
        // starting and the drop.
        var at = IndexOfGroup(drag.Group);
        if (at < 0)
        {
            // The area changed to something else, while the tab was moving.
            Refresh();
            return Task.CompletedTask;
        }
        Workspace.Focus(at);
        switch (drag.Zone)
        {
        case TabsZone:
            Workspace.Move(drag.Key, drag.Index);
            Announce(drag.Key);
            break;
        case GroupZone:
            // A negative index means the tab was dropped on the group as a whole and goes to the
            // other group at its default place; an index of zero or more places it at that
            // position.
            if (drag.Index >= 0 && Workspace.IsSplit)
            {
                // Here there are exactly two groups, so the other group's index is 1 minus this
                // one.
                var to = 1 - at;
                Workspace.MoveToOtherGroup(
                    drag.Key, Workspace.Groups[to].IndexOfPlace(drag.Key, drag.Index)
                );
                Announce(drag.Key);
            }
            else { Workspace.MoveToOtherGroup(drag.Key); }
            break;
        case RightZone: Workspace.SplitRight(drag.Key); break;
        case DownZone: Workspace.SplitDown(drag.Key); break;
        }
        // The drop can add, remove or reorder groups, so the group to focus is taken from the
        // workspace after the move.
        _focusOn = Workspace.Focused.Id;
        Refresh();
        return Task.CompletedTask;
    }

    /// <summary>This fires once the tab stops to move, without a place to go.</summary>
    [JSInvokable]
    public void CancelDrag()
    {
        if (_drag is null) { return; }
        _drag = null;
        Refresh();
    }
    #endregion

    #region  disposables  

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // This is set first so that Refresh, the script-call guards and the close continuations
        // all stop once disposal has begun.
        _disposed = true;
        Listen(null);
        // Releases any SayAsync that is still waiting for a silent render, because no further
        // render will come.
        _drawnSilent?.TrySetResult();
        await ScriptModules.LetGoAsync(_module, "release", _element);
        _self?.Dispose();
    }
    #endregion

    #region  lifecycle  

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        _renderer = new RendererThread();
        var self = typeof(EditorArea<>);
        Text = Localizers.Create($"{self.Namespace}.EditorArea", self.Assembly.GetName().Name!);
    }

    /// <inheritdoc />
    async Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg)
    {
        // Refresh runs after each event handler, in place of the full render the base class would
        // do, so a handler that leaves the shape as it is only updates the observed regions.
        await callback.InvokeAsync(arg);
        Refresh();
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        Listen(Workspace);
        _layout = LayoutNow();
        Publish();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The task is taken and cleared before it completes, so a SayAsync that starts again at
        // once gets a fresh one.
        var drawnSilent = _drawnSilent;
        if (drawnSilent is not null) { _drawnSilent = null; drawnSilent.TrySetResult(); }
        if (firstRender)
        {
            _self = DotNetObjectReference.Create(this);
            var module = await Script.InvokeAsync<IJSObjectReference>(
                "import", TheModule
            );
            // If the area was disposed while the import was pending, the module is released here,
            // because DisposeAsync saw no module to let go of.
            if (_disposed) { await ScriptModules.LetGoAsync(module); return; }
            _module = module;
            if (_module is not null)
            {
                try { await _module.InvokeVoidAsync("listen", _element, _self, Keys.IsMac); }
                catch (JSException) when (_disposed) { return; }
            }
        }
        if (_focusOn is { } focusOn)
        {
            // The request is cleared before the first await, so a render during that await will
            // not focus the tab a second time.
            _focusOn = null;
            var at = IndexOfGroup(focusOn);
            if (at >= 0)
            {
                Workspace.Focus(at);
                var group = Workspace.Groups[at];
                // The tab bar reference is captured when the row renders, so it can be missing for
                // a group that has not drawn yet.
                if (group.Selected is { } selected && _tabs.TryGetValue(group.Id, out var tabs))
                { await tabs.FocusAsync(selected); }
            }
        }
    }
    #endregion

    #region  workspace  

    /// <summary>This makes the area follow its workspace.</summary>
    private void Listen(EditorWorkspace<TTab>? workspace)
    {
        // Listening to the same workspace again is skipped, so the handler is never attached
        // twice.
        if (workspace == _listened) { return; }
        if (_listened is not null) { _listened.Changed -= DrawAgain; }
        _listened = workspace;
        if (workspace is not null) { workspace.Changed += DrawAgain; }
    }

    /// <summary>This fires once the workspace changed.</summary>
    private void DrawAgain(object? sender, EventArgs changed)
    {
        // A change on the thread of the renderer is drawn right away, instead of waiting for
        // another turn.
        if (_renderer.IsCurrent) { Refresh(); return; }
        InvokeAsync(Refresh);
    }
    #endregion

    #region  refresh  

    /// <summary>This draws the part of the area which changed, once drawing it all is possible.</summary>
    private void Refresh()
    {
        if (_disposed) { return; }
        // A refresh that starts while another is running only sets a flag, and the running loop
        // repeats, so a change raised from inside RefreshOnce is drawn without recursing into it.
        if (_refreshing) { _refreshAgain = true; return; }
        _refreshing = true;
        try
        {
            // The loop runs again for as long as changes keep arriving during a pass, and stops
            // once the area is disposed.
            do { _refreshAgain = false; RefreshOnce(); }
            while (_refreshAgain && !_disposed);
        }
        finally { _refreshing = false; }
    }

    /// <summary>This draws the part of the area which changed.</summary>
    private void RefreshOnce()
    {
        var layout = LayoutNow();
        var changed = !string.Equals(layout, _layout, StringComparison.Ordinal);
        _layout = layout;
        Publish();
        // Publish has already pushed the new row, drop and panel values into their regions, so a
        // full render is only needed when the shape of the groups changed or a tab has to take the
        // focus.
        if (!changed && _focusOn is null) { return; }
        StateHasChanged();
    }

    /// <summary>This builds the shape of the groups right now.</summary>
    private string LayoutNow()
    {
        // The shape covers orientation, whether a drag is active, the split size and limits, and
        // each group's panels in tab order; if two shapes are equal, the outer markup would come
        // out the same.
        var shape = _layoutNow.Clear().Append(Workspace.Orientation)
            .Append('|').Append(_drag is null ? '-' : '+').Append('|');
        if (Workspace.IsSplit)
        {
            var limits = Limits;
            shape.Append(FirstGroupStyle).Append('|').Append(FirstGroupSize)
                .Append(',').Append(limits.Minimum).Append(',').Append(limits.Maximum)
                .Append(',').Append(limits.Default).Append('|');
        }
        foreach (var group in Workspace.Groups)
        {
            shape.Append(group.Id).Append(':');
            foreach (var tab in group.Tabs) { shape.Append(group.PanelOf(tab.Key)).Append(','); }
            shape.Append(';');
        }
        return shape.ToString();
    }

    /// <summary>This puts the live values of the groups onto their measurements.</summary>
    private void Publish()
    {
        // This collects every panel key that is still live, so panels of closed tabs can be
        // dropped afterwards.
        var panels = new HashSet<(int, int)>();
        for (var at = 0; at < Workspace.Groups.Count; at++)
        {
            var group = Workspace.Groups[at];
            StateOf(_rows, group.Id, RowView.None).Set(new RowView() {
                At = at, Group = group.Id, Id = TabsId(group),
                Items = ItemsOf(group), Selected = group.Selected,
                Focused = at == Workspace.FocusedGroup, CanMove = Workspace.IsSplit,
                CloseOnMiddleButton = CloseOnMiddleButton,
                HasLines = TabLines is not null
            });
            StateOf(_drops, group.Id, default(string?)).Set(DropOver(group));
            if (!_panelsOfGroups.TryGetValue(group.Id, out var byGroup))
            {
                byGroup = new List<ObservedState<PanelView>>();
                _panelsOfGroups[group.Id] = byGroup;
            }
            // The list is refilled in the current tab order on each publish, and the render keys
            // on each state, so panels move in the page rather than being rebuilt.
            byGroup.Clear();
            foreach (var tab in group.Tabs)
            {
                var panel = group.PanelOf(tab.Key);
                var id = PanelId(group, panel);
                var value = new PanelView(new EditorPanel<TTab>() {
                    Tab = tab, Group = group.Id, Id = id,
                    Hidden = tab.Key != group.Selected
                }, TabId(group, tab.Key), Panel!);
                // An existing state is updated instead of replaced, so the region that observes it
                // keeps its instance and only redraws when the value differs.
                if (_panels.TryGetValue((group.Id, panel), out var state)) { state.Set(value); }
                else
                {
                    state = new ObservedState<PanelView>(value);
                    _panels[(group.Id, panel)] = state;
                }
                panels.Add((group.Id, panel));
                byGroup.Add(state);
            }
        }
        // Every live panel key was added to the set above, so equal counts mean no stale key is
        // left in the dictionary and the sweep below can be skipped.
        if (panels.Count == _panels.Count) { return; }
        List<(int, int)>? gone = null;
        foreach (var place in _panels.Keys)
        {
            if (!panels.Contains(place)) { (gone ??= new List<(int, int)>()).Add(place); }
        }
        if (gone is not null)
        { foreach (var place in gone) { _panels.Remove(place); } }
    }

    /// <summary>This gets the live value of a thing, or makes one.</summary>
    private static ObservedState<T> StateOf<T>(
        Dictionary<int, ObservedState<T>> states, int key, T empty
    )
    {
        if (!states.TryGetValue(key, out var state))
        {
            state = new ObservedState<T>(empty);
            states[key] = state;
        }
        return state;
    }

    /// <summary>This has the live value of a group's measurements.</summary>
    /// <param name="group">This is the id of the editor group.</param>
    private ObservedState<RowView> RowOf(int group) => StateOf(_rows, group, RowView.None);

    /// <summary>This has the live value of a group's drop marker.</summary>
    /// <param name="group">This is the id of the editor group.</param>
    private ObservedState<string?> DropOf(int group) => StateOf(_drops, group, null);

    /// <summary>This has the panels of a group, in their new tabs order.</summary>
    /// <param name="group">This is the id of the editor group.</param>
    private IReadOnlyList<ObservedState<PanelView>> PanelsOf(int group) => _panelsOfGroups
        .TryGetValue(group, out var byGroup) ? byGroup : new List<ObservedState<PanelView>>();

    /// <summary>
    /// This tells how many pixels a share of place takes, along the area.
    /// </summary>
    /// <param name="share">This is a number between zero and one.</param>
    private int Pixels(double share) => (int) Math.Round(share * Length, MidpointRounding.AwayFromZero);

    /// <summary>This tells where an editor group with some id is, if any.</summary>
    /// <param name="id">This is the id of the editor group.</param>
    private int IndexOfGroup(int id)
    {
        for (var at = 0; at < Workspace.Groups.Count; at++)
        { if (Workspace.Groups[at].Id == id) { return at; } }
        return -1;
    }

    /// <summary>This tells the id of an editor group.</summary>
    /// <param name="group">This is the editor group itself.</param>
    private string GroupId(EditorWorkspaceGroup<TTab> group)
        => string.Create(CultureInfo.InvariantCulture, $"{_id}-group-{group.Id}");

    /// <summary>This tells the id of the tab bar of an editor group.</summary>
    /// <param name="group">This is the editor group itself.</param>
    private string TabsId(EditorWorkspaceGroup<TTab> group) => GroupId(group) + "-tabs";

    /// <summary>This tells the id of a panel, in an editor group.</summary>
    /// <param name="group">This is the editor group itself.</param>
    /// <param name="panel">This is the number of the panel in its group.</param>
    private string PanelId(EditorWorkspaceGroup<TTab> group, int panel)
        => string.Create(CultureInfo.InvariantCulture, $"{GroupId(group)}-panel-{panel}");

    /// <summary>This tells the id of the tab of an editor tab, in an editor group.</summary>
    /// <param name="group">This is the editor group itself.</param>
    /// <param name="key">This is the key of an editor tab.</param>
    private string TabId(EditorWorkspaceGroup<TTab> group, string key)
        => TabsId(group) + "-" + ElementName.Of(key);

    /// <summary>This has the tabs of an editor group's tab bar.</summary>
    /// <param name="group">This is the editor group itself.</param>
    private List<EditorTabItem> ItemsOf(EditorWorkspaceGroup<TTab> group)
    {
        var items = new List<EditorTabItem>(group.Tabs.Count + 1);
        foreach (var tab in group.Tabs) { items.Add(Item(group, tab)); }
        // While a drag is active, the tab bar is drawn in its previewed order, without changing
        // the workspace.
        if (_drag is { } drag)
        {
            switch (drag.Zone)
            {
            case TabsZone when drag.Group == group.Id:
                {
                    if (group.IndexOf(drag.Key) is var at and >= 0)
                    {
                        var moved = items[at];
                        items.RemoveAt(at);
                        // The index is clamped after the removal, so an index past the end puts
                        // the tab last.
                        items.Insert(Math.Clamp(drag.Index, 0, items.Count), moved);
                    }
                    break;
                }
            case GroupZone when drag.Index >= 0:
                {
                    // Only the target group shows the preview; the group the tab comes from keeps
                    // its current tabs.
                    if (drag.Group != group.Id
                        && IndexOfGroup(drag.Group) is var source and >= 0
                    )
                    {
                        var other = Workspace.Groups[source];
                        if (other.IndexOf(drag.Key) is var place and >= 0)
                        {
                            var at = group.PlaceOf(drag.Key, group.IndexOfPlace(drag.Key, drag.Index));
                            var existing = group.IndexOf(drag.Key);
                            // A tab that is already in the target group is reused, and otherwise
                            // its item is built from the source group.
                            var moved = existing >= 0 ? items[existing] : Item(other, other.Tabs[place]);
                            if (existing >= 0) { items.RemoveAt(existing); }
                            items.Insert(at, moved);
                        }
                    }
                    break;
                }
            }
        }
        return items;
    }

    /// <summary>This makes one editor tab of a group.</summary>
    /// <param name="owner">This is the editor group the tab is in.</param>
    /// <param name="tab">This is the editor tab itself.</param>
    private EditorTabItem Item(EditorWorkspaceGroup<TTab> owner, TTab tab)
    {
        var label = tab.Name;
        // The title only says something when it differs from the label.
        var title = label == tab.Title ? null : tab.Title;
        return new() {
            Key = tab.Key, Label = label, SpokenLabel = title, Title = title,
            Before = Before?.Invoke(tab) ?? (tab.Icon is { } name ? GlyphOf(name) : null),
            Controls = PanelId(owner, owner.PanelOf(tab.Key)),
            Modified = tab.Modified
        };
    }
    /// <summary>This has the glyph of a kind of tab, made once so that it stays the same.</summary>
    private RenderFragment GlyphOf(string name)
        => _glyphs.TryGetValue(name, out var found) ? found : _glyphs[name] = Glyph(name);

    /// <summary>This tells the class of the marker a dragged tab will land on, over an editor group.</summary>
    private string? DropOver(EditorWorkspaceGroup<TTab> group) => _drag?.Zone switch {
        GroupZone when _drag.Index < 0 && _drag.Group != group.Id => "editor-area-drop",
        RightZone when _drag.Group == group.Id => "editor-area-drop editor-area-drop-right",
        DownZone when _drag.Group == group.Id => "editor-area-drop editor-area-drop-down",
        _ => null
    };
    #endregion

    #region  commands  

    /// <summary>This gives the focus to the editor group at a place.</summary>
    private void FocusGroup(int at) => Workspace.Focus(at);

    /// <summary>This selects an editor tab, by the group at a place.</summary>
    private void Select(int at, string key)
    {
        Workspace.Focus(at);
        // A tab which is already selected stays as it is.
        if (Workspace.Focused.SelectedTab is { } selected && selected.Key == key) { return; }
        var group = Workspace.Focused;
        var place = group.IndexOf(key);
        if (place >= 0) { Workspace.Open(group.Tabs[place]); }
    }

    /// <summary>This gives the lines of breadcrumbs of an editor tab.</summary>
    private IReadOnlyList<PopupCell> LinesOf(int at, string key)
        => TabLines is not null && TabAt(at, key) is { } tab
        ? TabLines(tab) : Array.Empty<PopupCell>();

    /// <summary>This fires once someone picks a line of breadcrumbs of an editor tab.</summary>
    private async Task ChooseLineAsync(int at, EditorTabLine line)
    {
        Workspace.Focus(at);
        if (TabAt(at, line.Tab) is { } tab) { await OnTabLine.InvokeAsync((tab, line.Line)); }
    }

    /// <summary>This gives the editor tab of an editor group, if that is there.</summary>
    private TTab? TabAt(int at, string key)
    {
        if (at < 0 || at >= Workspace.Groups.Count) { return null; }
        var group = Workspace.Groups[at];
        var place = group.IndexOf(key);
        return place < 0 ? null : group.Tabs[place];
    }

    /// <summary>This gives the focus to an editor group, and applies an action to one of its tabs.</summary>
    private void Act(int at, string key, Action<string> act)
    {
        Workspace.Focus(at);
        act(key);
        // Focus is requested again after the action, because the action can move the tab into
        // another group.
        _focusOn = Workspace.Focused.Id;
    }

    /// <summary>This closes an editor tab by the group at a place.</summary>
    private Task CloseAsync(int at, string key)
        => CloseAndTellEmptiedAsync(at, key, Closing.Tab, Workspace.Close);

    /// <summary>This closes the other tabs of the editor tab of a group.</summary>
    private Task CloseOthersAsync(int at, string key)
    {
        if (CanClose is null)
        {
            Act(at, key, Workspace.CloseOthers);
            return Task.CompletedTask;
        }
        return AskAndCloseAsync(at, key, Closing.Others);
    }

    /// <summary>This closes the editor tabs of a group after the editor tab of its menu.</summary>
    private Task CloseToTheRightAsync(int at, string key)
    {
        if (CanClose is null)
        {
            Act(at, key, Workspace.CloseToTheRight);
            return Task.CompletedTask;
        }
        return AskAndCloseAsync(at, key, Closing.ToTheRight);
    }

    /// <summary>This closes all the editor tabs of a group.</summary>
    private Task CloseAllAsync(int at, string key)
        => CloseAndTellEmptiedAsync(at, key, Closing.All, Workspace.CloseAll);

    /// <summary>
    /// This closes some editor tabs of a group, and fires <see cref="OnEmptied"/> in case that
    /// leaves the workspace empty.
    /// </summary>
    /// <param name="at">This is the place of the editor group, right now.</param>
    /// <param name="key">This is the key of the editor tab of the request.</param>
    /// <param name="closing">This is which editor tabs of the group go.</param>
    /// <param name="close">This closes the tabs, when nobody has to be asked.</param>
    private async Task CloseAndTellEmptiedAsync(
        int at, string key, Closing closing, Action<string> close
    )
    {
        // With no CanClose, the tabs close at once; otherwise a close that is refused or fails
        // stops here, and OnEmptied is not fired.
        if (CanClose is null) { Act(at, key, close); }
        else if (!await AskAndCloseAsync(at, key, closing)) { return; }
        if (Workspace.IsEmpty)
        {
            // The focus request is dropped because no group remains to take it.
            _focusOn = null;
            await OnEmptied.InvokeAsync();
        }
    }

    /// <summary>
    /// This asks <see cref="CanClose"/> about the editor tabs of a group, and closes them when
    /// it says true.
    /// </summary>
    /// <param name="at">This is the place of the editor group, right now.</param>
    /// <param name="key">This is the key of the editor tab of the request.</param>
    /// <param name="closing">This is which editor tabs of the group go.</param>
    /// <returns>True once the editor tabs closed, false in any other case.</returns>
    private async Task<bool> AskAndCloseAsync(int at, string key, Closing closing)
    {
        // Only one confirmation can be pending at a time; a second request while the first is
        // asked is turned down.
        if (_asking || CanClose is not { } canClose || at < 0 || at >= Workspace.Groups.Count)
        { return false; }
        var group = Workspace.Groups[at];
        var place = group.IndexOf(key);
        if (place < 0) { return false; }
        var asked = new List<TTab>();
        for (var index = 0; index < group.Tabs.Count; index++)
        {
            var take = closing switch {
                Closing.Others => index != place,
                Closing.ToTheRight => index > place,
                Closing.All => true,
                _ => index == place
            };
            if (take) { asked.Add(group.Tabs[index]); }
        }
        // An empty selection, such as closing to the right of the last tab, asks nobody.
        if (asked.Count == 0) { return false; }
        _asking = true;
        bool youMay;
        try { youMay = await canClose(asked); }
        finally { _asking = false; }
        // While the question was open, the area may have been disposed or the group removed, so
        // nothing is closed in those cases.
        if (!youMay || _disposed || IndexOfGroup(group.Id) < 0) { return false; }
        // This tells whether the selected tab goes, so that the tab of the request is opened
        // again afterwards.
        var selectedGoes = false;
        // This is worked out before any close, because closing changes the group's selection.
        foreach (var tab in asked) { selectedGoes |= tab.Key == group.Selected; }
        foreach (var tab in asked)
        {
            // Closing the last tab of a group may remove the group.
            if (IndexOfGroup(group.Id) is var found && found < 0) { break; }
            // A tab that was already closed while the question was open is skipped.
            if (group.IndexOf(tab.Key) < 0) { continue; }
            // Focus is set on the group each time, because the shown Close call only takes a key;
            // the group's index can shift between closes.
            Workspace.Focus(found);
            Workspace.Close(tab.Key);
        }
        // After closing the others, or after a close that removed the selected tab, the request's
        // tab is selected again if it is still there.
        if (closing != Closing.Tab && (closing == Closing.Others || selectedGoes)
            && IndexOfGroup(group.Id) is var at2 and >= 0
            && group.IndexOf(key) is var keep and >= 0)
        {
            // The tab of the request is selected again.
            Workspace.Focus(at2);
            Workspace.Open(group.Tabs[keep]);
        }
        _focusOn = Workspace.Focused.Id;
        return true;
    }
    #endregion

    #region  keys and announcements  

    /// <summary>This stops the drag of a tab, once escape is pressed.</summary>
    private void CancelOnEscape(KeyboardEventArgs pressed)
    {
        if (pressed.Key == "Escape") { CancelDrag(); }
    }

    /// <summary>This moves the focused tab with the keyboard, and says where it is.</summary>
    private async Task MoveByTheKeys(KeyboardEventArgs pressed)
    {
        var step = Keys.TabMoveStep(pressed);
        var group = Workspace.Focused;
        // A step of zero means the key does not move tabs.
        if (step == 0 || group.Selected is not { } key) { return; }
        var at = group.IndexOf(key);
        var to = at + step;
        // A move past either end does not happen, and the user hears that the tab is already first
        // or last.
        if (to < 0 || to >= group.Tabs.Count)
        {
            var edge = step < 0 ? "EditorArea_AlreadyFirst" : "EditorArea_AlreadyLast";
            await SayAsync(edge, Text[edge, group.Tabs[at].Title]);
            return;
        }
        Workspace.Move(key, to);
        Announce(key);
        _focusOn = Workspace.Focused.Id;
    }

    /// <summary>This announces that the tab with a key moved, and where it is now.</summary>
    private void Announce(string key)
    {
        var group = Workspace.Focused;
        var at = group.IndexOf(key);
        if (at < 0) { return; }
        // The message gets the one-based place and the tab count, e.g. the 2nd of 5 tabs.
        _announced = Text["EditorArea_Moved", group.Tabs[at].Title, at + 1, group.Tabs.Count];
        _announcedKey = "EditorArea_Moved";
        _announcedAt = at + 1;
        _announcedCount = group.Tabs.Count;
    }

    /// <summary>This says a badly timed piece of text, once the page paints it.</summary>
    /// <remarks><para>
    /// A text which is the same as the last one is cleared first, and the area waits until that
    /// is drawn, so that the page announces it once more.
    /// </para></remarks>
    private async Task SayAsync(string key, string? said)
    {
        _announcedAt = null;
        _announcedCount = null;
        // Live regions stay silent when the text is unchanged, so the same text is first cleared
        // and rendered, and then set again.
        if (_announced == said)
        {
            _announced = null;
            _announcedKey = null;
            // Continuations run asynchronously, so awaiting here does not resume inside
            // OnAfterRenderAsync.
            var drawnSilent = new TaskCompletionSource(
                TaskCreationOptions.RunContinuationsAsynchronously
            );
            _drawnSilent = drawnSilent;
            StateHasChanged();
            await drawnSilent.Task;
            await PaintedAsync();
        }
        _announced = said;
        _announcedKey = key;
        StateHasChanged();
    }

    /// <summary>This tells the javascript helper that the page painted.</summary>
    private async Task PaintedAsync()
    {
        if (_module is null || _disposed) { return; }
        try { await _module.InvokeVoidAsync("painted"); }
        catch (JSDisconnectedException) { }
        catch (JSException) when (_disposed) { }
    }
    #endregion

    #region  fences  

    /// <summary><inheritdoc cref="Splitter.OnResize" path="/summary" /></summary>
    private void Resize(int size)
        => Workspace.ResizeSplit(size / (double) Math.Max(Length, 1));

    /// <summary>This fires once the element of the area measured its length.</summary>
    private void Measure(int length) => _length = Math.Max(length, 0);
    #endregion

    #region  uix  

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(
            1, "class",
            $"editor-area {OrientationClass} {(_drag is not null ? "editor-area-dragging" : null)}"
        );
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, CancelOnEscape));
        builder.AddElementReferenceCapture(4, element => _element = element);
        for (var index = 0; index < Workspace.Groups.Count; index++)
        {
            var at = index;
            var group = Workspace.Groups[at];
            var first = at == 0 && Workspace.IsSplit;
            if (at == 1)
            {
                builder.OpenComponent<Splitter>(5);
                builder.AddComponentParameter(6, "Orientation", Workspace.Orientation == EditorSplitOrientation.SideBySide
                    ? SplitterOrientation.Horizontal : SplitterOrientation.Vertical);
                builder.AddComponentParameter(7, "Side", SplitterSide.Start);
                builder.AddComponentParameter(8, "Size", FirstGroupSize);
                builder.AddComponentParameter(9, "Limits", Limits);
                builder.AddComponentParameter(10, "Controls", GroupId(Workspace.Groups[0]));
                builder.AddComponentParameter(11, "Variable", GroupSize);
                builder.AddComponentParameter(12, "Label", Text["EditorArea_Resize"].Value);
                builder.AddComponentParameter(13, "OnResize", EventCallback.Factory.Create<int>(this, Resize));
                builder.AddComponentParameter(14, "OnAreaResize", EventCallback.Factory.Create<int>(this, Measure));
                // Keying the splitter by orientation makes it a new instance when the orientation
                // flips, so no size from the old axis is kept.
                builder.SetKey(Workspace.Orientation);
                builder.CloseComponent();
            }
            builder.OpenElement(15, "section");
            builder.AddAttribute(16, "id", GroupId(group));
            builder.AddAttribute(
                17, "class",
                $"editor-area-group {(first ? "editor-area-group-first" : null)}"
            );
            builder.AddAttribute(18, "style", first ? FirstGroupStyle : null);
            builder.AddAttribute(19, "data-group", at);
            builder.AddAttribute(20, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => FocusGroup(at)));
            // Groups are keyed by id, so when a group closes, the other group keeps its DOM and
            // state.
            builder.SetKey(group.Id);
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "editor-area-row");
            builder.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, MoveByTheKeys));
            builder.OpenComponent<ObservedRegion<RowView>>(26);
            builder.AddComponentParameter(27, "State", RowOf(group.Id));
            builder.AddComponentParameter(28, "Delay", TimeSpan.Zero);
            builder.AddComponentParameter(29, "ChildContent", _rowContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\n            ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "editor-area-panels");
            foreach (var state in PanelsOf(group.Id))
            {
                builder.OpenComponent<ObservedRegion<PanelView>>(34);
                builder.AddComponentParameter(35, "State", state);
                builder.AddComponentParameter(36, "Delay", TimeSpan.Zero);
                builder.AddComponentParameter(37, "ChildContent", _panelContent);
                // Keying by the state object keeps each panel's content alive when tabs are
                // reordered.
                builder.SetKey(state);
                builder.CloseComponent();
            }
            builder.OpenComponent<ObservedRegion<string?>>(39);
            builder.AddComponentParameter(40, "State", DropOf(group.Id));
            builder.AddComponentParameter(41, "Delay", TimeSpan.Zero);
            builder.AddComponentParameter(42, "ChildContent", _dropContent);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "editor-area-announcement visually-hidden");
        builder.AddAttribute(45, "role", "status");
        builder.AddAttribute(46, "aria-live", "polite");
        builder.AddAttribute(47, "data-message", _announcedKey);
        builder.AddAttribute(48, "data-at", _announcedAt);
        builder.AddAttribute(49, "data-count", _announcedCount);
        builder.AddContent(51, _announced);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>This puts an icon at its default size before each text after it.</summary>
    private static RenderFragment Glyph(string name) => builder =>
    {
        builder.OpenComponent<Icon>(52);
        builder.AddComponentParameter(53, "Name", name);
        builder.CloseComponent();
    };

    /// <summary>This builds the regions of the area before its first render.</summary>
    private void MakeTheRegions()
    {
        // These fragments are built only once, so the regions get the same ChildContent on every
        // render and do not redraw for that reason.
        _rowContent = row => builder =>
        {
            builder.OpenComponent<EditorTabs>(54);
            builder.AddComponentParameter(55, "Id", row.Id);
            builder.AddComponentParameter(56, "Label", Text["EditorArea_Tabs"].Value);
            builder.AddComponentParameter(57, "Tabs", row.Items);
            builder.AddComponentParameter(58, "Selected", row.Selected);
            builder.AddComponentParameter(59, "Focused", row.Focused);
            builder.AddComponentParameter(60, "CanMove", row.CanMove);
            builder.AddComponentParameter(61, "CloseOnMiddleButton", row.CloseOnMiddleButton);
            // Callbacks read row.At from the published row, so they act on the group's current
            // place.
            builder.AddComponentParameter(62, "SelectedChanged", EventCallback.Factory.Create<string>(this, key => Select(row.At, key)));
            builder.AddComponentParameter(63, "OnClose", EventCallback.Factory.Create<string>(this, key => CloseAsync(row.At, key)));
            builder.AddComponentParameter(64, "OnCloseOthers", EventCallback.Factory.Create<string>(this, key => CloseOthersAsync(row.At, key)));
            builder.AddComponentParameter(65, "OnCloseToTheRight", EventCallback.Factory.Create<string>(this, key => CloseToTheRightAsync(row.At, key)));
            builder.AddComponentParameter(66, "OnCloseAll", EventCallback.Factory.Create<string>(this, key => CloseAllAsync(row.At, key)));
            builder.AddComponentParameter(67, "OnSplitRight", EventCallback.Factory.Create<string>(this, key => Act(row.At, key, Workspace.SplitRight)));
            builder.AddComponentParameter(68, "OnSplitDown", EventCallback.Factory.Create<string>(this, key => Act(row.At, key, Workspace.SplitDown)));
            builder.AddComponentParameter(69, "OnMoveToOtherGroup", EventCallback.Factory.Create<string>(this, key => Act(row.At, key, Workspace.MoveToOtherGroup)));
            builder.AddComponentParameter(70, "OnUnsplit", EventCallback.Factory.Create<string>(this, key => Act(row.At, key, _ => Workspace.Unsplit())));
            builder.AddComponentParameter(71, "TabLines", row.HasLines
                ? new Func<string, IReadOnlyList<PopupCell>>(key => LinesOf(row.At, key)) : null);
            builder.AddComponentParameter(72, "OnTabLine", EventCallback.Factory.Create<EditorTabLine>(this, line => ChooseLineAsync(row.At, line)));
            // The reference is stored by group id, so OnAfterRenderAsync can focus the selected
            // tab of that group.
            builder.AddComponentReferenceCapture(73, tabs => _tabs[row.Group] = (EditorTabs) tabs);
            builder.CloseComponent();
        };
        _panelContent = panel => builder =>
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "id", panel.Panel.Id);
            builder.AddAttribute(76, "class", "editor-area-panel");
            builder.AddAttribute(77, "role", "tabpanel");
            builder.AddAttribute(78, "aria-labelledby", panel.LabelledBy);
            builder.AddAttribute(79, "hidden", panel.Panel.Hidden);
            builder.AddContent(81, panel.Draw(panel.Panel));
            builder.CloseElement();
        };
        _dropContent = drop => builder =>
        {
            if (drop is not null)
            {
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", drop);
                builder.CloseElement();
            }
        };
    }
    #endregion

    /// <summary>This describes how the drawing of an editor group changed.</summary>
    private sealed record RowView
    {
        /// <summary>This describes an editor group which never has been published.</summary>
        public static readonly RowView None = new() {
            At = -1, Group = -1, Id = string.Empty, Items = Array.Empty<EditorTabItem>(),
            Selected = null, Focused = false, CanMove = false,
            CloseOnMiddleButton = false, HasLines = false
        };
        /// <summary>This has the place of the editor group in the area's groups.</summary>
        public required int At { get; init; }
        /// <summary>This has the id of the editor group among the area.</summary>
        public required int Group { get; init; }
        /// <summary>This has the id of the tab bar of the editor group.</summary>
        public required string Id { get; init; }
        /// <summary>This has the tabs of the editor group's tab bar.</summary>
        public required IReadOnlyList<EditorTabItem> Items { get; init; }
        /// <summary>This has the key of the editor tab which is selected there.</summary>
        public required string? Selected { get; init; }
        /// <summary>This tells whether the editor group owns the focus of its area.</summary>
        public required bool Focused { get; init; }
        /// <summary>This tells whether the editor tabs of its menu can move between groups.</summary>
        public required bool CanMove { get; init; }
        /// <summary>This tells whether the middle button of the mouse closes an editor tab.</summary>
        public required bool CloseOnMiddleButton { get; init; }
        /// <summary>
        /// This tells whether the tabs have lines of breadcrumbs to show in their popups.
        /// </summary>
        public required bool HasLines { get; init; }

        /// <inheritdoc />
        public bool Equals(RowView? other) => other is not null
            && At == other.At && Group == other.Group && Id == other.Id
            && Selected == other.Selected && Focused == other.Focused
            && CanMove == other.CanMove && CloseOnMiddleButton == other.CloseOnMiddleButton
            && HasLines == other.HasLines && SameItems(Items, other.Items);

        /// <inheritdoc />
        public override int GetHashCode()
            => HashCode.Combine(Group, Items.Count, Selected, Focused);

        /// <summary>This tells whether two tab bars have the same tabs, in their new looks.</summary>
        private static bool SameItems
            (IReadOnlyList<EditorTabItem> one, IReadOnlyList<EditorTabItem> other)
        {
            // Items are compared field by field, because fresh item lists are built on every
            // publish; the Before fragment is compared by reference.
            if (one.Count != other.Count) { return false; }
            for (var index = 0; index < one.Count; index++)
            {
                var before = one[index];
                var after = other[index];
                if (before.Key != after.Key || before.Label != after.Label
                    || before.SpokenLabel != after.SpokenLabel || before.Title != after.Title
                    || before.Controls != after.Controls
                    || before.Modified != after.Modified || !ReferenceEquals(before.Before, after.Before))
                { return false; }
            }
            return true;
        }
    }

    /// <summary>This describes how the drawing of a panel changed.</summary>
    private sealed record PanelView(
        EditorPanel<TTab> Panel, string LabelledBy, RenderFragment<EditorPanel<TTab>> Draw
    )
    {
        /// <inheritdoc />
        public bool Equals(PanelView? other) => other is not null
            && Panel.Equals(other.Panel) && LabelledBy == other.LabelledBy
            && ReferenceEquals(Draw, other.Draw);

        /// <inheritdoc />
        public override int GetHashCode() => HashCode.Combine(Panel, LabelledBy);
    }

    /// <summary>This describes one editor tab going somewhere, by the mouse.</summary>
    private sealed record Drag
    {
        /// <summary>This has the id of the editor group the tab is in.</summary>
        public required int Group { get; init; }
        /// <summary>This has the key of the editor tab which is dragged.</summary>
        public required string Key { get; init; }
        /// <summary>This has a kind of place the tab could fit into.</summary>
        public string? Zone { get; init; }
        /// <summary>This has the index of the place inside the zone, once there is one.</summary>
        public int Index { get; init; }
    }

    /// <summary>This tells what an editor close request closes, besides its own tab.</summary>
    private enum Closing { Tab, Others, ToTheRight, All }
}
