/*
 * Holds the sample data and handlers behind a screen that shows the UI primitives. Most handlers
 * change one piece of screen state and then call Redraw with the matching drawn value, so only
 * that section of the screen is redrawn. Sample lists such as time lanes, tabs, popup menus,
 * projects and chart points are rebuilt on each call from Text lookups, and the time lanes are
 * placed relative to _chartTo. _menu holds the name of the one open menu, and every section that
 * can show a menu is redrawn when it changes. The toolbar menu is rebuilt into _toolbarMenuLines
 * whenever the chosen colour changes, so its check mark follows the choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Editor;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Components.Trees;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

public sealed partial class PrimitiveSamples
{
    /// <summary>
    /// The lane items of the release drawing, placed a few minutes behind
    /// the chart window so the drawing reads the same, whenever it is
    /// looked at.
    /// </summary>
    private IReadOnlyList<TimeLane> TimeLaneSamples => new[]
    {
        new TimeLane
        {
            // Every Start and End below is an offset back from _chartTo, so the lanes shift
            // whenever it does; rollout has no End and is marked Open instead.
            Key = "release",
            Label = Text["PrimitiveSamples_TimeLanesRelease"],
            Caption = Text["PrimitiveSamples_TimeLanesReleaseCaption"],
            Items =
            [
                new TimeLaneItem
                {
                    Key = "released",
                    Label = Text["PrimitiveSamples_TimeLanesReleased"],
                    Start = _chartTo.AddMinutes(-50),
                    Tone = StatusTone.Accent
                },
                new TimeLaneItem
                {
                    Key = "rollout",
                    Label = Text["PrimitiveSamples_TimeLanesRollout"],
                    Start = _chartTo.AddMinutes(-20),
                    Open = true,
                    Tone = StatusTone.Information
                }
            ]
        },
        new TimeLane
        {
            Key = "jobs",
            Label = Text["PrimitiveSamples_TimeLanesJobs"],
            Caption = Text["PrimitiveSamples_TimeLanesJobsCaption"],
            Items =
            [
                new TimeLaneItem
                {
                    // Backup is the only item with both ends, spanning the 15 minutes from -45 to
                    // -30; failed carries a Count of 2.
                    Key = "backup",
                    Label = Text["PrimitiveSamples_TimeLanesBackup"],
                    Start = _chartTo.AddMinutes(-45),
                    End = _chartTo.AddMinutes(-30),
                    Tone = StatusTone.Accent
                },
                new TimeLaneItem
                {
                    Key = "failed",
                    Label = Text["PrimitiveSamples_TimeLanesFailed"],
                    Start = _chartTo.AddMinutes(-15),
                    Tone = StatusTone.Error,
                    Count = 2
                }
            ]
        },
        new TimeLane
        {
            Key = "alerts",
            Label = Text["PrimitiveSamples_TimeLanesAlerts"],
            Caption = Text["PrimitiveSamples_TimeLanesAlertsCaption"],
            Items =
            [
                new TimeLaneItem
                {
                    // Note has no Tone; the three slow items share one label and start five
                    // seconds apart at -25 minutes, giving a cluster of nearly coincident items in
                    // one lane.
                    Key = "note",
                    Label = Text["PrimitiveSamples_TimeLanesNote"],
                    Start = _chartTo.AddMinutes(-40)
                },
                new TimeLaneItem
                {
                    Key = "slow-1",
                    Label = Text["PrimitiveSamples_TimeLanesSlow"],
                    Start = _chartTo.AddMinutes(-25),
                    Tone = StatusTone.Warning
                },
                new TimeLaneItem
                {
                    Key = "slow-2",
                    Label = Text["PrimitiveSamples_TimeLanesSlow"],
                    Start = _chartTo.AddMinutes(-25).AddSeconds(5),
                    Tone = StatusTone.Warning
                },
                new TimeLaneItem
                {
                    Key = "slow-3",
                    Label = Text["PrimitiveSamples_TimeLanesSlow"],
                    Start = _chartTo.AddMinutes(-25).AddSeconds(10),
                    Tone = StatusTone.Warning
                }
            ]
        }
    };

    /// <summary>
    /// The files the editor keeps open, the settings one modified, so the
    /// sample tells the open and the changed style apart at a glance.
    /// </summary>
    private IReadOnlyList<EditorTabItem> SampleEditorTabs() =>
    [
        new EditorTabItem { Key = ReadmeTab, Label = Text["PrimitiveSamples_TabReadme"] },
        new EditorTabItem { Key = SettingsTab, Label = Text["PrimitiveSamples_TabSettings"], Modified = true }
    ];

    /// <summary>
    /// One file's options as the sample draws them, a submenu among the
    /// lines so the nested look is seen.
    /// </summary>
    private IReadOnlyList<PopupCell> EditorTabLines() =>
    [
        new PopupLine { Key = "PrimitiveSamples_CopyAs", Label = Text["PrimitiveSamples_CopyAs"], Icon = "general/copy",
            Children =
            [
                new PopupLine { Key = "PrimitiveSamples_CopyName", Label = Text["PrimitiveSamples_CopyName"] },
                new PopupLine { Key = "PrimitiveSamples_CopyPath", Label = Text["PrimitiveSamples_CopyPath"] }
            ] },
        new PopupLine { Key = "PrimitiveSamples_Reveal", Label = Text["PrimitiveSamples_Reveal"] }
    ];

    /// <summary>
    /// A flat two-line menu with no icons or children.
    /// </summary>
    private IReadOnlyList<PopupCell> MenuLines() =>
    [
        new PopupLine { Key = "PrimitiveSamples_Rename", Label = Text["PrimitiveSamples_Rename"] },
        new PopupLine { Key = "PrimitiveSamples_Duplicate", Label = Text["PrimitiveSamples_Duplicate"] }
    ];

    /// <summary>
    /// Builds the toolbar menu from _menuLines, a separator, and a Colour line. Its children are
    /// one line per project colour other than Automatic, then a separator, then Automatic last. All
    /// colour lines share ColourGroup, and only the line equal to _colour is checked.
    /// </summary>
    private IReadOnlyList<PopupCell> ToolbarMenuLines()
    {
        // The capacity assumes Automatic appears once in ProjectColors: the loop adds Count - 1
        // lines, then the separator and Automatic bring it to Count + 1. With five colours that is
        // 4 + 2 = 6.
        List<PopupCell> colours = new(ProjectColors.Count + 1);
        foreach (ProjectColor colour in ProjectColors)
        {
            // Automatic is skipped here so that it can be placed after the separator instead.
            if (colour == ProjectColor.Automatic)
            {
                continue;
            }
            colours.Add(new PopupLine
            {
                Key = ColourKey(colour),
                Label = Text[ColourKey(colour)],
                Project = new PopupLineProject { Initials = Text["PrimitiveSamples_Initials"], Color = colour },
                Checked = _colour == colour,
                Group = ColourGroup
            });
        }
        colours.Add(new PopupSeparator());
        colours.Add(new PopupLine
        {
            Key = ColourKey(ProjectColor.Automatic),
            Label = Text[ColourKey(ProjectColor.Automatic)],
            Checked = _colour == ProjectColor.Automatic,
            Group = ColourGroup
        });
        // _menuLines is spread first, so the plain lines stay above the colour submenu.
        return [.. _menuLines, new PopupSeparator(),
            new PopupLine { Key = "PrimitiveSamples_Colour", Label = Text["PrimitiveSamples_Colour"], Children = colours }];
    }

    /// <summary>
    /// The key serves both as the menu line key and as the Text lookup. Emerald, for example, gives
    /// "PrimitiveSamples_ColourEmerald".
    /// </summary>
    private static string ColourKey(ProjectColor colour) =>
        colour == ProjectColor.Automatic ? "PrimitiveSamples_ColourAutomatic" : $"PrimitiveSamples_Colour{colour}";

    /// <summary>
    /// Matches the key against every colour key; on a match it stores the colour, rebuilds the menu
    /// so the check moves, and redraws the menus. Press then records the key whether or not it
    /// named a colour.
    /// </summary>
    private void ChooseInTheMenu(string key)
    {
        foreach (ProjectColor colour in ProjectColors)
        {
            if (ColourKey(colour) == key)
            {
                _colour = colour;
                _toolbarMenuLines = ToolbarMenuLines();
                Redraw(_menusDrawn);
            }
        }
        Press(key);
    }

    /// <summary>
    /// Closes the menu and redraws every drawing that could open it, so
    /// none keeps it open.
    /// </summary>
    private void CloseTheMenu()
    {
        // Cleared before the redraw so that no section draws the menu as still open.
        _menu = null;
        RedrawTheMenus();
    }

    /// <summary>
    /// Redraws every drawing that can show a menu.
    /// </summary>
    private void RedrawTheMenus()
    {
        Redraw(_linksDrawn);
        Redraw(_toolbarDrawn);
        Redraw(_navigationDrawn);
        Redraw(_menusDrawn);
    }

    /// <summary>
    /// The graph menu is kept apart from _menu, so opening it does not close a toolbar menu; only
    /// the menus section is redrawn.
    /// </summary>
    private void OpenTheGraphMenu(GraphMenuRequest request)
    {
        _graphMenu = request;
        Redraw(_menusDrawn);
    }

    private void CloseTheGraphMenu()
    {
        _graphMenu = null;
        Redraw(_menusDrawn);
    }

    /// <summary>
    /// Prefixes the name with _ids, so "save" becomes "{_ids}-save".
    /// </summary>
    private string IdOf(string name) => $"{_ids}-{name}";

    private bool IsOpen(string name) => _menu == name;

    private void Open(string name)
    {
        // Toggles the menu: the same name again closes it, and another name replaces it, so at
        // most one menu is open.
        _menu = IsOpen(name) ? null : name;
        RedrawTheMenus();
    }

    private void ShowList(bool resizable)
    {
        // The highlight is reset to the first option each time the list opens. _list is null while
        // the list is closed, and true or false picks the resizable form.
        _listActive = 0;
        _list = resizable;
        Redraw(_listsDrawn);
    }

    private void ChooseInTheList(DropdownOption option)
    {
        // Keeps the chosen value and closes the list in the same step.
        _listOrder = option.Value;
        _list = null;
        Redraw(_listsDrawn);
    }

    private void ActivateInTheList(int index)
    {
        _listActive = index;
        Redraw(_listsDrawn);
    }

    private void DismissTheList()
    {
        _list = null;
        Redraw(_listsDrawn);
    }

    private void Confirm(string text)
    {
        // A null text becomes an empty string, so _confirmedEncoding is never null.
        _confirmedEncoding = text ?? string.Empty;
        Redraw(_listsDrawn);
    }

    private void Accept(string value)
    {
        // Takes the suggested value and turns the suggestion off.
        _suggestedOrder = value;
        _suggested = false;
        Redraw(_listsDrawn);
    }

    private void RedrawTheToolbar() => Redraw(_toolbarDrawn);

    private void RedrawTheFields() => Redraw(_fieldsDrawn);

    private void RedrawTheLists() => Redraw(_listsDrawn);

    private void RedrawTheChoices() => Redraw(_choicesDrawn);

    private void RedrawTheNavigation() => Redraw(_navigationDrawn);

    private void RedrawTheTree() => Redraw(_treeDrawn);

    private void RedrawTheFieldsTree() => Redraw(_fieldsTreeDrawn);

    private void RedrawTheGraph() => Redraw(_graphDrawn);

    private void RedrawTheLanes() => Redraw(_lanesDrawn);

    private void ToggleTheFilter()
    {
        _filtered = !_filtered;
        Redraw(_toolbarDrawn);
    }

    private void ToggleTheWrap()
    {
        _wrapped = !_wrapped;
        Redraw(_toolbarDrawn);
    }

    private void ChooseTheFile()
    {
        _file = Text["PrimitiveSamples_FileChosen"];
        Redraw(_fieldsDrawn);
    }

    private void CheckTheMixed(bool value)
    {
        // Any incoming value ends the mixed state, after which only _mixedChecked decides the box.
        _mixed = false;
        _mixedChecked = value;
        Redraw(_choicesDrawn);
    }

    private void CheckTheMixedCell(bool value)
    {
        _mixedCell = false;
        _mixedCellChecked = value;
        Redraw(_choicesDrawn);
    }

    private void ChooseTheSize(string value)
    {
        _size = value;
        Redraw(_choicesDrawn);
    }

    private void StopTheCopy()
    {
        _stopping = true;
        Redraw(_feedbackDrawn);
    }

    private void SelectInTheStripe(TooltipPlacement placement)
    {
        // Selecting the placement already selected clears the selection to null.
        _stripe = _stripe == placement ? null : placement;
        Redraw(_navigationDrawn);
    }

    private void SelectTheEditorTab(string key)
    {
        _editorTab = key;
        Redraw(_navigationDrawn);
    }

    private void SelectTheRow(string key)
    {
        _row = key;
        Redraw(_tableDrawn);
    }

    private void ResizeTheNames(int width)
    {
        // Resized returns a new column set, which replaces the old one.
        _columns = _columns.Resized(NameColumn, width);
        Redraw(_tableDrawn);
    }

    /// <summary>
    /// No Redraw here; Update is given a function of the previous count, for example 3 becomes 4.
    /// </summary>
    private void CountOne() => _observedCount.Update(count => count + 1);

    private void KeepRefreshing(bool refreshing)
    {
        _refreshing = refreshing;
        Redraw(_observedDrawn);
    }

    /// <summary>
    /// Returns a canceled task if cancellation was already requested. Otherwise it increments
    /// _readings atomically and returns the new value, so the first reading from 0 yields 1.
    /// Interlocked keeps overlapping calls from losing a count.
    /// </summary>
    private Task<int> ReadAgainAsync(CancellationToken cancellationToken) => cancellationToken.IsCancellationRequested
        ? Task.FromCanceled<int>(cancellationToken)
        : Task.FromResult(Interlocked.Increment(ref _readings));

    /// <summary>
    /// Invariant culture makes index 12 always give "replica-12".
    /// </summary>
    private static string ReplicaId(int index) => "replica-" + index.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// The two direction keys act as a single choice between them. Any other key toggles its
    /// membership in _shown: Remove returns false when the key is absent, and then it is added. The
    /// shown lines are rebuilt afterwards so they reflect the change.
    /// </summary>
    private void ChooseShown(string key)
    {
        if (key == AcrossDirection || key == DownDirection)
        {
            _shownDirection = key;
        }
        else if (!_shown.Remove(key))
        {
            _shown.Add(key);
        }
        _shownLines = ShownLines();
        Redraw(_toolbarDrawn);
    }

    /// <summary>
    /// Acts only on Enter with a non-blank search. It selects the first node, in list order, whose
    /// label contains the trimmed text, ignoring case under the current culture. If nothing
    /// matches, nothing changes.
    /// </summary>
    private async Task FindNodeAsync(KeyboardEventArgs key)
    {
        if (key.Key != "Enter" || string.IsNullOrWhiteSpace(_graphFind))
        {
            return;
        }
        // Trimming lets "  api " match a label such as "Api gateway".
        string needle = _graphFind.Trim();
        GraphNode? found = null;
        foreach (GraphNode node in _graphNodes)
        {
            if (node.Label.Contains(needle, StringComparison.CurrentCultureIgnoreCase))
            {
                found = node;
                break;
            }
        }
        if (found is null)
        {
            return;
        }
        _graphSelected = found.Id;
        Redraw(_graphDrawn);
        // Yields after the redraw so that it can run before the graph is asked to reveal the node.
        await Task.Yield();
        if (_graph is not null)
        {
            await _graph.RevealAsync(found.Id);
        }
    }

    private void Press(string key)
    {
        // Records the last key pressed; menus and the dialog both report through this field.
        _pressed = key;
        Redraw(_pressedDrawn);
    }

    private IReadOnlyList<TreeItem> ItemsOf(List<SampleNode> nodes)
    {
        List<TreeItem> items = new();
        // Each item built from the given nodes is copied with CanDrag set to accept any argument.
        items.AddRange(nodes.Select(node => ItemOf(node) with { CanDrag = static _ => true }));
        return items;
    }

    private IReadOnlyList<TreeItem> FieldsOf(IEnumerable<SampleField> fields)
    {
        List<TreeItem> items = new();
        items.AddRange(fields.Select(FieldOf));
        return items;
    }

    /// <summary>
    /// A folder this sample cannot alter refuses a move into it.
    /// </summary>
    private static bool CanMoveInTheTree(TreeMove move) => move.Parent != ReadOnlyFolder;

    /// <summary>
    /// Resolves the destination list first, using the root list when Parent is null. If the parent
    /// key is not found or the moved key is not found, the tree is left as it was.
    /// </summary>
    private void MoveInTheTree(TreeMove move)
    {
        List<SampleNode>? place = move.Parent is null ? _treeNodes : NodeOf(_treeNodes, move.Parent)?.Children;
        // Thanks to short-circuiting, Take runs only once a destination exists, so an unknown
        // parent removes nothing.
        if (place is null || Take(_treeNodes) is not { } node)
        {
            return;
        }
        // The position is clamped after removal. Moving into a list of 3 at position 5 inserts at
        // 3, which appends.
        place.Insert(Math.Clamp(move.Position, 0, place.Count), node);
        // Layout runs after the change so the redraw draws the new shape.
        LayOutTheTree();
        Redraw(_treeDrawn);

        // Searches depth first and removes the first node whose key matches, at any depth.
        SampleNode? Take(List<SampleNode> nodes)
        {
            for (int index = 0; index < nodes.Count; index++)
            {
                SampleNode candidate = nodes[index];
                if (candidate.Key == move.Key)
                {
                    nodes.RemoveAt(index);
                    return candidate;
                }
                if (candidate.Children is { } children && Take(children) is { } taken)
                {
                    return taken;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Depth-first search that returns the first node with the key, or null when no node has it.
    /// </summary>
    private static SampleNode? NodeOf(List<SampleNode> nodes, string key)
    {
        foreach (SampleNode node in nodes)
        {
            if (node.Key == key)
            {
                return node;
            }
            if (node.Children is { } children && NodeOf(children, key) is { } found)
            {
                return found;
            }
        }
        return null;
    }

    private IReadOnlyList<ProjectSwitcherEntry> SampleProjects() =>
    [
        new ProjectSwitcherEntry { Key = SampleProject, Name = Text["PrimitiveSamples_Project"], Initials = Text["PrimitiveSamples_Initials"], Color = ProjectColor.Emerald },
        new ProjectSwitcherEntry { Key = "other", Name = Text["PrimitiveSamples_OtherProject"], Initials = Text["PrimitiveSamples_OtherInitials"], Color = ProjectColor.Coral }
    ];

    private void AddEnvironment()
    {
        // The counter keeps growing with each addition, while the field is reset to the same new
        // environment name.
        _environmentsAdded++;
        _environment = Text["PrimitiveSamples_NewEnvironment"];
        Redraw(_fieldsDrawn);
    }

    private void OpenDialog()
    {
        // The message is copied in on every open, so each dialog starts from Message.
        _message = Message;
        _dialog = true;
        Redraw(_dialogDrawn);
    }

    /// <summary>
    /// Swaps the text between the shipped and the pending order, as a change
    /// made from outside, and flashes the lines that changed.
    /// </summary>
    private async Task ChangeFromOutsideAsync()
    {
        _shipped = !_shipped;
        string next = _shipped ? ShippedOrder : PendingOrder;
        IReadOnlyList<int> moved = ChangedLines.Between(_flashText, next);
        _flashText = next;
        Redraw(_flashDrawn);
        if (_flashPane is not null)
        {
            // Asked after the new text is drawn so the flashed lines match it.
            await _flashPane.FlashLinesAsync(moved);
        }
    }

    private void SubmitDialog()
    {
        // Press is recorded before closing, so the pressed label shows which way the dialog ended.
        Press("PrimitiveSamples_DialogSubmitted");
        _dialog = false;
        Redraw(_dialogDrawn);
    }

    private void CancelDialog()
    {
        Press("PrimitiveSamples_DialogCancelled");
        _dialog = false;
        Redraw(_dialogDrawn);
    }

    /// <summary>
    /// Only these four placements have text; any other throws.
    /// </summary>
    private static string TooltipKey(TooltipPlacement placement) => placement switch
    {
        TooltipPlacement.Below => "PrimitiveSamples_TooltipBelow",
        TooltipPlacement.BelowEnd => "PrimitiveSamples_TooltipBelowEnd",
        TooltipPlacement.Right => "PrimitiveSamples_TooltipRight",
        TooltipPlacement.Left => "PrimitiveSamples_TooltipLeft",
        _ => throw new ArgumentOutOfRangeException(nameof(placement), placement, "The placement is not one of a tooltip.")
    };

    /// <summary>
    /// Only Below and Right carry a badge.
    /// </summary>
    private static bool HasABadge(TooltipPlacement placement) => placement == TooltipPlacement.Below || placement == TooltipPlacement.Right;

    private static string StripeKey(TooltipPlacement placement) => placement switch
    {
        TooltipPlacement.Below => "PrimitiveSamples_StripeBelow",
        TooltipPlacement.BelowEnd => "PrimitiveSamples_StripeBelowEnd",
        TooltipPlacement.Right => "PrimitiveSamples_StripeRight",
        TooltipPlacement.Left => "PrimitiveSamples_StripeLeft",
        _ => throw new ArgumentOutOfRangeException(nameof(placement), placement, "The placement is not one of a tooltip.")
    };

    /// <summary>
    /// Builds a new list that flips Hidden on the series with the matching key and keeps the
    /// others. An unknown key leaves every series unchanged but still redraws.
    /// </summary>
    private void ToggleSeries(string key)
    {
        List<ChartSeries> updated = new();
        updated.AddRange(_chart.Select(series => series.Key == key ? series with { Hidden = !series.Hidden } : series));
        _chart = updated;
        DrawTheChart();
        Redraw(_chartDrawn);
    }

    /// <summary>
    /// The previous drawing is passed back in as the last argument, and the chart drawing is
    /// recomputed before the section is redrawn.
    /// </summary>
    private void DrawTheChart() => _chartDrawing = LineChartDrawing.Of(_chart, _chartFrom, _chartTo, ChartGuides, ChartMarks, ChartValueFormat.Number, 180, null, Clock.LocalTimeZone, _chartDrawing);

    /// <summary>
    /// A line over the last hour, low most of the way and jumping at its
    /// ends.
    /// </summary>
    private static IReadOnlyList<ChartPoint> PointsOf(DateTimeOffset now, double level, double swing)
    {
        // Takes 21 points at positions 0, 0.05 through 1, one every three minutes from an hour
        // before now up to now. With level 10 and swing 4, position 0.2 gives 10 - 4 × 0.8 = 6.8.
        // Position 0.25 returns to 10, and position 1 rises to 10 + 2 = 12.
        List<ChartPoint> points = new();
        points.AddRange(Enumerable.Range(0, 21).Select(index =>
        {
            double position = index / 20d;
            double value = position switch
            {
                < 0.25 => level - (swing * position / 0.25d),
                > 0.65 => level + (swing * 0.5d * (position - 0.65d) / 0.35d),
                _ => level
            };
            return new ChartPoint(now.AddMinutes(-60 + (position * 60)), value);
        }));
        return points;
    }
}
