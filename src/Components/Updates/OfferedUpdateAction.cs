using Jalronor.Sdk.Desktop.Updates;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// What the desktop's one update button says for the update it has fetched - shared by the panel and the mandatory alert.
/// </summary>
public sealed class OfferedUpdateAction
{
    private OfferedUpdateAction()
    {
    }

    public static string LabelOf(OfferedDesktopUpdate offered, IStringLocalizer<OfferedUpdateAction> text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // The progress value is passed as a format argument to every key, and keys that don't use
        // it ignore it.
        return text[KeyOf(offered), offered.Progress];
    }

    public static string KeyOf(OfferedDesktopUpdate offered)
    {
        ArgumentNullException.ThrowIfNull(offered);
        // Restarting outranks everything: once set, the label always reads update and restart,
        // even in download mode.
        return offered is { Restarting: false } and { Downloading: true }
            ? "OfferedUpdateAction_Downloading"
            : offered is { Restarting: false, Update.Mode: DesktopUpdateMode.Download }
                ? "OfferedUpdateAction_Download"
                : "OfferedUpdateAction_UpdateAndRestart";
    }

    /// <summary>True while the update downloads or the program restarts onto it.</summary>
    public static bool IsUnavailable(OfferedDesktopUpdate offered)
    {
        ArgumentNullException.ThrowIfNull(offered);
        // The button is unavailable both while downloading and while restarting.
        return offered.Downloading || offered.Restarting;
    }

    /// <summary>Null unless the download failed.</summary>
    public static string? FailureOf(OfferedDesktopUpdate offered, IStringLocalizer<OfferedUpdateAction> text)
    {
        ArgumentNullException.ThrowIfNull(offered);
        ArgumentNullException.ThrowIfNull(text);
        var key = FailureKeyOf(offered);
        return key == null ? null : text[key];
    }

    public static string? FailureKeyOf(OfferedDesktopUpdate offered)
    {
        ArgumentNullException.ThrowIfNull(offered);
        // Only a failed download gives a key; every other state gives null.
        return offered.Failed ? "OfferedUpdateAction_DownloadFailed" : null;
    }
}
