/*
 * Code-behind for a Razor component that shows demo samples of UI primitives: buttons, dropdowns,
 * segmented controls, popups, a table, trees, a chart, a graph and editor tabs. Most fields are
 * plain demo state. Option lists are built from localized strings through the injected localizer.
 * Each sample section has an ObservedState<int> counter, and Redraw adds one to it after that
 * section's state changes. The tree handlers follow a fixed order: replace the expanded or checked
 * set, rebuild the rows, then bump the counter. ShouldRender returns false, so once the first
 * render is done, changes to fields do not by themselves re-render this component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

/// <summary>
///   Shows the pressed / toggled / selected demo states of the primitive kit
///   and the theme colours. Nothing real is pressed - the screen only reports
///   what was pressed, toggled or picked.
/// </summary>
public sealed partial class PrimitiveSamples
{
    /// <summary>
    /// Several of these keys are also the initial values of fields below and the Value of the first
    /// option in a list. For example, ByName seeds _order and is the first entry in Orders(), so a
    /// key and its option must change together.
    /// </summary>
    private const string ReadOnlyFolder = "read-only";
    private const string SmallSize = "small";
    private const string ByName = "name";
    /// <summary>
    /// This has the same text as ByName but a separate role: it is the key of the first table
    /// column, and it is the only starting member of _shown.
    /// </summary>
    private const string NameColumn = "name";
    private const string ShowIcons = "icons";
    private const string ShowCaptions = "captions";
    private const string ShowCounts = "counts";
    private const string AcrossDirection = "across";
    private const string DownDirection = "down";
    private const string DirectionGroup = "direction";
    private const string ReadmeTab = "readme";
    private const string SettingsTab = "settings";
    private const string MacOSBar = "macos";
    private const string WindowsBar = "windows";
    private const string WindowsMaximizedBar = "windows-maximized";

    /// <summary>
    ///   The logo next to the Windows chrome's caption.
    /// </summary>
    private const string WindowsBarLogo = "_content/Jalronor.Sdk/brand/jalronor.svg";

    /// <summary>
    /// This sets how many replica nodes GraphNodes adds and how many chain edges GraphEdges adds.
    /// With 16 replicas and 6 fixed nodes and edges, the graph has 22 nodes and 22 edges.
    /// </summary>
    private const int Replicas = 16;
    private const int DialogWidth = 560;
    private const int DialogHeight = 376;

    private const string SampleProject = "sample";
    private const string ColourGroup = "colour";
    /// <summary>
    /// These are multi-line JSON texts with two-space indents. _message and _flashText both start
    /// as Message.
    /// </summary>
    private const string Message = "{\n  \"id\": 42,\n  \"order\": {\n    \"id\": \"A-7\",\n    \"total\": 1990\n  }\n}";
    /// <summary>
    /// PendingOrder and ShippedOrder share id and total. They differ only in the status value and
    /// the extra carrier line.
    /// </summary>
    private const string PendingOrder = "{\n  \"id\": 42,\n  \"status\": \"pending\",\n  \"total\": 1990\n}";
    private const string ShippedOrder = "{\n  \"id\": 42,\n  \"status\": \"shipped\",\n  \"total\": 1990,\n  \"carrier\": \"Acme\"\n}";

    /// <summary>
    ///   The clock every time below is taken from - never the wall clock, so the
    ///   screenshots do not drift between runs.
    /// </summary>
    [Inject]
    private TimeProvider Clock { get; set; } = null!;

    /// <summary>
    /// There is one counter per sample section. Redraw is the only code here that changes them, and
    /// it adds one each time.
    /// </summary>
    private readonly ObservedState<int> _pressedDrawn = new();
    private readonly ObservedState<int> _linksDrawn = new();
    private readonly ObservedState<int> _toolbarDrawn = new();
    private readonly ObservedState<int> _fieldsDrawn = new();
    private readonly ObservedState<int> _listsDrawn = new();
    private readonly ObservedState<int> _choicesDrawn = new();
    private readonly ObservedState<int> _feedbackDrawn = new();
    private readonly ObservedState<int> _dialogDrawn = new();
    private readonly ObservedState<int> _flashDrawn = new();
    private readonly ObservedState<int> _navigationDrawn = new();
    private readonly ObservedState<int> _tableDrawn = new();

    /// <summary>
    ///   Drawn when the tree is first laid out and when a toggle re-lays it out.
    /// </summary>
    private readonly ObservedState<int> _treeDrawn = new();
    private readonly ObservedState<int> _fieldsTreeDrawn = new();
    private readonly ObservedState<int> _chartDrawn = new();
    private readonly ObservedState<int> _graphDrawn = new();
    private readonly ObservedState<int> _lanesDrawn = new();
    private readonly ObservedState<int> _menusDrawn = new();

    /// <summary>
    /// This holds a localizer key, not display text, because Pressed looks it up through Text
    /// before formatting it. A null value means nothing has been pressed yet.
    /// </summary>
    private string? _pressed;
    private bool _refreshing;
    private int _readings;
    private readonly ObservedState<int> _observedDrawn = new();
    private readonly ObservedState<int> _observedCount = new();
    private readonly ObservedState<int> _refreshedCount = new();

    /// <summary>
    /// These cached lists are nullable and start null. They are filled elsewhere from the builder
    /// methods below.
    /// </summary>
    private IReadOnlyList<DropdownOption>? _orders;

    private string _order = ByName;
    private string _hintedOrder = ByName;
    private string _refusedOrder = ByName;
    private IReadOnlyList<DropdownOption>? _sizes;
    private IReadOnlyList<SegmentedOption>? _views;
    private IReadOnlyList<(string Key, string Label, int Count)>? _rows;
    private IReadOnlyList<PopupCell>? _shownLines;
    private IReadOnlyList<EditorTabItem>? _editorTabs;
    private IReadOnlyList<PopupCell>? _editorTabLines;
    private Func<string, IReadOnlyList<PopupCell>>? _linesOfATab;
    private IReadOnlyList<PopupCell>? _menuLines;
    private IReadOnlyList<PopupCell>? _toolbarMenuLines;
    private IReadOnlyList<ProjectSwitcherEntry>? _projects;
    private IReadOnlyList<SegmentedOption>? _viewsOfGlyphs;
    private string _addShortcut = KeyGestures.User;
    /// <summary>
    /// A new GUID is made per component instance, so two instances of the screen never share this
    /// string.
    /// </summary>
    private readonly string _ids = Guid.NewGuid().ToString();
    /// <summary>
    /// The headers are resolved through Strings.For at field initialization. The injected Text
    /// property is only set after construction, so it cannot be used here. Only the name and size
    /// columns are sortable.
    /// </summary>
    private TableColumns _columns = TableColumns.Of(
        new TableColumn { Key = NameColumn, Header = Strings.For<PrimitiveSamples>()["PrimitiveSamples_ColumnName"], Sortable = true },
        new TableColumn { Key = "touched", Header = Strings.For<PrimitiveSamples>()["PrimitiveSamples_ColumnTouched"] },
        new TableColumn { Key = "size", Header = Strings.For<PrimitiveSamples>()["PrimitiveSamples_ColumnSize"], Sortable = true });
    private readonly HashSet<string> _shown = [NameColumn];
    private string _menu = "list";
    private string _editorTab = ReadmeTab;
    private IReadOnlyList<GraphNode>? _graphNodes;
    private ProjectColor _colour = ProjectColor.Teal;
    private bool? _list;
    private int _listActive;
    private ElementReference _listAnchor;
    private ElementReference _resizableListAnchor;
    private bool _filtered;
    private bool _wrapped;
    private TooltipPlacement? _stripe;
    private string _name = string.Empty;
    private string _email = string.Empty;
    private string _password = string.Empty;
    private string _port = string.Empty;
    private string _address = string.Empty;
    private string _wrongAddress = string.Empty;
    private string _file = string.Empty;
    private string _notes = string.Empty;
    private string _cell = string.Empty;
    private int _environmentsAdded;
    private string _environment = "dev";
    private string _toolbarSearch = string.Empty;
    /// <summary>
    /// Like the column headers, this initial search text is resolved at construction, before
    /// injection, so it uses Strings.For rather than Text.
    /// </summary>
    private string _search = Strings.For<PrimitiveSamples>()["PrimitiveSamples_SearchQuery"];
    private string _unfound = string.Empty;
    private bool _matchCase;
    private bool _regex;
    private bool _preserveCase;
    private string _suggestedOrder = ByName;
    private bool _suggested;
    private string _encoding = Strings.Untitled.Value;
    private string _wrongEncoding = Strings.Untitled.Value;
    private string _customEncoding = string.Empty;
    private string? _confirmedEncoding;
    private bool _remember;
    private bool _follow;
    private bool _mixed;
    private bool _mixedChecked;
    private bool _mixedCell;
    private bool _mixedCellChecked;
    private string _size = SmallSize;
    private string _view = "list";
    private string _clearableView = "list";
    private string _glyphView = "list";
    private string _cellOrder = ByName;
    private string _toolbarOrder = ByName;
    private int _copied;
    private bool _stopping;

    private string _listOrder = ByName;
    private string _row = ByName;
    private bool _dialog;
    private string _message = Message;
    private string _flashText = Message;
    private bool _shipped;
    private CodeEditorPane? _flashPane;

    private IReadOnlyList<ChartSeries>? _chart;
    /// <summary>
    /// The chart range starts at MinValue and has to be set before ChartMarks is read. Subtracting
    /// minutes from MinValue throws ArgumentOutOfRangeException.
    /// </summary>
    private DateTimeOffset _chartFrom = DateTimeOffset.MinValue;
    private DateTimeOffset _chartTo = DateTimeOffset.MinValue;
    private LineChartDrawing? _chartDrawing;
    private GraphDrawing? _graphDrawing;
    private string _graphSelected = "service";

    /// <summary>The node whose context menu is open, or none.</summary>
    private GraphMenuRequest? _graphMenu;

    private TimeLanesLayout? _timeLanesLayout;

    private string _timeLanesSelected = "release";
    private GraphView? _graph;
    private string _graphFind = string.Empty;
    private string _shownDirection = AcrossDirection;
    /// <summary>
    /// The expanded and checked sets are replaced whole by the tree handlers, never changed in
    /// place. Each new set is then passed to TreeRows.Of.
    /// </summary>
    private IReadOnlySet<string> _treeExpanded = new HashSet<string>();
    private string? _treeSelected;
    private IReadOnlySet<string> _treeChecked = new HashSet<string>();
    private IReadOnlySet<string> _fieldsExpanded = new HashSet<string>();
    private string? _fieldsSelected;
    /// <summary>
    /// These stay null until LayOutTheTree or LayOutTheFields first assigns them.
    /// </summary>
    private TreeRows _treeRows = null!;
    private TreeRows _fieldsRows = null!;

    private readonly List<SampleNode> _treeNodes;

    /// <summary>True when the named page of the window-chrome demo is showing one of the
    ///   Windows title-bar variants.</summary>
    private static bool IsWindows(string bar) =>
        bar == WindowsBar || bar == WindowsMaximizedBar;

    [Inject]
    private IStringLocalizer<PrimitiveSamples> Text { get; set; } = null!;

    [Inject]
    private Keyboard Keys { get; set; } = null!;

    /// <summary>
    /// When _pressed is a key such as "PrimitiveSamples_Foo", that key is localized first. The
    /// result then fills the argument of the LastPressed format string.
    /// </summary>
    private string Pressed => _pressed is null
        ? Text["PrimitiveSamples_NothingPressed"]
        : Text["PrimitiveSamples_LastPressed", Text[_pressed].Value];

    /// <summary>
    /// Unlike Pressed, the confirmed encoding is passed into the format string as it is, without
    /// being looked up again.
    /// </summary>
    private string Confirmed => _confirmedEncoding is null
        ? Text["PrimitiveSamples_NothingConfirmed"]
        : Text["PrimitiveSamples_LastConfirmed", _confirmedEncoding];

    /// <summary>
    /// A new list is built on every call, so labels follow the current culture of Text. The first
    /// value equals ByName, which matches the starting _order.
    /// </summary>
    private IReadOnlyList<DropdownOption> Orders() =>
    [
        new() { Value = ByName, Label = Text["PrimitiveSamples_OrderName"] },
        new() { Value = "date", Label = Text["PrimitiveSamples_OrderDate"] },
        new() { Value = "size", Label = Text["PrimitiveSamples_OrderSize"] },
    ];

    /// <summary>
    /// SmallSize is the first value, which matches the initial _size.
    /// </summary>
    private IReadOnlyList<DropdownOption> Sizes() =>
    [
        new() { Value = SmallSize, Label = Text["PrimitiveSamples_SizeSmall"] },
        new() { Value = "large", Label = Text["PrimitiveSamples_SizeLarge"] },
    ];

    /// <summary>
    /// "list" is the first value, which matches the initial _view and _clearableView.
    /// </summary>
    private IReadOnlyList<SegmentedOption> Views() =>
    [
        new() { Value = "list", Label = Text["PrimitiveSamples_ViewList"] },
        new() { Value = "tree", Label = Text["PrimitiveSamples_ViewTree"] },
        new() { Value = "text", Label = Text["PrimitiveSamples_ViewText"] },
    ];

    /// <summary>
    /// This is the same kind of segmented list as Views, but each option carries an Icon path
    /// string as well as its label.
    /// </summary>
    private IReadOnlyList<SegmentedOption> ViewsOfGlyphs() =>
    [
        new() { Value = "table", Label = Text["PrimitiveSamples_Table"], Icon = "database/table" },
        new() { Value = "tree", Label = Text["PrimitiveSamples_ViewTree"], Icon = "toolwindow/hierarchy" },
        new() { Value = "text", Label = Text["PrimitiveSamples_ViewText"], Icon = "fileTypes/text" },
    ];

    /// <summary>
    /// Each tuple pairs a row key with a localized label and a fixed count, for example ("first",
    /// …, 42).
    /// </summary>
    private IReadOnlyList<(string Key, string Label, int Count)> Rows() =>
    [
        ("first", Text["PrimitiveSamples_RowFirst"], 42),
        ("second", Text["PrimitiveSamples_RowSecond"], 7),
    ];

    /// <summary>
    /// This builds a single horizontal guide at value 80, and creates a new list on each read.
    /// </summary>
    private IReadOnlyList<ChartGuide> ChartGuides =>
        [new() { Name = Text["PrimitiveSamples_ChartLimit"], Value = 80 }];

    /// <summary>
    /// Mark times are relative to _chartTo. If _chartTo is 12:00, the restart mark sits at 11:54
    /// and the rollout spans 11:56 to 11:58. Because of this, the marks move whenever the range end
    /// moves.
    /// </summary>
    private IReadOnlyList<ChartMark> ChartMarks =>
    [
        new()
        {
            Key = "restart",
            Label = Text["PrimitiveSamples_ChartRestart"],
            At = _chartTo.AddMinutes(-6),
            Tone = StatusTone.Warning,
        },
        new()
        {
            Key = "rollout",
            Label = Text["PrimitiveSamples_ChartRollout"],
            At = _chartTo.AddMinutes(-4),
            End = _chartTo.AddMinutes(-2),
            Tone = StatusTone.Information,
        },
    ];

    /// <summary>
    /// The Checked flags are read from _shown and _shownDirection at call time, so the list has to
    /// be rebuilt after either changes to show the new ticks. The two direction lines share
    /// DirectionGroup, and only the one equal to _shownDirection is checked.
    /// </summary>
    private IReadOnlyList<PopupCell> ShownLines() =>
    [
        new PopupLine { Key = ShowIcons, Label = Text["PrimitiveSamples_ShowIcons"], Checked = _shown.Contains(ShowIcons) },
        new PopupLine { Key = ShowCaptions, Label = Text["PrimitiveSamples_ShowCaptions"], Checked = _shown.Contains(ShowCaptions) },
        new PopupLine { Key = ShowCounts, Label = Text["PrimitiveSamples_ShowCounts"], Checked = _shown.Contains(ShowCounts) },
        new PopupSeparator(),
        new PopupHeader { Text = Text["PrimitiveSamples_Direction"] },
        new PopupLine
        {
            Key = AcrossDirection,
            Label = Text["PrimitiveSamples_DirectionAcross"],
            Checked = _shownDirection == AcrossDirection,
            Group = DirectionGroup,
        },
        new PopupLine
        {
            Key = DownDirection,
            Label = Text["PrimitiveSamples_DirectionDown"],
            Checked = _shownDirection == DownDirection,
            Group = DirectionGroup,
        },
    ];

    /// <summary>
    /// The shown count is formatted against a fixed total of 3, the number of show-toggle lines in
    /// ShownLines.
    /// </summary>
    private string ShownText => Text["PrimitiveSamples_ShownCount", _shown.Count, 3];

    /// <summary>
    /// The five fixed nodes from entry to store each get a different tone or caption. Archive is
    /// dimmed. Only service and cache carry a badge, of 3 and 1.
    /// </summary>
    private IReadOnlyList<GraphNode> GraphNodes()
    {
        var nodes = new List<GraphNode>
        {
            new() { Id = "entry", Label = Text["PrimitiveSamples_GraphEntry"], Caption = Text["PrimitiveSamples_GraphNeutral"] },
            new() { Id = "service", Label = Text["PrimitiveSamples_GraphService"], Caption = Text["PrimitiveSamples_GraphSuccess"], Tone = StatusTone.Success, Badge = 3 },
            new() { Id = "queue", Label = Text["PrimitiveSamples_GraphQueue"], Caption = Text["PrimitiveSamples_GraphInfo"], Tone = StatusTone.Information },
            new() { Id = "cache", Label = Text["PrimitiveSamples_GraphCache"], Caption = Text["PrimitiveSamples_GraphWarning"], Tone = StatusTone.Warning, Badge = 1 },
            new() { Id = "store", Label = Text["PrimitiveSamples_GraphStore"], Caption = Text["PrimitiveSamples_GraphError"], Tone = StatusTone.Error },
            new() { Id = "archive", Label = Text["PrimitiveSamples_GraphArchive"], Caption = Text["PrimitiveSamples_GraphNeutral"], Dimmed = true },
        };
        // The range runs from 1 to Replicas inclusive. Each replica's id comes from ReplicaId(at),
        // and its label is formatted with the same number at.
        foreach (var at in Enumerable.Range(1, Replicas))
        {
            nodes.Add(new GraphNode { Id = ReplicaId(at), Label = Text["PrimitiveSamples_GraphReplica", at], Caption = Text["PrimitiveSamples_GraphNeutral"] });
        }

        return nodes;
    }

    /// <summary>
    /// This is a property, so each read builds a new list. The fixed edges run from entry through
    /// service to queue, cache and store, then store to archive. The cache edge and the archive
    /// edge are dashed.
    /// </summary>
    private IReadOnlyList<GraphEdge> GraphEdges
    {
        get
        {
            var edges = new List<GraphEdge>
            {
                new() { Id = "entry-service", From = "entry", To = "service", Label = Text["PrimitiveSamples_GraphCalls"] },
                new() { Id = "service-queue", From = "service", To = "queue", Label = Text["PrimitiveSamples_GraphWrites"] },
                new() { Id = "service-cache", From = "service", To = "cache", Label = Text["PrimitiveSamples_GraphReads"], Dashed = true },
                new() { Id = "service-store", From = "service", To = "store", Label = Text["PrimitiveSamples_GraphReads"], Tone = StatusTone.Error },
                new() { Id = "queue-store", From = "queue", To = "store", Label = Text["PrimitiveSamples_GraphWrites"] },
                new() { Id = "store-archive", From = "store", To = "archive", Dashed = true },
            };
            // This builds a chain rather than a fan. With at = 1 the edge goes from archive to
            // ReplicaId(1), and with at = 2 it goes from ReplicaId(1) to ReplicaId(2), and so on.
            // Edge ids run from replicates-1 to replicates-16.
            foreach (var at in Enumerable.Range(1, Replicas))
            {
                edges.Add(new GraphEdge
                {
                    Id = $"replicates-{at}",
                    From = at == 1 ? "archive" : ReplicaId(at - 1),
                    To = ReplicaId(at),
                });
            }

            return edges;
        }
    }

    /// <summary>
    /// This rebuilds the rows from the sample nodes with the current expanded and checked sets. It
    /// must run after either set is replaced, or the rows stay on the old state.
    /// </summary>
    private void LayOutTheTree() => _treeRows = TreeRows.Of(
            ItemsOf(_treeNodes),
            _treeExpanded,
            _treeChecked);

    /// <summary>
    /// The fields tree has no checked set, but it has two extra columns. The value column is fixed
    /// at width 200, and the type column takes the default width.
    /// </summary>
    private void LayOutTheFields() => _fieldsRows = TreeRows.Of(
            FieldsOf(Fields),
            _fieldsExpanded,
            columns: [new() { Key = "value", Label = Text["PrimitiveSamples_ColumnValue"], Width = 200 },
                      new() { Key = "type", Label = Text["PrimitiveSamples_ColumnType"] }]);

    /// <summary>
    /// The new set is stored before the layout runs, and the rows are rebuilt before the counter is
    /// bumped. This way the bump follows rows that already reflect the change.
    /// </summary>
    private void ExpandInTheTree(IReadOnlySet<string> expanded)
    {
        _treeExpanded = expanded;
        LayOutTheTree();
        Redraw(_treeDrawn);
    }

    /// <summary>
    /// This follows the same order as expanding, but with the checked keys; both handlers bump the
    /// same _treeDrawn counter.
    /// </summary>
    private void CheckInTheTree(IReadOnlySet<string> checkedKeys)
    {
        _treeChecked = checkedKeys;
        LayOutTheTree();
        Redraw(_treeDrawn);
    }

    /// <summary>
    /// This handler uses the fields tree's own set and counter, so expanding here leaves the sample
    /// tree's counter unchanged.
    /// </summary>
    private void ExpandTheFields(IReadOnlySet<string> expanded)
    {
        _fieldsExpanded = expanded;
        LayOutTheFields();
        Redraw(_fieldsTreeDrawn);
    }

    /// <summary>
    /// The counter goes up by one through Update, for example from 3 to 4. Only the change matters,
    /// not the value itself.
    /// </summary>
    private static void Redraw(ObservedState<int> sample) =>
        sample.Update(drawn => drawn + 1);

    /// <summary>
    /// Returning false suppresses every re-render after the first. Handlers here change state and
    /// bump counters instead of relying on StateHasChanged for this component.
    /// </summary>
    protected override bool ShouldRender() => false;
}
