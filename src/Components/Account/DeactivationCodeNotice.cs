/*
 * Shows a one-time code inside an AccountNotice, with a read-only text field between the paragraph
 * and the buttons. The title, paragraph and labels come from the injected localizer, and the keys
 * handed over as TitleKey and TextKey match the ones looked up. The copy button writes Code to the
 * injected Clipboard and keeps the outcome in _copied, and the next render turns that into a
 * success or error hint beside the button. The release button forwards to OnReleased and is
 * disabled while Forgetting is true.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
/// The account's one-time deactivation code, offered for copying and naming
/// the place to spend it.
/// </summary>
public sealed class DeactivationCodeNotice : ComponentBase
{
    [Inject]
    IStringLocalizer<DeactivationCodeNotice> Text { get; set; } = default!;

    [Inject]
    Clipboard Clipboard { get; set; } = default!;

    /// <summary>The code to offer, shown and copied as handed over.</summary>
    [Parameter, EditorRequired]
    public required string Code { get; set; }

    /// <summary>The page to deactivate at.</summary>
    [Parameter, EditorRequired]
    public required string Page { get; set; }

    /// <summary>Whether leaving is already in flight.</summary>
    [Parameter]
    public bool Forgetting { get; set; }

    /// <summary>Fires when the user is done with the code.</summary>
    [Parameter]
    public EventCallback OnReleased { get; set; }

    /// <summary>
    /// Null until the first copy attempt, so no hint shows before one. After that it holds the
    /// outcome of the latest attempt, and nothing here clears it.
    /// </summary>
    bool? _copied;

    /// <summary>
    /// Runs as an event callback with this component as receiver, so Blazor re-renders once the
    /// write completes and the hint reflects the new value.
    /// </summary>
    async Task CopyAsync()
    {
        _copied = await Clipboard.WriteAsync(Code, default);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "deactivation-code");
        builder.OpenComponent<AccountNotice>(2);
        builder.AddComponentParameter(3, "Title", Text["Deactivation_Title"].Value);
        builder.AddComponentParameter(4, "TitleKey", "Deactivation_Title");
        // The paragraph's format gets two arguments: the localized section name first, then Page.
        builder.AddComponentParameter(5, "Text",
            Text["Deactivation_Text", Text["Deactivation_Section"].Value, Page].Value);
        builder.AddComponentParameter(6, "TextKey", "Deactivation_Text");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<TextField>(8);
            content.AddComponentParameter(9, "Label", Text["Deactivation_Code_Name"].Value);
            content.AddComponentParameter(10, "Value", Code);
            content.AddComponentParameter(11, "ReadOnly", true);
            content.AddComponentParameter(12, "Monospace", true);
            content.AddComponentParameter(13, "Spellcheck", false);
            content.AddComponentParameter(14, "SelectsOnFocus", true);
            content.AddComponentParameter(15, "Rows", (int?)2);
            content.CloseComponent();
        }));
        builder.AddAttribute(16, "Buttons", (RenderFragment)(buttons =>
        {
            buttons.OpenElement(17, "span");
            buttons.AddAttribute(18, "class", "deactivation-code-copy");
            buttons.OpenComponent<Button>(19);
            buttons.AddComponentParameter(20, "data-action", "copy");
            buttons.AddComponentParameter(21, "Label", Text["Deactivation_Copy"].Value);
            buttons.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, CopyAsync));
            buttons.CloseComponent();

            // The pattern skips the hint while _copied is null. True picks the copied key with
            // success status, false picks the not-copied key with error status, and the chosen key
            // is exposed as data-message.
            if (_copied is bool copied)
            {
                string key = copied ? "Deactivation_Copied" : "Deactivation_NotCopied";

                buttons.OpenComponent<Hint>(23);
                buttons.AddComponentParameter(24, "Text", Text[key].Value);
                buttons.AddComponentParameter(25, "Status", copied ? HintStatus.Success : HintStatus.Error);
                buttons.AddComponentParameter(26, "role", "status");
                buttons.AddComponentParameter(27, "data-message", key);
                buttons.CloseComponent();
            }

            buttons.CloseElement();

            buttons.OpenComponent<Button>(28);
            buttons.AddComponentParameter(29, "data-action", "released");
            buttons.AddComponentParameter(30, "Label", Text["Deactivation_Released"].Value);
            // Forgetting disables only the release button; copying stays available while leaving
            // is in flight.
            buttons.AddComponentParameter(31, "Disabled", Forgetting);
            buttons.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, OnReleased));
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
