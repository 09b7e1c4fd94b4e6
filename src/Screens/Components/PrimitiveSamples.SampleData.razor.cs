/*
 * Builds the starting state and fixed sample data for a component that shows many UI primitives,
 * and turns nested sample records into TreeItem hierarchies for tree views. The constructor seeds
 * zeroed ObservedState counters, empty collections, default selections and input texts, expanded
 * and checked key sets, and the SampleNode tree. ItemOf and FieldOf each map one record and pass
 * its children to ItemsOf or FieldsOf, and they resolve every label through Text using the
 * record's string key.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Lists;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Popups;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

public sealed partial class PrimitiveSamples : ComponentBase
{
    /// <summary>
    /// The expanded-key sets below hold keys that also appear in _treeNodes and Fields, so the
    /// trees open at those nodes when the component first draws.
    /// </summary>
    public PrimitiveSamples()
    {
        // Each drawn counter starts at 0 and gets null as its second argument, so every section
        // shares the same starting state.
        _pressedDrawn = new ObservedState<int>(0, null);
        _linksDrawn = new ObservedState<int>(0, null);
        _toolbarDrawn = new ObservedState<int>(0, null);
        _fieldsDrawn = new ObservedState<int>(0, null);
        _listsDrawn = new ObservedState<int>(0, null);
        _choicesDrawn = new ObservedState<int>(0, null);
        _feedbackDrawn = new ObservedState<int>(0, null);
        _dialogDrawn = new ObservedState<int>(0, null);
        _flashDrawn = new ObservedState<int>(0, null);
        _navigationDrawn = new ObservedState<int>(0, null);
        _tableDrawn = new ObservedState<int>(0, null);
        _treeDrawn = new ObservedState<int>(0, null);
        _fieldsTreeDrawn = new ObservedState<int>(0, null);
        _chartDrawn = new ObservedState<int>(0, null);
        _graphDrawn = new ObservedState<int>(0, null);
        _lanesDrawn = new ObservedState<int>(0, null);
        _menusDrawn = new ObservedState<int>(0, null);
        _observedDrawn = new ObservedState<int>(0, null);
        _observedCount = new ObservedState<int>(0, null);
        _refreshedCount = new ObservedState<int>(0, null);
        _refreshing = true;
        _orders = [];
        _sizes = [];
        _views = [];
        _viewsOfGlyphs = [];
        _rows = [];
        _shownLines = [];
        _editorTabs = [];
        _editorTabLines = [];
        // Any tab key gives an empty line list until something replaces this delegate.
        _linesOfATab = _ => [];
        _menuLines = [];
        _toolbarMenuLines = [];
        _projects = [];
        _graphNodes = [];
        _addShortcut = string.Empty;
        // The GUID in "N" format is 32 hex digits with no hyphens, so two instances of this
        // component never share the same id prefix.
        _ids = $"primitive-samples-{Guid.NewGuid():N}";
        // Both columns start 160 wide, and their keys must match the cell keys FieldOf writes,
        // such as "value".
        _columns = new TableColumns("primitive-samples", [(NameColumn, 160), ("value", 160)]);
        // The ordinal comparer makes lookups case-sensitive, so a key differing only in case
        // counts as a different entry.
        _shown = new HashSet<string>(StringComparer.Ordinal) { ShowIcons, ShowCaptions };
        _editorTab = ReadmeTab;
        _colour = ProjectColor.Violet;
        _filtered = true;
        _stripe = TooltipPlacement.Below;
        _name = string.Empty;
        _email = string.Empty;
        _password = string.Empty;
        _port = string.Empty;
        _address = string.Empty;
        _wrongAddress = string.Empty;
        _file = string.Empty;
        _notes = string.Empty;
        _cell = string.Empty;
        _environment = string.Empty;
        _toolbarSearch = string.Empty;
        _search = string.Empty;
        _unfound = string.Empty;
        _regex = true;
        _order = ByName;
        _hintedOrder = ByName;
        _refusedOrder = ByName;
        _cellOrder = ByName;
        _toolbarOrder = ByName;
        _listOrder = ByName;
        _suggestedOrder = ByName;
        _suggested = true;
        _encoding = "UTF-8";
        // UTF-7 is not one of the Encodings options, so this value matches no entry in that list.
        _wrongEncoding = "UTF-7";
        _remember = true;
        _mixed = true;
        _mixedCell = true;
        _size = SmallSize;
        _view = "list";
        _glyphView = "table";
        _copied = 3;
        _row = "first";
        _message = Message;
        _flashText = PendingOrder;
        _chart = [];
        _graphFind = string.Empty;
        _shownDirection = AcrossDirection;
        _treeExpanded = new HashSet<string>(StringComparer.Ordinal) { "documents" };
        _treeChecked = new HashSet<string>(StringComparer.Ordinal) { "notes" };
        // Both keys match SampleField keys in Fields, so the nested latitude field shows at first
        // draw because its parent and grandparent are open.
        _fieldsExpanded = new HashSet<string>(StringComparer.Ordinal) { "address", "address/geo" };
        _treeRows = TreeRows.Empty;
        _fieldsRows = TreeRows.Empty;

        // Folders carry a child list and leaves carry null. Every folder here has at least one
        // child, so ItemOf's placeholder branch applies only to a folder whose list is empty.
        _treeNodes =
        [
            new SampleNode("documents", "PrimitiveSamples_TreeDocuments",
            [
                new SampleNode("notes", "PrimitiveSamples_TreeNotes", null),
                new SampleNode("plan", "PrimitiveSamples_TreePlan", null)
            ]),
            new SampleNode("archive", "PrimitiveSamples_TreeArchive",
            [
                new SampleNode("old", "PrimitiveSamples_TreeOld", null)
            ]),
            new SampleNode(ReadOnlyFolder, "PrimitiveSamples_TreeReadOnly",
            [
                new SampleNode("locked", "PrimitiveSamples_TreeLocked", null)
            ]),
            new SampleNode(ReadmeTab, "PrimitiveSamples_TreeReadme", null),
            new SampleNode("changelog", "PrimitiveSamples_TreeChangelog", null)
        ];
    }

    private static readonly IReadOnlyList<string> TheBars = ["system", MacOSBar, WindowsBar, WindowsMaximizedBar];

    /// <summary>
    /// At 500 ms this interval is half of RefreshEvery.
    /// </summary>
    public static readonly TimeSpan ObservedInterval = TimeSpan.FromMilliseconds(500);

    public static readonly TimeSpan RefreshEvery = TimeSpan.FromMilliseconds(1000);

    private static KeyShortcut SaveShortcut { get; } = new()
    {
        Key = "S",
        Command = true
    };

    private static KeyShortcut RunShortcut { get; } = new()
    {
        Key = "Enter",
        Command = true
    };

    private static KeyShortcut RefreshShortcut { get; } = new()
    {
        Key = "R",
        Command = true
    };

    /// <summary>
    /// Every option uses the same text for Value and Label, so the starting _encoding of "UTF-8"
    /// selects the first entry.
    /// </summary>
    private static IReadOnlyList<DropdownOption> Encodings { get; } =
    [
        new DropdownOption { Value = "UTF-8", Label = "UTF-8" },
        new DropdownOption { Value = "UTF-16", Label = "UTF-16" },
        new DropdownOption { Value = "ISO-8859-1", Label = "ISO-8859-1" },
        new DropdownOption { Value = "ASCII", Label = "ASCII" }
    ];

    private static readonly IReadOnlyList<TooltipPlacement> TooltipPlacements =
        [TooltipPlacement.Below, TooltipPlacement.BelowEnd, TooltipPlacement.Right, TooltipPlacement.Left];

    /// <summary>
    /// Enum.GetValues returns the values sorted by their underlying numbers, so the list follows
    /// the enum's numeric order.
    /// </summary>
    private static readonly IReadOnlyList<ProjectColor> ProjectColors =
        Enum.GetValues<ProjectColor>();

    /// <summary>
    /// Each key is the parent's key plus a slash and a segment, for example "address/geo/latitude".
    /// Object-typed fields have a null Value and carry children instead.
    /// </summary>
    private static readonly SampleField[] Fields =
    [
        new SampleField("id", "PrimitiveSamples_FieldId", "PrimitiveSamples_FieldIdValue", "PrimitiveSamples_TypeInteger", null),
        new SampleField("status", "PrimitiveSamples_FieldStatus", "PrimitiveSamples_FieldStatusValue", "PrimitiveSamples_TypeString", null),
        new SampleField("address", "PrimitiveSamples_FieldAddress", null, "PrimitiveSamples_TypeObject",
        [
            new SampleField("address/city", "PrimitiveSamples_FieldCity", "PrimitiveSamples_FieldCityValue", "PrimitiveSamples_TypeString", null),
            new SampleField("address/geo", "PrimitiveSamples_FieldGeo", null, "PrimitiveSamples_TypeObject",
            [
                new SampleField("address/geo/latitude", "PrimitiveSamples_FieldLatitude", "PrimitiveSamples_FieldLatitudeValue", "PrimitiveSamples_TypeDouble", null)
            ])
        ]),
        new SampleField("note", "PrimitiveSamples_FieldNote", "PrimitiveSamples_FieldNoteValue", "PrimitiveSamples_TypeString", null)
    ];

    private sealed record SampleNode(string Key, string Label, List<SampleNode>? Children);

    private sealed record SampleField(string Key, string Label, string? Value, string Type, SampleField[]? Children);

    /// <summary>
    /// A null child list marks a leaf with a text icon, and a list marks a folder. For example,
    /// "documents" gets the folder icon and its two children through ItemsOf. A folder with an
    /// empty list gets one placeholder child keyed "&lt;key&gt;/empty", so it can still show an
    /// entry. Only the ReadOnlyFolder key is made uncheckable.
    /// </summary>
    private TreeItem ItemOf(SampleNode node)
    {
        return new TreeItem
        {
            Key = node.Key,
            Label = Text[node.Label],
            Icon = node.Children is null ? "fileTypes/text" : "nodes/folder",
            Uncheckable = node.Key == ReadOnlyFolder,
            Children = node.Children is null
                ? null
                : node.Children.Count == 0
                    ? [new TreeItem { Key = $"{node.Key}/empty", Label = Text["PrimitiveSamples_TreeEmpty"], Placeholder = true }]
                    : ItemsOf(node.Children)
        };
    }

    /// <summary>
    /// A field with a value gets a "value" cell and a muted "type" cell. For example, "id" shows
    /// both. "address" has a null Value, so it shows only the muted type, and its children go
    /// through FieldsOf.
    /// </summary>
    private TreeItem FieldOf(SampleField field)
    {
        return new TreeItem
        {
            Key = field.Key,
            Label = Text[field.Label],
            Cells = field.Value is null
                ? new Dictionary<string, TreeCell>
                {
                    ["type"] = new() { Text = Text[field.Type], Muted = true }
                }
                : new Dictionary<string, TreeCell>
                {
                    ["value"] = new() { Text = Text[field.Value] },
                    ["type"] = new() { Text = Text[field.Type], Muted = true }
                },
            Children = field.Children is null ? null : FieldsOf(field.Children)
        };
    }
}
