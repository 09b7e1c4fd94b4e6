using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
/// Takes a licence here without the server: this machine shows its code, and a key that
/// answers it is activated.
/// </summary>
/// <remarks>
/// The panel sends nothing itself: the key is handed to the host, which activates it.
/// </remarks>
public sealed class OfflineActivationPanel : ComponentBase
{
    // Per component, so two of these never collide.
    private readonly string _id = $"offline-activation-{Guid.NewGuid():N}";

    // The key as it was typed or pasted.
    private string? _key = string.Empty;

    // What the last press of Copy reported. Null until there has been one.
    private bool? _copied;

    /// <summary>The name the product gives itself.</summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>
    /// The code this machine shows. Null until it has been read, which this panel
    /// bears no sway over; the same panel otherwise.
    /// </summary>
    [Parameter] public string? Code { get; set; }

    /// <summary>The address the code is presented at.</summary>
    [Parameter, EditorRequired] public required string Page { get; set; }

    /// <summary>Whether the host is busy, which holds the buttons.</summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>Why the last key was refused, to tell.</summary>
    [Parameter] public OfflineActivationRefusal? Refusal { get; set; }

    /// <summary>Asked with the key as entered.</summary>
    [Parameter] public EventCallback<string> OnActivate { get; set; }

    /// <summary>Asks the host for a file holding the key.</summary>
    [Parameter] public EventCallback OnOpenFile { get; set; }

    /// <summary>Returns to the sign in page.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Carries the text this panel says.</summary>
    [Inject] private IStringLocalizer<OfflineActivationPanel> Text { get; set; } = null!;

    /// <summary>Writes the code to the clipboard.</summary>
    [Inject] private Clipboard Clipboard { get; set; } = null!;

    /// <summary>
    /// Each id is derived from the per-instance Guid in "N" form (32 hex digits, no hyphens), for
    /// example offline-activation-&lt;32 hex&gt;-title, so labels and aria references stay unique
    /// on a page with several panels.
    /// </summary>
    private string TitleId => $"{_id}-title";

    private string CodeId => $"{_id}-code";

    private string KeyId => $"{_id}-key";

    /// <summary>
    /// Whitespace alone does not count as a key, so a pasted blank line leaves Activate disabled.
    /// </summary>
    private bool Filled => !string.IsNullOrWhiteSpace(_key);

    // The explanation, with the page and the section emphasised; built again only when the page changes.
    private RenderFragment? Explanation { get; set; }

    /// <summary>
    /// This is the Page value that Explanation was last built from, compared ordinally so any change in
    /// case or characters rebuilds it.
    /// </summary>
    private string? ExplainedPage { get; set; }

    protected override void OnParametersSet()
    {
        // Explanation is null only before the first parameter set, so the first render always has an
        // explanation. After that it is rebuilt only when Page changes.
        if (Explanation is null || !string.Equals(Page, ExplainedPage, StringComparison.Ordinal))
        {
            ExplainedPage = Page;
            // Page and the localized section name are the parts of the text that get emphasised.
            Explanation = Emphasis.Of(Text["Offline_Text"].Value, [Page, Text["Offline_Section"].Value]);
        }
    }

    private string RefusalText(OfflineActivationRefusal refusal) =>
        Text[RefusalKey(refusal), Product].Value;

    /// <summary>
    /// Any value not listed, including a number outside the enum, falls back to the "not a key"
    /// message rather than throwing.
    /// </summary>
    private static string RefusalKey(OfflineActivationRefusal refusal) => refusal switch
    {
        OfflineActivationRefusal.OtherProduct => "Offline_Refusal_OtherProduct",
        OfflineActivationRefusal.NoFeature => "Offline_Refusal_NoFeature",
        OfflineActivationRefusal.OtherMachine => "Offline_Refusal_OtherMachine",
        OfflineActivationRefusal.OtherCode => "Offline_Refusal_OtherCode",
        OfflineActivationRefusal.NotOffline => "Offline_Refusal_NotOffline",
        OfflineActivationRefusal.Expired => "Offline_Refusal_Expired",
        OfflineActivationRefusal.ClockBehind => "Offline_Refusal_ClockBehind",
        OfflineActivationRefusal.Unreadable => "Offline_Refusal_Unreadable",
        _ => "Offline_Refusal_NotAKey",
    };

    private async Task CopyAsync()
    {
        // Without a code there is nothing to copy, and _copied keeps its last result. The Copy
        // button is also disabled in this case.
        if (Code is not { } code)
        {
            return;
        }

        // The clipboard result is stored so the next render shows success or failure. The call
        // cannot be cancelled from here.
        _copied = await Clipboard.WriteAsync(code, CancellationToken.None);
    }

    /// <summary>
    /// Busy and Filled are checked again here, not only through the button's Disabled state, so a
    /// click that slips through still sends nothing. The key is passed as typed, untrimmed.
    /// </summary>
    private Task ActivateAsync() =>
        !Busy && Filled ? OnActivate.InvokeAsync(_key) : Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "offline-activation");
        // The section is named by its heading through TitleId.
        builder.AddAttribute(2, "aria-labelledby", TitleId);

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "offline-activation-title");
        builder.AddAttribute(5, "id", TitleId);
        builder.AddContent(6, Text["Offline_Title"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    ");

        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "offline-activation-text");
        builder.AddAttribute(10, "data-message", "Offline_Text");
        // This renders the cached fragment rather than building the emphasis again on every
        // render.
        builder.AddContent(11, Explanation);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n\n    ");

        builder.OpenComponent<FieldGroup>(13);
        builder.AddComponentParameter(14, "LabelWidth", "var(--space-account-label)");
        builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderFields);
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n\n    ");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "offline-activation-links");
        builder.OpenComponent<Link>(19);
        builder.AddComponentParameter(20, "data-action", "back");
        builder.AddComponentParameter(21, "Label", Text["Offline_Back"].Value);
        builder.AddComponentParameter(22, "Disabled", Busy);
        builder.AddComponentParameter(23, "OnClick", OnBack);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<LabelledInput>(0);
        builder.AddComponentParameter(1, "Label", Text["Offline_Code"].Value);
        builder.AddComponentParameter(2, "For", CodeId);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderCode);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n        ");

        builder.OpenComponent<LabelledInput>(5);
        builder.AddComponentParameter(6, "Label", Text["Offline_Key"].Value);
        builder.AddComponentParameter(7, "For", KeyId);
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderKey);
        builder.CloseComponent();
    }

    // The machine's code, read only, with a button that copies it.
    private void RenderCode(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TextField>(0);
        builder.AddComponentParameter(1, "Id", CodeId);
        builder.AddComponentParameter(2, "Label", Text["Offline_Code_Name"].Value);
        // Code may be null here; the field then shows empty, and Copy is disabled below.
        builder.AddComponentParameter(3, "Value", Code);
        builder.AddComponentParameter(4, "ReadOnly", true);
        builder.AddComponentParameter(5, "Monospace", true);
        builder.AddComponentParameter(6, "Spellcheck", false);
        // Selecting on focus lets the user copy the code by hand when the clipboard write fails.
        builder.AddComponentParameter(7, "SelectsOnFocus", true);
        builder.AddComponentParameter(8, "Rows", (int?)3);
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n            ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "offline-activation-copy");

        builder.OpenComponent<Button>(12);
        builder.AddComponentParameter(13, "data-action", "copy");
        builder.AddComponentParameter(14, "Label", Text["Offline_Copy"].Value);
        builder.AddComponentParameter(15, "Disabled", Code is null);
        // Creating the callback with this as receiver re-renders the panel once CopyAsync
        // finishes, which shows the hint.
        builder.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, CopyAsync));
        builder.CloseComponent();

        // Nothing is shown until Copy has been pressed once. After that the hint reports the
        // latest result.
        if (_copied is bool copied)
        {
            var message = copied ? "Offline_Copied" : "Offline_NotCopied";
            builder.OpenComponent<Hint>(17);
            builder.AddComponentParameter(18, "Text", Text[message].Value);
            builder.AddComponentParameter(19, "Status", copied ? HintStatus.Success : HintStatus.Error);
            // A status role announces the copy result without interrupting the user.
            builder.AddComponentParameter(20, "role", "status");
            builder.AddComponentParameter(21, "data-message", message);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    // The key field, why the last key was refused, and the ways to hand a key over.
    private void RenderKey(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TextField>(0);
        builder.AddComponentParameter(1, "Id", KeyId);
        builder.AddComponentParameter(2, "Label", Text["Offline_Key_Name"].Value);
        builder.AddComponentParameter(3, "Value", _key);
        // Only the field is updated here. Because the callback's receiver is this panel, it
        // re-renders, so Filled and the Activate button follow each keystroke.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _key = value; }));
        builder.AddComponentParameter(5, "Monospace", true);
        builder.AddComponentParameter(6, "Spellcheck", false);
        builder.AddComponentParameter(7, "Rows", (int?)4);
        builder.CloseComponent();

        // The refusal shows for as long as the host keeps Refusal set; editing the key does not
        // clear it here.
        if (Refusal is { } refusal)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "offline-activation-refusal");
            // The refusal uses an alert role, unlike the copy hint, so it is announced at once.
            builder.AddAttribute(10, "role", "alert");
            // The resource key is exposed in data-message, so the refusal reason can be read
            // whatever the display language.
            builder.AddAttribute(11, "data-message", RefusalKey(refusal));
            builder.OpenComponent<Hint>(12);
            builder.AddComponentParameter(13, "Text", RefusalText(refusal));
            builder.AddComponentParameter(14, "Status", HintStatus.Error);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "offline-activation-buttons");

        builder.OpenComponent<Button>(17);
        builder.AddComponentParameter(18, "data-action", "activate");
        builder.AddComponentParameter(19, "Label", Text["Offline_Activate"].Value);
        builder.AddComponentParameter(20, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(21, "Disabled", Busy || !Filled);
        // Activate shows its own busy state while the host works, on top of being disabled.
        builder.AddComponentParameter(22, "Busy", Busy);
        builder.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create(this, ActivateAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(24, "\n                ");

        builder.OpenComponent<Button>(25);
        builder.AddComponentParameter(26, "data-action", "open-file");
        builder.AddComponentParameter(27, "Label", Text["Offline_OpenFile"].Value);
        builder.AddComponentParameter(28, "Disabled", Busy);
        // Opening a file goes straight to the host, and it is not gated on Filled.
        builder.AddComponentParameter(29, "OnClick", OnOpenFile);
        builder.CloseComponent();

        builder.CloseElement();
    }
}
