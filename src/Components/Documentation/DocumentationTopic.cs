namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// One topic of documentation, which is what the program knows of it whatever a product of it writes.
/// </summary>
/// <param name="Key">The thing in the program the topic is of.</param>
/// <param name="Slug">The link's word, under which the topic's texts are named.</param>
/// <param name="Captured">
/// Whether the topic has a capture, in which case the edition is refused where the capture has no
/// alternate text.
/// </param>
/// <param name="Help">The help that explains the topic further, as their addresses are registered.</param>
/// <remarks>
/// The text of a topic is not in code but in the product's own localization tables under the slug and
/// a part of it.
/// </remarks>
internal sealed record DocumentationTopic
{
    /// <inheritdoc cref="DocumentationTopic" />
    public required String Key { get; init; }

    /// <inheritdoc cref="DocumentationTopic" />
    public required String Slug { get; init; }

    /// <inheritdoc cref="DocumentationTopic" />
    public required Boolean Captured { get; init; }

    /// <inheritdoc cref="DocumentationTopic" />
    public required IReadOnlyList<String> Help { get; init; }
}
