namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.Extensions.Logging;

/// <summary>
/// The notifications a window shows: <see cref="NotificationCentre"/> for a window.
/// </summary>
public sealed class WindowNotificationCentre : NotificationCentre
{
    /// <summary>How long a success notification shows.</summary>
    public static new readonly TimeSpan SuccessLifetime = NotificationCentre.SuccessLifetime;

    /// <summary>
    /// For hosts without logging: the base centre receives a null logger, which the other
    /// constructor also accepts.
    /// </summary>
    public WindowNotificationCentre(TimeProvider time) : base(time, null)
    {
    }

    public WindowNotificationCentre(TimeProvider time, ILogger? log) : base(time, log)
    {
    }
}
