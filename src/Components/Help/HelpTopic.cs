namespace Jalronor.Sdk.Desktop.Ui.Components.Help;

/// <summary>A topic a window links to, with the address its page is on.</summary>
public sealed record HelpTopic
{
    /// <summary>The topic's name: <c>video-from-streaming-service</c>.</summary>
    public required string Key { get; init; }

    /// <summary>The address of the topic's page.</summary>
    public required Uri Address { get; init; }
}
