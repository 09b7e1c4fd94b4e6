namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>How a <see cref="Banner"/> is marked.</summary>
public enum BannerKind
{
    Info,

    /// <summary>The same as <see cref="Info"/>.</summary>
    Information = Info,

    Success,
    Warning,
    Error,

    /// <summary>The same as <see cref="Error"/>.</summary>
    Danger = Error,
}
