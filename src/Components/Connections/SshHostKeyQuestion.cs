using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>
/// The one verifying question.
/// 
/// A host whose key the client has never checked, or whose key has
/// changed, arrives with this question open and the page's action waiting.
/// The answer decides it: "Trust and continue" completes the very handshake
/// the user asked for; Cancel fails cleanly. Not authentication, and not
/// the trust store's review page (which has nothing waiting on it).
/// Changed and unknown share one markup and one set of props: a changed key
/// is a warning, an unknown host is the ordinary kind of question, and the
/// title and text words differ accordingly.
/// </summary>
public sealed class SshHostKeyQuestion : ComponentBase
{
    [Inject] IStringLocalizer<SshHostKeyQuestion> Localized { get; set; } = null!;

    [Parameter][EditorRequired] public required string Host { get; set; }

    /// <summary>
    /// The fingerprint of the key the host just offered.
    /// </summary>
    [Parameter][EditorRequired] public required string Fingerprint { get; set; }

    /// <summary>
    /// False: this host is unknown (the user is asked).
    /// True: the host presented a key different from the one remembered.
    /// </summary>
    [Parameter] public bool Changed { get; set; }

    /// <summary>
    /// When Changed, the fingerprint the client remembered from before —
    /// shown so the user can compare. Null picks the text without it.
    /// </summary>
    [Parameter] public string? KeptFingerprint { get; set; }

    /// <summary>
    /// Trust the offered key and continue the handshake in the task.
    /// </summary>
    [Parameter] public EventCallback OnTrust { get; set; }

    /// <summary>
    /// Settle the question against the caller, by Cancel or by dismissing
    /// the question alike.
    /// </summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    // Messages wider than this stop reading at the default size.
    const int WideText = 130;

    Button? _cancel;

    // what the markup shows, with the fingerprints filled in
    string Text => Localized[TextKey, Fingerprint, KeptFingerprint ?? string.Empty];
    /// <summary>
    /// Three texts: a changed key with a remembered fingerprint, a changed key without one, and an
    /// unknown host. KeptFingerprint matters only when Changed; an unknown host always gets the
    /// unknown text.
    /// </summary>
    string TextKey => Changed
        ? KeptFingerprint == null ? "SshHostKeyQuestion_ChangedText" : "SshHostKeyQuestion_ChangedKeptText"
        : "SshHostKeyQuestion_UnknownText";

    async Task FocusTheCancelAsync()
    {
        // Null until the Cancel button has rendered and its reference was captured; focusing is
        // then skipped without error.
        if (_cancel != null) await _cancel.FocusAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ssh-host-key-question");
        builder.AddAttribute(2, "data-state", Changed ? "changed" : "unknown");
        // The message key, not the localized text, goes into the markup, so which of the three
        // texts was chosen can be read regardless of language.
        builder.AddAttribute(3, "data-message", TextKey);
        builder.AddAttribute(4, "b-wg7sfp0s7e");

        builder.OpenComponent<Alert>(5);
        builder.AddComponentParameter(6, "Kind", Changed ? AlertKind.Warning : AlertKind.Question);
        builder.AddComponentParameter(7, "Title", Changed
            ? Localized["SshHostKeyQuestion_ChangedTitle", Host].Value
            : Localized["SshHostKeyQuestion_UnknownTitle", Host].Value);
        builder.AddComponentParameter(8, "Text", Text);
        // The length is that of the filled-in, localized text, so the same question can be wide in
        // one language and not in another.
        builder.AddComponentParameter(9, "Wide", Text.Length > WideText);
        // When the alert reports it is held, focus goes to Cancel rather than Trust, so a stray
        // Enter or Space cancels instead of accepting an unverified key.
        builder.AddComponentParameter(10, "OnHeld", EventCallback.Factory.Create(this, FocusTheCancelAsync));
        // Dismissing the alert and pressing Cancel both raise the same OnCancel, so the caller
        // cannot tell them apart here.
        builder.AddComponentParameter(11, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddComponentParameter(12, "Buttons", (RenderFragment)(buttons =>
        {
            // Cancel is rendered first and Trust last, with only Trust marked primary.
            buttons.OpenComponent<Button>(13);
            buttons.AddComponentParameter(14, "data-action", "cancel");
            buttons.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, OnCancel));
            buttons.AddComponentParameter(16, "Label", Localized["SshHostKeyQuestion_Cancel"].Value);
            // The captured reference is what FocusTheCancelAsync uses; removing it silently
            // disables the initial focus on Cancel.
            buttons.AddComponentReferenceCapture(17, value => _cancel = (Button)value);
            buttons.CloseComponent();
            buttons.AddMarkupContent(18, "\n        ");
            buttons.OpenComponent<Button>(19);
            buttons.AddComponentParameter(20, "data-action", "trust");
            buttons.AddComponentParameter(21, "Variant", ButtonVariant.Primary);
            buttons.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, OnTrust));
            buttons.AddComponentParameter(23, "Label", Localized["SshHostKeyQuestion_Trust"].Value);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }
}
