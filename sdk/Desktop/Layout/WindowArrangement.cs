using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>
/// How the tool windows of one scope's main window are arranged: where each is and whether it is
/// open, which one is maximized, and the app's own splits, toggles and columns. It never changes:
/// every change answers a new arrangement.
/// </summary>
public sealed class WindowArrangement
{
    /// <summary>Where a tool window that the arrangement does not name yet is: closed, docked on the left.</summary>
    private static readonly ToolWindowPosition Unplaced = new()
    {
        Side = ToolWindowSide.Left,
        Mode = ToolWindowMode.Docked,
        Size = ToolWindowSizing.Unmeasured(ToolWindowSide.Left).Default,
    };

    /// <summary>The arrangement of a scope that has none saved: every tool window closed.</summary>
    public static WindowArrangement Empty { get; } = new(null, null, null, null, null, null);

    [JsonConstructor]
    public WindowArrangement(
        string? maximized,
        IReadOnlyDictionary<string, ToolWindowPosition>? toolWindows,
        IReadOnlyDictionary<string, double>? splits,
        IReadOnlyDictionary<string, bool>? toggles,
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>>? columns,
        IReadOnlyDictionary<string, IReadOnlySet<string>>? hiddenColumns)
    {
        Maximized = maximized;
        ToolWindows = toolWindows ?? new Dictionary<string, ToolWindowPosition>(StringComparer.Ordinal);
        Splits = splits ?? new Dictionary<string, double>(StringComparer.Ordinal);
        Toggles = toggles ?? new Dictionary<string, bool>(StringComparer.Ordinal);
        Columns = columns ?? new Dictionary<string, IReadOnlyDictionary<string, int>>(StringComparer.Ordinal);
        HiddenColumns = hiddenColumns ?? new Dictionary<string, IReadOnlySet<string>>(StringComparer.Ordinal);
    }

    /// <summary>The maximized tool window's name, or <see langword="null"/>.</summary>
    public string? Maximized { get; }

    /// <summary>The tool windows given a position, by name.</summary>
    public IReadOnlyDictionary<string, ToolWindowPosition> ToolWindows { get; }

    /// <summary>The app's split fractions, by key.</summary>
    public IReadOnlyDictionary<string, double> Splits { get; }

    /// <summary>The app's toggles, by key.</summary>
    public IReadOnlyDictionary<string, bool> Toggles { get; }

    /// <summary>The app's column widths, by table and column.</summary>
    public IReadOnlyDictionary<string, IReadOnlyDictionary<string, int>> Columns { get; }

    /// <summary>The app's hidden columns, by table.</summary>
    public IReadOnlyDictionary<string, IReadOnlySet<string>> HiddenColumns { get; }

    /// <summary>Where <paramref name="name"/> is; one the arrangement names not is closed, docked on the left.</summary>
    public ToolWindowPosition PositionOf(string name) =>
        ToolWindows.TryGetValue(name, out ToolWindowPosition? at) ? at : Unplaced;

    public WindowArrangement WithMaximized(string? maximized) =>
        maximized == Maximized ? this : new(maximized, ToolWindows, Splits, Toggles, Columns, HiddenColumns);

    /// <summary>
    /// Opens <paramref name="name"/>. A docked window hides the other docked windows on its side,
    /// but those tiled with it when it is tiled itself.
    /// </summary>
    public WindowArrangement Opened(string name) => Placed(name, PositionOf(name) with { IsOpen = true });

    public WindowArrangement Hidden(string name) =>
        PositionOf(name).IsOpen ? Placed(name, PositionOf(name) with { IsOpen = false }) : this;

    /// <summary>Sizes <paramref name="name"/> <paramref name="size"/> px across its dock.</summary>
    public WindowArrangement Resized(string name, int size) => Placed(name, PositionOf(name) with { Size = size });

    /// <summary>Floats <paramref name="name"/> at <paramref name="bounds"/>, fitted into panes of <paramref name="width"/> by <paramref name="height"/>.</summary>
    public WindowArrangement FloatingAt(string name, ToolWindowBounds bounds, int width, int height)
    {
        ArgumentNullException.ThrowIfNull(bounds);
        return Placed(name, PositionOf(name) with { Mode = ToolWindowMode.Floating, Bounds = bounds.Within(width, height) });
    }

    /// <summary>Moves <paramref name="name"/> to <paramref name="side"/>, its button at <paramref name="order"/>, out of any stack it was tiled in.</summary>
    public WindowArrangement MovedTo(string name, ToolWindowSide side, int order) =>
        Placed(name, PositionOf(name) with { Side = side, Order = order, Share = null });

    /// <summary>
    /// Tiles <paramref name="partner"/> with <paramref name="name"/> in the stack of
    /// <paramref name="name"/>'s side, both docked and open.
    /// </summary>
    public WindowArrangement SplitWith(string partner, string name)
    {
        ToolWindowPosition mine = PositionOf(name) with { IsOpen = true, Mode = ToolWindowMode.Docked };
        mine = mine with { Share = mine.Share ?? 1 };
        ToolWindowPosition theirs = PositionOf(partner);
        theirs = theirs with
        {
            IsOpen = true,
            Mode = ToolWindowMode.Docked,
            Side = mine.Side,
            Share = theirs.Side == mine.Side ? theirs.Share ?? 1 : 1,
        };
        return Placed(partner, theirs).Placed(name, mine);
    }

    public WindowArrangement InMode(string name, ToolWindowMode mode) => Placed(name, PositionOf(name) with { Mode = mode });

    private WindowArrangement Placed(string name, ToolWindowPosition at)
    {
        ArgumentNullException.ThrowIfNull(name);
        var windows = new Dictionary<string, ToolWindowPosition>(ToolWindows, StringComparer.Ordinal) { [name] = at };
        if (at is { IsOpen: true, Mode: ToolWindowMode.Docked })
        {
            foreach ((string other, ToolWindowPosition there) in ToolWindows)
            {
                // One docked window shows on a side at a time, unless both are tiled in its stack.
                if (other != name && there is { IsOpen: true, Mode: ToolWindowMode.Docked } && there.Side == at.Side &&
                    (at.Share is null || there.Share is null))
                {
                    windows[other] = there with { IsOpen = false };
                }
            }
        }

        return new WindowArrangement(Maximized, windows, Splits, Toggles, Columns, HiddenColumns);
    }
}
