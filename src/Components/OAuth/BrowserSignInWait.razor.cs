using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.OAuth;

/// <summary>Shows that a sign-in is waiting on the browser, with a cancel link
/// when a cancel handler is set.</summary>
public sealed class BrowserSignInWait : ComponentBase
{
    /// <summary>
    /// Added to every element this component writes by hand, so its scoped styles match them.
    /// </summary>
    private const string ScopeAttribute = "b-sn00wy3m2n";

    /// <summary>The provider name the wait element shows while it waits; empty
    /// shows the generic wait message.</summary>
    [Parameter]
    public string? Provider { get; set; }

    /// <summary>Fires on the cancel link's click; the link shows only when a
    /// handler is set.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>Localizes the wait message and the cancel link.</summary>
    [Inject]
    private IStringLocalizer<BrowserSignInWait> Text { get; set; } = null!;

    /// <summary>
    /// A blank or whitespace provider falls back to the generic message rather than naming an empty
    /// provider.
    /// </summary>
    private string MessageKey => !string.IsNullOrWhiteSpace(Provider)
        ? "BrowserSignInWait_WaitingFor"
        : "BrowserSignInWait_Waiting";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "browser-sign-in-wait");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "data-state", "waiting-for-browser");
        builder.AddAttribute(4, ScopeAttribute);
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "browser-sign-in-wait-text");
        builder.AddAttribute(7, "data-message", MessageKey);
        builder.AddAttribute(8, ScopeAttribute);
        // The provider is passed as a format argument even for the generic message; null becomes
        // an empty string so formatting never receives null.
        builder.AddContent(9, (string)Text[MessageKey, Provider ?? string.Empty]);
        builder.CloseElement();
        // Without a handler no cancel link is written at all, so the notice cannot offer a cancel
        // that does nothing.
        if (OnCancel.HasDelegate)
        {
            builder.OpenComponent<Link>(10);
            builder.AddComponentParameter(11, "data-action", "cancel-sign-in");
            builder.AddComponentParameter(12, "Label", (string)Text["BrowserSignInWait_Cancel"]);
            // Wrapping the callback with this component as receiver rerenders this component after
            // the click.
            builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, OnCancel));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
