namespace Jalronor.Sdk.Desktop.Ui.Components.Help;

using Jalronor.Sdk.Desktop.Links;

/// <summary>Composes the topics a window links to.</summary>
public sealed class HelpTopicsBuilder
{
    private readonly List<HelpTopic> _topics = [];

    internal HelpTopicsBuilder()
    {
    }

    /// <summary>
    /// Topics are kept in the order they were registered.
    /// </summary>
    internal IReadOnlyList<HelpTopic> Registered => _topics;

    /// <summary>
    /// Registers a topic: the name of its page and the address the browser opens for it.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// <paramref name="key"/> is blank, <paramref name="address"/> is not an absolute http or
    /// https address, or the topic is already registered.
    /// </exception>
    public HelpTopicsBuilder Add(string key, Uri address)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        ArgumentNullException.ThrowIfNull(address);

        // Absoluteness is checked first: reading Scheme on a relative address throws
        // InvalidOperationException.
        if (!address.IsAbsoluteUri || (address.Scheme != Uri.UriSchemeHttps && address.Scheme != Uri.UriSchemeHttp))
        {
            throw new ArgumentException($"The address of the topic '{key}' is not an absolute http or https address.", nameof(address));
        }

        // Ordinal, case-sensitive match, the same comparison HelpTopics looks keys up with.
        if (_topics.Any(topic => topic.Key == key))
        {
            throw new ArgumentException($"The topic '{key}' is already registered.", nameof(key));
        }

        _topics.Add(new HelpTopic { Key = key, Address = address });

        return this;
    }
}
