namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// What a product declares of its documentation.
/// </summary>
/// <param name="Product">The product's key.</param>
/// <remarks>
/// A product's name is part of the product, and it is declared once instead of being carried into
/// every topic of the declaration.
/// </remarks>
internal sealed record DocumentationRegistration
{
    /// <inheritdoc cref="DocumentationRegistration" />
    public required String Product { get; init; }
}
