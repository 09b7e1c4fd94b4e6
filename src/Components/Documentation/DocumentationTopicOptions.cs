namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// Declares a topic beyond its slug.
/// </summary>
public sealed class DocumentationTopicOptions
{
    /// <summary>Whether the topic has a capture, in which case the capture's alternate text is read too.</summary>
    public Boolean Captured { get; set; }

    /// <summary>The help that explains the topic further, as the names the publications' topics are added by.</summary>
    public IReadOnlyList<String> Help { get; set; } = [];
}
