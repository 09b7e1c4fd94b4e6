namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>One choice of a <see cref="Dropdown"/>.</summary>
public sealed record DropdownOption
{
    public required string Value { get; init; }

    public required string Label { get; init; }
}

/// <summary>One segment of a <see cref="SegmentedControl"/>.</summary>
public sealed record SegmentedOption
{
    public required string Value { get; init; }

    public required string Label { get; init; }

    public string? Icon { get; init; }

    public bool Disabled { get; init; }
}
