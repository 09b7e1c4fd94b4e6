namespace Jalronor.Sdk.Desktop.Ui.Components.Help;

using System.Collections.Frozen;
using Jalronor.Sdk.Desktop.Links;
using Microsoft.AspNetCore.Components;

/// <summary>What a window's "Help" button opens.</summary>
public sealed class HelpTopics
{
    private readonly FrozenDictionary<string, Uri> _addresses;
    private readonly IExternalLinks _links;

    internal HelpTopics(IEnumerable<HelpTopic> topics, IExternalLinks links)
    {
        // Keys match ordinally, as in the builder, so "Help" and "help" are two topics. Duplicate
        // keys make the conversion throw.
        _addresses = topics.ToFrozenDictionary(
            topic => topic.Key, topic => topic.Address, StringComparer.Ordinal);
        _links = links;
    }

    /// <summary>The address of the topic's page, or nothing if the topic is not registered.</summary>
    public Uri? AddressOf(string topic)
    {
        ArgumentNullException.ThrowIfNull(topic);

        return _addresses.GetValueOrDefault(topic);
    }

    /// <summary>
    /// The "Help" button's handler: opens the topic's page in the browser. Nothing, if the topic
    /// is not registered.
    /// </summary>
    public EventCallback HelpFor(string topic)
    {
        var address = AddressOf(topic);

        // A default callback has no delegate, so invoking it does nothing.
        return address is null
            ? default
            : EventCallback.Factory.Create(this, () => _links.OpenAsync(address, CancellationToken.None));
    }
}
