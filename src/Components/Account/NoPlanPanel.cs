using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
/// Shown to a signed in user who holds no licence of this product: they are told so, and meet
/// the routes out that are open to them. It decides nothing itself; every choice is handed to
/// the host through a callback.
/// </summary>
public sealed class NoPlanPanel : ComponentBase
{
    /// <summary>The name the product gives itself.</summary>
    [Parameter]
    [EditorRequired]
    public required string Product { get; set; }

    /// <summary>Whether this member is one of the team's licence holders, who can put it right.</summary>
    [Parameter] public bool Administers { get; set; }

    /// <summary>Whether a request to the server is in flight, which holds the buttons.</summary>
    [Parameter] public bool Checking { get; set; }

    /// <summary>Asked when the member chooses to subscribe.</summary>
    [Parameter] public EventCallback OnSubscribe { get; set; }

    /// <summary>Asks the server again, for the member who has only just been added.</summary>
    [Parameter] public EventCallback OnCheckAgain { get; set; }

    /// <summary>Switches to the non-commercial licence, the other way out.</summary>
    [Parameter] public EventCallback OnUseNonCommercial { get; set; }

    /// <summary>Returns to the sign in page, to sign in as someone else.</summary>
    [Parameter] public EventCallback OnSignOut { get; set; }

    /// <summary>Carries the text this panel says.</summary>
    [Inject] private IStringLocalizer<NoPlanPanel> Text { get; set; } = null!;

    /// <summary>
    /// The notice gets both the localized text and its resource key, so the key can be exposed
    /// alongside the wording.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "no-plan");

        builder.OpenComponent<AccountNotice>(2);
        // Product fills the first placeholder of the title; the text below takes it the same way.
        builder.AddComponentParameter(3, "Title", Text["NoPlan_Title", Product].Value);
        builder.AddComponentParameter(4, "TitleKey", "NoPlan_Title");
        builder.AddComponentParameter(5, "Text", Text["NoPlan_Text", Product].Value);
        builder.AddComponentParameter(6, "TextKey", "NoPlan_Text");
        // The message and the buttons go into the notice as fragments, so they re-render with this
        // panel's parameters.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderMessage);
        builder.AddAttribute(8, "Buttons", (RenderFragment)RenderButtons);
        builder.CloseComponent();

        builder.CloseElement();
    }

    // What the member can do about it, which depends on whether they hold the team's licences.
    private void RenderMessage(RenderTreeBuilder builder)
    {
        // The two branches use separate sequence numbers (0–3 and 4–7), so the diff treats them as
        // different spans when Administers flips, rather than patching one into the other.
        if (Administers)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "data-state", "owner");
            builder.AddAttribute(2, "data-message", "NoPlan_Owner");
            // The owner message takes Product as its argument; the member message below takes
            // none.
            builder.AddContent(3, Text["NoPlan_Owner", Product].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "data-state", "member");
            builder.AddAttribute(6, "data-message", "NoPlan_Member");
            // The data-state and data-message attributes name which branch rendered, independent
            // of the language shown.
            builder.AddContent(7, Text["NoPlan_Member"].Value);
            builder.CloseElement();
        }
    }

    // Only a licence holder can subscribe; checking again then steps back to a secondary button.
    private void RenderButtons(RenderTreeBuilder builder)
    {
        // Only an administering member gets Subscribe, and it is never disabled by Checking,
        // unlike the buttons after it.
        if (Administers)
        {
            builder.OpenComponent<Button>(0);
            builder.AddComponentParameter(1, "data-action", "subscribe");
            builder.AddComponentParameter(2, "Label", Text["NoPlan_Subscribe"].Value);
            builder.AddComponentParameter(3, "Variant", ButtonVariant.Primary);
            builder.AddComponentParameter(4, "OnClick", OnSubscribe);
            builder.CloseComponent();
        }

        builder.OpenComponent<Button>(5);
        builder.AddComponentParameter(6, "data-action", "check-again");
        builder.AddComponentParameter(7, "Label", Text["NoPlan_CheckAgain"].Value);
        // Check Again is the primary action when there is no Subscribe button, so there is always
        // exactly one primary button.
        builder.AddComponentParameter(8, "Variant", Administers ? ButtonVariant.Secondary : ButtonVariant.Primary);
        // Every button that reaches the server is held while Checking, so a second request cannot
        // start before the first answers.
        builder.AddComponentParameter(9, "Disabled", Checking);
        builder.AddComponentParameter(10, "OnClick", OnCheckAgain);
        builder.CloseComponent();
        // This whitespace markup keeps the gap between inline buttons that template markup would
        // produce.
        builder.AddMarkupContent(11, "\n            ");

        builder.OpenComponent<Button>(12);
        builder.AddComponentParameter(13, "data-action", "non-commercial");
        builder.AddComponentParameter(14, "Label", Text["NoPlan_NonCommercial"].Value);
        builder.AddComponentParameter(15, "Disabled", Checking);
        builder.AddComponentParameter(16, "OnClick", OnUseNonCommercial);
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n            ");

        builder.OpenComponent<Button>(18);
        builder.AddComponentParameter(19, "data-action", "sign-out");
        builder.AddComponentParameter(20, "Label", Text["NoPlan_SignOut"].Value);
        builder.AddComponentParameter(21, "Disabled", Checking);
        builder.AddComponentParameter(22, "OnClick", OnSignOut);
        builder.CloseComponent();
    }
}
