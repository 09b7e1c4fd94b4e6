using System.Text.RegularExpressions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// The <strong>registration</strong> of a <strong>documentation</strong>: the
/// <strong>topics</strong> it has and the <strong>key</strong> each one of them has been
/// <strong>captured</strong> under, the <strong>product</strong> keying them
/// <strong>all</strong> being the one of the <strong>first</strong> one there.
/// </summary>
/// <remarks>
/// An <strong>error of registration or completeness of it</strong> is a
/// <strong>type</strong> of the <strong>studio</strong>'s own composition — the
/// <strong>architecture</strong> being what the <strong>compiler</strong> sees — never the
/// <strong>tooling</strong>'s <c>MSBuild</c>-fragile guess of it.
/// </remarks>
public sealed partial class DocumentationBuilder
{
    /// <summary>
    /// Topics are kept in registration order.
    /// </summary>
    private readonly List<DocumentationTopic> _topics = [];

    /// <summary>
    /// Create the registration of a <strong>documentation</strong>, the
    /// <see cref="DocumentationBuilder"/>'s <strong>constructor</strong>, <strong>not</strong> a
    /// <see langword="public"/> one.
    /// </summary>
    internal DocumentationBuilder() { }

    /// <summary>The <strong>topics</strong> registered in it so far.</summary>
    internal IReadOnlyList<DocumentationTopic> Registered => this._topics;

    /// <summary>
    /// The <strong>product</strong> keying <strong>all</strong> of the topics registered in it,
    /// the one of the <strong>first</strong> <see cref="Topic"/> registered or
    /// <see langword="null"/> with there has been none yet.
    /// </summary>
    internal string? Product { get; private set; }

    /// <summary>
    /// Register one of the <strong>topics</strong> of the <strong>documentation</strong>.
    /// </summary>
    /// <param name="key">The key of the topic, <c>'&lt;product&gt;.&lt;slug&gt;'</c> lowercase.</param>
    /// <param name="configure">The <strong>context</strong>s captured under <c>configure</c>.</param>
    /// <returns>The <strong>documentation</strong> being composed.</returns>
    public DocumentationBuilder Topic(
        string key,
        Action<DocumentationTopicOptions>? configure = null
    )
    {
        ArgumentNullException.ThrowIfNull(key);

        // Example: "studio.getting-started" passes, while "Studio.intro", "studio" and "a.b.c" are
        // rejected.
        if (!TheFormatOfAKey().IsMatch(key))
        {
            throw new ArgumentException($"The key of the topic '{key}' is not '<product>.<slug>', with the product and the slug in [a-z0-9-]+.", nameof(key));
        }

        // NOTE: `IsMatch` has made sure the key has exactly one dot.
        var from = key.IndexOf('.', StringComparison.Ordinal);
        var product = key[..from];

        // The first accepted topic fixes the product, and every later topic must share it.
        if (this.Product is not null && product != this.Product)
        {
            throw new ArgumentException($"The topic '{key}' is not of the product '{this.Product}' of the topics registered before it.", nameof(key));
        }

        // NOTE: By `Ordinal`, the product and the slug being already lowercase.
        if (this._topics.Any(topic => topic.Key == key))
        {
            throw new ArgumentException($"The topic '{key}' is already registered.", nameof(key));
        }

        var options = new DocumentationTopicOptions();
        // If configure is null or leaves Help unset, Help stays null and the check below throws.
        // An empty list passes.
        configure?.Invoke(options);

        if (options.Help is null || options.Help.Any(string.IsNullOrWhiteSpace))
        {
            throw new ArgumentException($"The help of the topic '{key}' has a key empty or missing.", nameof(configure));
        }

        // NOTE: Copied in, the registration not at the mercy of the list handed.
        this.Product = product;
        // Product is set just above, only after every check has passed, so a rejected first topic
        // leaves it null.
        this._topics.Add(new DocumentationTopic
        {
            Key = key,
            Slug = key[(from + 1)..],
            Captured = options.Captured,
            Help = options.Help.ToArray()
        });

        return this;
    }

    [GeneratedRegex("^[a-z0-9-]+\\.[a-z0-9-]+$", RegexOptions.CultureInvariant)]
    private static partial Regex TheFormatOfAKey();
}
