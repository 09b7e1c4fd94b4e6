using Jalronor.Sdk.Desktop.Layout;
using Jalronor.Sdk.Ui.Components.Shell;

namespace Jalronor.Sdk.Desktop.Ui.Screens.MainWindow;

/// <summary>
/// What the Desktop edition lays out for one arrangement of its tool windows.
/// </summary>
internal sealed partial class DesktopArrangement
{
    /// <summary>
    /// Taken until the window is measured.
    /// </summary>
    private const int UnmeasuredWidth = 1200;
    private const int UnmeasuredHeight = 700;

    private readonly Dictionary<string, MainWindowToolWindow> _declared;
    private readonly Side[] _sides;
    private readonly Dictionary<string, int?> _shares;
    private readonly int? _width;
    private readonly int? _height;

    /// <summary>
    /// The open undocked tool windows beside the editor (those not on the bottom dock), in their
    /// arrangement order.
    /// </summary>
    public IReadOnlyList<MainWindowToolWindow> UndockedOpenBeside { get; private init; } = [];

    /// <summary>
    /// The open undocked tool windows under the editor (those on the bottom dock).
    /// </summary>
    public IReadOnlyList<MainWindowToolWindow> UndockedOpenUnder { get; private init; } = [];

    /// <summary>
    /// Every open undocked tool window.
    /// </summary>
    public IReadOnlyList<MainWindowToolWindow> UndockedOpen { get; private init; } = [];

    /// <summary>
    /// The open tool windows that float.
    /// </summary>
    public IReadOnlyList<MainWindowToolWindow> FloatingOpen { get; private init; } = [];

    private DesktopArrangement(
        WindowArrangement arrangement,
        Dictionary<string, MainWindowToolWindow> declared,
        Side[] sides,
        int? width,
        int? height)
    {
        Arrangement = arrangement;
        _declared = declared;
        _sides = sides;
        _width = width;
        _height = height;
        // Ordinal keys, the same as the declared map, so name lookups agree on case.
        _shares = new Dictionary<string, int?>(StringComparer.Ordinal);
    }

    /// <summary>
    /// The arrangement it lays out.
    /// </summary>
    public WindowArrangement Arrangement { get; }

    /// <summary>
    /// The maximized tool window's <b>name</b>, or <see langword="null"/>.
    /// </summary>
    public string? Maximized { get; private init; }

    /// <summary>
    /// Whether the maximized tool window is on the bottom dock, which hides the top.
    /// </summary>
    public bool IsTheTopHidden
    {
        // Only a maximized window on the bottom dock hides the top. One maximized on the left or
        // right leaves it shown.
        get => Maximized is not null && PositionOf(Maximized).Side == ToolWindowSide.Bottom;
    }

    /// <summary>
    /// The size this lays out against.
    /// </summary>
    public (int Width, int Height) Panes => (_width ?? UnmeasuredWidth, _height ?? UnmeasuredHeight);

    /// <summary>
    /// Reads <paramref name="arrangement"/> as a Desktop layout — naming each tool window with
    /// <paramref name="toolWindows"/>, measuring the windows with
    /// <paramref name="width"/> and <paramref name="height"/> (each left <see langword="null"/>
    /// until the window has been measured), and applying <paramref name="lengths"/> and
    /// <paramref name="fractions"/>.
    /// </summary>
    /// <exception cref="ArgumentNullException">
    /// Any of <paramref name="toolWindows"/>, <paramref name="arrangement"/>,
    /// <paramref name="lengths"/>, or <paramref name="fractions"/> is <see langword="null"/>.
    /// </exception>
    public static DesktopArrangement Of(
        IReadOnlyList<MainWindowToolWindow> toolWindows,
        WindowArrangement arrangement,
        int? width,
        int? height,
        IReadOnlyDictionary<ToolWindowSide, int> lengths,
        IReadOnlyDictionary<(ToolWindowSide Side, string Column), double> fractions)
    {
        ArgumentNullException.ThrowIfNull(toolWindows);
        ArgumentNullException.ThrowIfNull(arrangement);
        ArgumentNullException.ThrowIfNull(lengths);
        ArgumentNullException.ThrowIfNull(fractions);

        var declared = new Dictionary<string, MainWindowToolWindow>(
            toolWindows.Count,
            StringComparer.Ordinal);
        // One bucket per dock column, indexed by IndexOf: 0 left, 1 right, 2 for any other side.
        // Each entry keeps its declaration index so the sort below has a tie-breaker.
        var order = new List<(MainWindowToolWindow Window, int Index, ToolWindowPosition Where)>[3];
        for (var i = 0; i < order.Length; i++)
        {
            order[i] = new List<(MainWindowToolWindow, int, ToolWindowPosition)>();
        }

        var beside = new List<MainWindowToolWindow>();
        var under = new List<MainWindowToolWindow>();
        var undocked = new List<MainWindowToolWindow>();
        var floating = new List<MainWindowToolWindow>();
        for (var i = 0; i < toolWindows.Count; i++)
        {
            var window = toolWindows[i];
            // Later duplicates of a name overwrite earlier ones here. All of them still get a
            // button through the order buckets.
            declared[window.Name] = window;

            var where = arrangement.PositionOf(window.Name);
            // Every declared window gets a button on its side, open or closed. Only the open ones
            // go on into the lists below.
            order[IndexOf(where.Side)].Add((window, i, where));
            if (where.IsOpen)
            {
                // Only Undocked and Floating windows are listed here. Open docked windows are
                // gathered per side below instead.
                if (where.Mode == ToolWindowMode.Undocked)
                {
                    undocked.Add(window);
                    (where.Side == ToolWindowSide.Bottom ? under : beside).Add(window);
                }
                else if (where.Mode == ToolWindowMode.Floating)
                {
                    floating.Add(window);
                }
            }
        }

        // Laid out in their arrangement order, as their buttons are; OrderBy is stable, so ties keep the
        // declaration order.
        beside = [.. beside.OrderBy(window => arrangement.PositionOf(window.Name).Order)];
        under = [.. under.OrderBy(window => arrangement.PositionOf(window.Name).Order)];

        var sides = new Side[3];
        for (var i = 0; i < sides.Length; i++)
        {
            var entries = order[i];
            // Orders by each position's Order, and ties fall back to the index in toolWindows, so
            // windows sharing an Order keep their declaration order. For example, Orders 2, 1, 1
            // at indices 0, 1, 2 come out as indices 1, 2, 0.
            entries.Sort((one, other) =>
                one.Where.Order == other.Where.Order
                    ? one.Index.CompareTo(other.Index)
                    : one.Where.Order.CompareTo(other.Where.Order));
            var buttons = new MainWindowToolWindow[entries.Count];
            var docked = new List<MainWindowToolWindow>();
            for (var j = 0; j < entries.Count; j++)
            {
                buttons[j] = entries[j].Window;
                // Only windows that are both open and docked take room in the column. Closed ones
                // keep just their button.
                if (entries[j].Where is { IsOpen: true, Mode: ToolWindowMode.Docked })
                {
                    docked.Add(entries[j].Window);
                }
            }

            sides[i] = new Side { Buttons = buttons, DockedOpen = [.. docked] };
        }

        // Maximized is honoured only for a declared window that is open and docked. Otherwise it
        // becomes null, so no column or window is hidden.
        string? maximized = arrangement.Maximized;
        DesktopArrangement laid = new(arrangement, declared, sides, width, height)
        {
            UndockedOpenBeside = beside,
            UndockedOpenUnder = under,
            UndockedOpen = undocked,
            FloatingOpen = floating,
            Maximized = maximized is not null
                && declared.ContainsKey(maximized)
                && arrangement.PositionOf(maximized) is { IsOpen: true, Mode: ToolWindowMode.Docked }
                    ? maximized
                    : null,
        };
        // Runs on the finished instance, so the limits it reads use this layout's measured width
        // and height.
        laid.Share(lengths, fractions);
        return laid;
    }

    /// <summary>
    /// Looks <paramref name="name"/> up among the tool windows this was declared with, or returns
    /// <see langword="null"/> for one none is named.
    /// </summary>
    public MainWindowToolWindow? Find(string name) => _declared.GetValueOrDefault(name);

    /// <summary>
    /// The position the arrangement gives <paramref name="name"/>.
    /// </summary>
    public ToolWindowPosition PositionOf(string name) => Arrangement.PositionOf(name);

    /// <summary>
    /// Whether <paramref name="name"/> is open. A name none is given a position for counts as
    /// <b>closed</b>.
    /// </summary>
    public bool IsOpen(string name) =>
        Arrangement.ToolWindows.TryGetValue(name, out ToolWindowPosition where) && where.IsOpen;

    /// <summary>
    /// Every tool window the arrangement names on <paramref name="side"/>, open and closed alike,
    /// in its <see cref="ToolWindowPosition.Order"/> with ties broken by the declaration's own
    /// order — the buttons rendered there, not merely the open ones (see
    /// <see cref="DockedOpenOn"/> for the ones shown).
    /// </summary>
    public IReadOnlyList<MainWindowToolWindow> ButtonsOn(ToolWindowSide side) => _sides[IndexOf(side)].Buttons;

    /// <summary>
    /// The open <b>docked</b> tool windows the arrangement names on <paramref name="side"/>, in
    /// the same order as <see cref="ButtonsOn"/> — the windows rendered there.
    /// </summary>
    public IReadOnlyList<MainWindowToolWindow> DockedOpenOn(ToolWindowSide side) => _sides[IndexOf(side)].DockedOpen;

    /// <summary>
    /// Whether <paramref name="side"/> holds the maximized tool window.
    /// </summary>
    public bool IsMaximizedOn(ToolWindowSide side) => Maximized is not null && PositionOf(Maximized).Side == side;

    /// <summary>
    /// Whether the maximized tool window is on another dock column, which hides this one.
    /// </summary>
    public bool IsHiddenBySide(ToolWindowSide side) => Maximized is not null && PositionOf(Maximized).Side != side;

    /// <summary>
    /// Whether another tool window is the maximized one.
    /// </summary>
    public bool IsHiddenByTheMaximized(string name) => Maximized is not null && Maximized != name;

    /// <summary>
    /// What this arrangement lets the range driving one dock column be dragged over.
    /// </summary>
    /// <remarks>
    /// <see cref="ToolWindowSizing.Unmeasured"/> is taken where the window is not measured yet.
    /// </remarks>
    public ToolWindowLimits LimitsOn(ToolWindowSide side)
    {
        // The bottom dock is sized along the height and the side docks along the width. Each uses
        // only its own measurement, so a window measured in one direction can still report
        // unmeasured limits in the other.
        int? measured = ToolWindowSizing.IsUnder(side) ? _height : _width;
        return measured is { } length
            ? ToolWindowSizing.LimitsWithin(
                side,
                length,
                ToolWindowSizing.MinimumOn(side),
                ToolWindowSizing.EditorMinimumOn(side))
            : ToolWindowSizing.Unmeasured(side);
    }

    /// <summary>
    /// The tool window <see cref="SizeOn"/> speaks for on <paramref name="side"/>: the first open
    /// <b>docked</b> tool window the arrangement names on it, or — with none docked — its first
    /// one, or <see langword="null"/> on a column no tool window is named on.
    /// </summary>
    public MainWindowToolWindow? SizedOn(ToolWindowSide side)
    {
        Side at = _sides[IndexOf(side)];
        // Prefers the first open docked window. If there is none, it takes the first button even
        // when that window is closed, so a column's size survives closing all its windows.
        return at.DockedOpen.Length > 0 ? at.DockedOpen[0] : at.Buttons.Length > 0 ? at.Buttons[0] : null;
    }

    /// <summary>
    /// What this application lays a dock column out at: <see cref="SizedOn"/>'s size,
    /// forced into <see cref="LimitsOn"/>'s bounds, or those limits' default where no tool window
    /// is named on it.
    /// </summary>
    public int SizeOn(ToolWindowSide side) => SizedOn(side) is { } at
        ? Within(side, PositionOf(at.Name).Size)
        : LimitsOn(side).Default;

    /// <summary>
    /// What this application lays an <b>undocked</b> tool window out at — its own
    /// <see cref="ToolWindowPosition.Size"/>, forced into the limits of its side.
    /// </summary>
    public int UndockedSizeOf(string name)
    {
        // Uses the window's own side, so an undocked bottom window is bounded by the height
        // limits.
        ToolWindowPosition at = PositionOf(name);
        return Within(at.Side, at.Size);
    }

    /// <summary>
    /// The shares the open docked tool windows on <paramref name="side"/> are laid out with.
    /// </summary>
    public IReadOnlyList<int> SharesOn(ToolWindowSide side) => _sides[IndexOf(side)].Shares;

    /// <summary>
    /// The splitter limits between the open docked tool windows on <paramref name="side"/>.
    /// </summary>
    public IReadOnlyList<SplitterLimits> SplitsOn(ToolWindowSide side) => _sides[IndexOf(side)].Splits;

    /// <summary>
    /// The share <paramref name="name"/> is laid out with, or <see langword="null"/> for one
    /// that has none.
    /// </summary>
    public int? ShareOf(string name) => _shares.GetValueOrDefault(name);

    /// <summary>
    /// Whether this lays itself out the same as <paramref name="other"/>: the same maximized tool
    /// window, the same measurements, the same declared tool windows, the same positions, and the
    /// same shares on every side.
    /// </summary>
    public bool LaysOutAs(DesktopArrangement other)
    {
        ArgumentNullException.ThrowIfNull(other);

        // The cheap scalar checks come first. Declared windows are compared by name and by Equals,
        // and positions are compared per name, so two layouts count as different when only their
        // declarations differ.
        if (Maximized != other.Maximized || _width != other._width || _height != other._height ||
            !SameNames(_declared, other._declared) ||
            !Same(Arrangement.ToolWindows, other.Arrangement.ToolWindows))
        {
            return false;
        }

        // Shares are compared in order, so the same values listed in another order count as
        // different.
        for (var i = 0; i < _sides.Length; i++)
        {
            if (!_sides[i].Shares.AsSpan().SequenceEqual(other._sides[i].Shares))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Whether two window arrangements agree on their splits, toggles, columns and hidden columns.
    /// </summary>
    public static bool SameForTheApp(WindowArrangement one, WindowArrangement other)
    {
        ArgumentNullException.ThrowIfNull(one);
        ArgumentNullException.ThrowIfNull(other);

        // The same instance needs no comparison.
        if (ReferenceEquals(one, other))
        {
            return true;
        }

        // Counts are checked first so the loops below only have to look up keys one way. Equal
        // counts plus every key of one found in the other means both hold the same keys.
        if (!Same(one.Splits, other.Splits) ||
            !Same(one.Toggles, other.Toggles) ||
            one.Columns.Count != other.Columns.Count ||
            one.HiddenColumns.Count != other.HiddenColumns.Count)
        {
            return false;
        }

        foreach ((string path, IReadOnlyDictionary<string, int> column)
            in one.Columns)
        {
            // Matching column paths must hold equal per-column dictionaries, and each one is
            // compared by key and value.
            if (!other.Columns.TryGetValue(path, out IReadOnlyDictionary<string, int>? at)
                || !Same(column, at))
            {
                return false;
            }
        }

        foreach ((string path, IReadOnlySet<string> column)
            in one.HiddenColumns)
        {
            // Hidden columns are compared as sets, so the order of names inside them does not
            // matter.
            if (!other.HiddenColumns.TryGetValue(path, out IReadOnlySet<string>? at)
                || !column.SetEquals(at))
            {
                return false;
            }
        }

        return true;
    }

    private static bool Same<TValue>(
        IReadOnlyDictionary<string, TValue> one, IReadOnlyDictionary<string, TValue> other)
    {
        if (ReferenceEquals(one, other))
        {
            return true;
        }

        // With equal counts, finding every key of one in the other proves both hold the same keys.
        if (one.Count != other.Count)
        {
            return false;
        }

        foreach (KeyValuePair<string, TValue> item in one)
        {
            string name = item.Key;
            TValue value = item.Value;

            // Values are compared with the default equality comparer, so reference types without
            // their own Equals match only when they are the same instance.
            if (!other.TryGetValue(name, out TValue? otherValue) ||
                !EqualityComparer<TValue>.Default.Equals(value, otherValue))
            {
                return false;
            }
        }

        return true;
    }

    private static bool SameNames(Dictionary<string, MainWindowToolWindow> one, Dictionary<string, MainWindowToolWindow> other)
    {
        if (one.Count != other.Count)
        {
            return false;
        }

        foreach (KeyValuePair<string, MainWindowToolWindow> item in one)
        {
            string name = item.Key;
            MainWindowToolWindow value = item.Value;

            // Uses object.Equals, so two window instances match only if their type defines value
            // equality or they are the same instance.
            if (!other.TryGetValue(name, out MainWindowToolWindow? otherValue) || !Equals(value, otherValue))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Where a tool window on <paramref name="side"/> is kept — its index into
    /// <see cref="_sides"/>.
    /// </summary>
    private static int IndexOf(ToolWindowSide side) => side switch
    {
        ToolWindowSide.Left => 0,
        ToolWindowSide.Right => 1,
        _ => 2,
    };

    /// <summary>
    /// <paramref name="size"/>, kept within <paramref name="side"/>'s own limits.
    /// </summary>
    private int Within(ToolWindowSide side, int size)
    {
        ToolWindowLimits limits = LimitsOn(side);
        // The upper bound is raised to at least the minimum. When a small window makes the maximum
        // fall below the minimum, sizes come out at the minimum rather than causing int.Clamp to
        // throw.
        return int.Clamp(size, limits.Minimum, int.Max(limits.Minimum, limits.Maximum));
    }

    /// <summary>
    /// What lays one dock column out: the buttons on it and the open docked tool windows among
    /// them.
    /// </summary>
    private sealed class Side
    {
        /// <summary>
        /// Every tool window the arrangement names on this column, open and closed alike — the
        /// buttons rendered here.
        /// </summary>
        public required MainWindowToolWindow[] Buttons { get; init; }

        /// <summary>
        /// The open <b>docked</b> ones among <see cref="Buttons"/>, in the same order.
        /// </summary>
        public required MainWindowToolWindow[] DockedOpen { get; init; }

        /// <summary>
        /// The shares the open docked tool windows on this column are laid out with (see
        /// <see cref="DesktopArrangement.SharesOn"/>).
        /// </summary>
        public int[] Shares { get; set; } = [];

        /// <summary>
        /// The splitter limits between this dock column's open tool windows (see
        /// <see cref="DesktopArrangement.SplitsOn"/>).
        /// </summary>
        public SplitterLimits[] Splits { get; set; } = [];
    }
}
