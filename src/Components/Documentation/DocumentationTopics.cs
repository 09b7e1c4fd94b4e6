using System.Globalization;
using System.Resources;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// The topics of a product's documentation, read off into an edition in the culture the user is reading in.
/// </summary>
public sealed class DocumentationTopics
{
    private readonly String _product;
    private readonly IReadOnlyList<DocumentationTopic> _topics;
    private readonly IStringLocalizer _texts;
    private readonly HelpTopics? _help;

    internal DocumentationTopics(
        String product,
        IReadOnlyList<DocumentationTopic> topics,
        IStringLocalizer texts,
        HelpTopics? help)
    {
        _product = product;
        _topics = topics;
        _texts = texts;
        _help = help;
    }

    /// <summary>
    /// Reads off the edition, in the culture the user is reading in.
    /// </summary>
    /// <returns>The edition, all of it in the culture.</returns>
    /// <exception cref="InvalidOperationException">
    /// A topic has no text of the culture's own for one of its parts, or cites help that has no address.
    /// </exception>
    public DocumentationEdition Read()
    {
        // The culture is asked once, where the text is read rather than where it is stored.
        var culture = CultureInfo.CurrentUICulture;
        // Listed once per edition and shared by every topic, instead of being listed again for
        // each text read.
        var ownNames = NamesOfTheCulture();

        return new DocumentationEdition
        {
            Culture = culture.Name,
            Product = _product,
            Topics = [.. _topics.Select(topic => Document(topic, ownNames))],
        };
    }

    /// <summary>
    /// Any missing text or unregistered help fails the whole edition; no partial topic is returned.
    /// </summary>
    private DocumentedTopic Document(DocumentationTopic topic, HashSet<String>? ownNames)
    {
        return new DocumentedTopic
        {
            Key = topic.Key,
            Slug = topic.Slug,
            Title = TextOf(topic, "Title", ownNames),
            Summary = TextOf(topic, "Summary", ownNames),
            Text = TextOf(topic, "Text", ownNames),
            Captured = topic.Captured,
            CaptureAlt = topic.Captured ? TextOf(topic, "CaptureAlt", ownNames) : null,

            // A topic is pointed at help that already has an address rather than having an address of its own.
            References = [.. topic.Help
                .Select(help => _help?.AddressOf(help)
                    ?? throw new InvalidOperationException(
                        $"The topic '{topic.Key}' cites the help '{help}', which has no address registered."))],
        };
    }

    private String TextOf(DocumentationTopic topic, String part, HashSet<String>? ownNames)
    {
        // A topic with slug "intro" is read from "intro_Title", "intro_Summary", "intro_Text" and,
        // when captured, "intro_CaptureAlt".
        var name = topic.Slug + "_" + part;
        var text = _texts[name];

        // A text counts only where the culture's own table holds it and it is not blank; a text the
        // localizer fell back to from a parent culture is not the culture's own.
        if (!text.ResourceNotFound && (ownNames is null || ownNames.Contains(name)) && !String.IsNullOrWhiteSpace(text.Value))
        {
            return text.Value;
        }

        throw new InvalidOperationException(
            $"The topic '{topic.Key}' has no text '{name}' in the culture '{CultureInfo.CurrentUICulture.Name}'.");
    }

    private HashSet<String>? NamesOfTheCulture()
    {
        try
        {
            // Only the names in the culture's own table count, so a text the localizer would take
            // from a parent culture is left out of the set.
            return _texts.GetAllStrings(includeParentCultures: false).Select(text => text.Name).ToHashSet(StringComparer.Ordinal);
        }
        catch (MissingManifestResourceException)
        {
            // Without a resource table for the culture the names cannot be listed, and null makes
            // the check rest on the localizer's own not-found flag alone.
            return null;
        }
    }
}
