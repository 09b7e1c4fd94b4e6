namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// A <strong>documentation</strong>'s own answer to the <strong>culture</strong> of a
/// <strong>window</strong>, an <strong>edition</strong> of it whenever it has anything of that
/// culture, a <strong>refusal</strong> of it otherwise — never both, never neither.
/// </summary>
/// <remarks>
/// It's what the <strong>shell</strong> of the <strong>studio</strong> asks of it, one per
/// documentation, the answer of the <strong>first</strong> one it has of it. The refusal is a
/// <strong>key</strong>, the one the <strong>service</strong> of the <strong>window</strong>
/// localizes — the <strong>documentation</strong> has no locale of its own.
/// </remarks>
internal sealed record DocumentationAnswer
{
    /// <summary>The <strong>edition</strong> of the culture asked of, whenever there is one.</summary>
    public DocumentationEdition? Edition { get; init; }

    /// <summary>
    /// The key of the message of the <strong>window</strong> explaining why there is no edition
    /// of the culture asked of — always set exactly when there is none.
    /// </summary>
    public string? Refusal { get; init; }
}
