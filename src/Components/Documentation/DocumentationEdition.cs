namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// An <strong>edition</strong> of a <strong>documentation</strong>: the
/// <strong>captures</strong> it answers with in a <strong>culture</strong>, with the
/// <strong>product</strong> keying them all.
/// </summary>
public sealed record DocumentationEdition
{
    /// <summary>The culture the <strong>captures</strong> were answered in of.</summary>
    public required string Culture { get; init; }

    /// <summary>
    /// The <strong>product</strong> keying all of the captures — its <strong>first</strong>
    /// part of their keys.
    /// </summary>
    public required string Product { get; init; }

    /// <summary>The captures of the <strong>application</strong>, in their order.</summary>
    public required IReadOnlyList<DocumentedTopic> Topics { get; init; }
}
