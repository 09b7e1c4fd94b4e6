using System.Threading.Tasks;
using Jalronor.Sdk.Desktop.About;
using Jalronor.Sdk.Desktop.Ui.Components.Brand;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.About;

/// <summary>
///   The product's About dialog. It shows the product's brand, the running version and the
///   system with its architecture. A button copies the same facts to the clipboard and
///   reports whether the copy succeeded.
/// </summary>
public sealed partial class AboutDialog
{
    /// <summary>
    /// The version shown when no version is given and the running build reports none.
    /// </summary>
    const string UnknownVersion = "0.0.0";

    // The message key and outcome of the last copy, shown beside the copy button.
    (string Message, bool Delivered)? _copy;

    /// <summary>The name on the card and in the title: the product the dialog speaks of.</summary>
    [Parameter, EditorRequired] public required string Name { get; set; }

    /// <summary>The logomark shown before the name.</summary>
    [Parameter, EditorRequired] public required string Logo { get; set; }

    /// <summary>
    ///   The version to show. When null or blank, the running build's version is shown, or
    ///   0.0.0 when it has none.
    /// </summary>
    [Parameter] public string? Version { get; set; }

    /// <summary>
    ///   Raised by the Close button and when the dialog is cancelled, also by a click outside it.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    ///   The running build supplied by the host. When it is absent, the build of this process
    ///   is described.
    /// </summary>
    [CascadingParameter] RunningBuild? Given { get; set; }

    [Inject] Clipboard Clipboard { get; set; } = null!;

    [Inject] IStringLocalizer<AboutDialog> Text { get; set; } = null!;

    RunningBuild Running { get; set; } = null!;

    /// <summary>
    /// A given version wins over the build's own once trimmed, so " 2.1 " shows as "2.1". A blank
    /// one falls back to the build's version, then to the constant.
    /// </summary>
    string VersionRunning => string.IsNullOrWhiteSpace(Version) ? (string.IsNullOrEmpty(Running.Version) ? UnknownVersion : Running.Version) : Version.Trim();

    /// <summary>
    /// Resolved once at initialization, so a build cascaded later is not picked up.
    /// </summary>
    protected override void OnInitialized() => Running = Given ?? RunningBuild.OfThisProcess();

    async Task CopyInformationAsync()
    {
        bool delivered = await Clipboard.WriteAsync(AboutLines.Information(Name, VersionRunning, Running, Text));
        // Keeps the message key, not the translated text, so the markup can translate it and also
        // expose the raw key as data-message. A later copy replaces the earlier outcome.
        _copy = (delivered ? "AboutDialog_InformationCopied" : "AboutDialog_NotCopied", delivered);
    }

    Task CloseAsync() => OnClose.InvokeAsync();
}
