using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Ui.Components.Charts;

/// <summary>One measured value at one time.</summary>
public readonly record struct ChartPoint(DateTimeOffset At, double Value);

/// <summary>One line of a chart; a hidden series keeps its legend entry but draws no line.</summary>
public sealed record ChartSeries
{
    public required string Key { get; init; }

    public required string Name { get; init; }

    public IReadOnlyList<ChartPoint> Points { get; init; } = [];

    public bool Dashed { get; init; }

    public bool Hidden { get; init; }
}

/// <summary>A labelled horizontal line at a value, such as a limit.</summary>
public sealed record ChartGuide
{
    public required string Name { get; init; }

    public double Value { get; init; }
}

/// <summary>An event on the time axis: a line at <see cref="At"/>, or a band up to <see cref="End"/>.</summary>
public sealed record ChartMark
{
    public required string Key { get; init; }

    public required string Label { get; init; }

    public DateTimeOffset At { get; init; }

    public DateTimeOffset? End { get; init; }

    public StatusTone Tone { get; init; }
}

/// <summary>How a chart writes the values on its axis.</summary>
public enum ChartValueFormat
{
    Number,
}
