using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>One cell of a <see cref="Popup"/>: a line, a separator or a header.</summary>
public abstract record PopupCell;

/// <summary>A line that is chosen by its <see cref="Key"/>.</summary>
public sealed record PopupLine : PopupCell
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    /// <summary>The kit icon shown before the label.</summary>
    public string? Icon { get; init; }

    public bool Checked { get; init; }

    /// <summary>The lines of one group exclude each other: they are checked as radio buttons.</summary>
    public string? Group { get; init; }

    /// <summary>The lines of the line's own popup, opened beside it.</summary>
    public IReadOnlyList<PopupCell>? Children { get; init; }

    /// <summary>The project initials shown before the label.</summary>
    public PopupLineProject? Project { get; init; }

    public KeyShortcut? Shortcut { get; init; }
}

/// <summary>A line between the groups of lines.</summary>
public sealed record PopupSeparator : PopupCell;

/// <summary>The heading of the lines under it; it is not chosen.</summary>
public sealed record PopupHeader : PopupCell
{
    public required string Text { get; init; }
}

/// <summary>The initials of a project, on its colour, in a <see cref="PopupLine"/>.</summary>
public sealed record PopupLineProject
{
    public required string Initials { get; init; }

    public ProjectColor Color { get; init; }
}

/// <summary>Where a <see cref="Popup"/> opens: beside an element of the page, or at a point of the window.</summary>
public sealed record PopupOrigin
{
    private PopupOrigin(string? elementId, double x, double y)
    {
        ElementId = elementId;
        X = x;
        Y = y;
    }

    /// <summary>The element the popup opens under; null for a point.</summary>
    public string? ElementId { get; }

    public double X { get; }

    public double Y { get; }

    public static PopupOrigin Beside(string elementId) => new(elementId, 0, 0);

    public static PopupOrigin At(double clientX, double clientY) => new(null, clientX, clientY);
}
