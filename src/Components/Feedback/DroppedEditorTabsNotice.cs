namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

/// <summary>
/// The notice a window shows when the last session's editor tabs did not all come back.
/// </summary>
public static class DroppedEditorTabsNotice
{
    /// <summary>The notification's identity, for taking it down when it is the wrong thing to say.</summary>
    public const string Key = "editor-tabs-dropped";

    /// <summary>
    /// A static class has no injection, so it builds its own localizer once, from resource files
    /// with default options and no logging.
    /// </summary>
    private static readonly IStringLocalizer Text = new ResourceManagerStringLocalizerFactory(
        Options.Create(new LocalizationOptions()),
        NullLoggerFactory.Instance).Create(typeof(DroppedEditorTabsNotice));

    /// <summary>Says, if any tab was dropped. Does nothing for <c>0</c>.</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="dropped"/> is negative.</exception>
    public static void Show(WindowNotificationCentre centre, int dropped)
    {
        ArgumentNullException.ThrowIfNull(centre);
        // A negative count is a caller error, not "nothing dropped".
        ArgumentOutOfRangeException.ThrowIfNegative(dropped);

        // Zero shows nothing, and also leaves up any notice already shown under Key.
        if (dropped == 0)
        {
            return;
        }

        // One and many have texts of their own, for the words' agreement with the count.
        centre.Show(new NotificationItem
        {
            Key = Key,
            Kind = NotificationKind.Warning,
            Title = dropped == 1
                ? Text["DroppedEditorTabsNotice_One", dropped]
                : Text["DroppedEditorTabsNotice_Many", dropped],
        });
    }
}
