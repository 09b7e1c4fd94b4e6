/*
 * Renders the non-commercial declaration as an info notice whose text is localised around Product,
 * with a commercial note as its child content and three buttons below it. The panel holds no state
 * of its own: each click goes straight to the caller's callback, and the caller's Declaring flag
 * decides which buttons are disabled.
 */
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
/// The gate's declaration of non-commercial use: a notice worded around the product's
/// name, with buttons to confirm the use, open pricing or go back.
/// </summary>
public sealed class NonCommercialPanel : ComponentBase
{
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    /// <summary>
    /// While true, the confirm and back buttons are disabled; pricing stays clickable.
    /// </summary>
    [Parameter]
    public bool Declaring { get; set; }

    [Parameter]
    public EventCallback OnUse { get; set; }

    [Parameter]
    public EventCallback OnPricing { get; set; }

    [Parameter]
    public EventCallback OnBack { get; set; }

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<NonCommercialPanel> Text { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "non-commercial");
        builder.OpenComponent<AccountNotice>(2);
        builder.AddComponentParameter(3, "Title", Text["NonCommercial_Title"].Value);
        builder.AddComponentParameter(4, "TitleKey", "NonCommercial_Title");
        // Product is passed as the format argument of the localised text, so the notice names the
        // product.
        builder.AddComponentParameter(5, "Text", Text["NonCommercial_Text", Product].Value);
        builder.AddComponentParameter(6, "TextKey", "NonCommercial_Text");
        builder.AddComponentParameter(7, "Kind", BannerKind.Info);
        // Method groups cast to RenderFragment run on each render, so a changed Declaring shows on
        // the next render.
        builder.AddComponentParameter(8, "ChildContent", (RenderFragment)RenderCommercialNote);
        builder.AddComponentParameter(9, "Buttons", (RenderFragment)RenderButtons);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderCommercialNote(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "data-message", "NonCommercial_Commercial");
        builder.AddContent(2, Text["NonCommercial_Commercial"].Value);
        builder.CloseElement();
    }

    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, "data-action", "confirm-non-commercial");
        builder.AddComponentParameter(2, "Label", Text["NonCommercial_Confirm"].Value);
        builder.AddComponentParameter(3, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(4, "Disabled", Declaring);
        // The caller's callbacks are passed through unchanged, so the owning component handles
        // each click and is re-rendered.
        builder.AddComponentParameter(5, "OnClick", OnUse);
        builder.CloseComponent();

        builder.OpenComponent<Button>(6);
        builder.AddComponentParameter(7, "data-action", "pricing");
        builder.AddComponentParameter(8, "Label", Text["NonCommercial_Pricing"].Value);
        // No Disabled parameter here, so pricing can still be opened during a declaration.
        builder.AddComponentParameter(9, "OnClick", OnPricing);
        builder.CloseComponent();

        builder.OpenComponent<Button>(10);
        builder.AddComponentParameter(11, "data-action", "back");
        builder.AddComponentParameter(12, "Label", Text["NonCommercial_Back"].Value);
        builder.AddComponentParameter(13, "Disabled", Declaring);
        builder.AddComponentParameter(14, "OnClick", OnBack);
        builder.CloseComponent();
    }
}
