namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// What the gadget is shown of a topic, in the shape the JSON is shaped in.
/// </summary>
public sealed record DocumentedTopic
{
    /// <inheritdoc cref="DocumentationTopic.Key" />
    public required String Key { get; init; }

    /// <inheritdoc cref="DocumentationTopic.Slug" />
    public required String Slug { get; init; }

    /// <summary>The title under which the topic is shown, in the culture.</summary>
    public required String Title { get; init; }

    /// <summary>The summary of the topic, in the culture.</summary>
    public required String Summary { get; init; }

    /// <summary>The text of the topic, in the culture.</summary>
    public required String Text { get; init; }

    /// <inheritdoc cref="DocumentationTopic.Captured" />
    public required Boolean Captured { get; init; }

    /// <summary>The alternate text of the capture, in the culture, present if and only if the topic is captured.</summary>
    public required String? CaptureAlt { get; init; }

    /// <inheritdoc cref="DocumentationTopic.Help" />
    public required IReadOnlyList<Uri> References { get; init; }
}
