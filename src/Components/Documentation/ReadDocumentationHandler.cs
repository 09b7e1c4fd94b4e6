using System.Globalization;
using System.Text.Json;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// The read-off of the edition as a query.
/// </summary>
internal sealed class ReadDocumentationHandler(DocumentationTopics topics) : IQueryHandler<ReadDocumentation, String>
{
    public Task<String> HandleAsync(ReadDocumentation query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        cancellationToken.ThrowIfCancellationRequested();

        // The topics are read off in the culture the query names rather than in the culture this
        // handler runs in, and the handler's own culture is put back afterwards.
        var culture = CultureInfo.CurrentUICulture;
        // GetCultureInfo throws CultureNotFoundException for an unknown name, before the culture
        // is changed and outside the refusal below.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(query.Culture);

        DocumentationAnswer answer;

        try
        {
            // A missing text or unaddressed help becomes a refusal carried in the answer, so the
            // caller always receives JSON rather than an exception.
            answer = new DocumentationAnswer { Edition = topics.Read() };
        }
        catch (InvalidOperationException error)
        {
            answer = new DocumentationAnswer { Refusal = error.Message };
        }
        finally
        {
            // Restored even when reading fails in some other way, so a failed read leaves this
            // thread's culture as it was.
            CultureInfo.CurrentUICulture = culture;
        }

        return Task.FromResult(JsonSerializer.Serialize(answer, DocumentationJsonContext.Default.DocumentationAnswer));
    }
}
