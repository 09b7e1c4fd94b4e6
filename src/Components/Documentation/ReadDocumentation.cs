using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// Asks for the edition, in the culture the user is reading in.
/// </summary>
/// <remarks>
/// The culture travels with the query, since the handler reads the topics in the culture named here
/// rather than in the one it runs in.
/// </remarks>
/// <param name="Culture">The culture the user is reading in.</param>
internal sealed record ReadDocumentation(String Culture) : IQuery<String>;
