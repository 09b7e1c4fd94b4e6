namespace Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>How a <see cref="SearchField"/> is drawn: on the surface, or in a box of its own.</summary>
public enum SearchFieldVariant
{
    Plain,
    Contained,
}
