using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Jalronor.Sdk.Ui.Components.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
/// A titled message paragraph with the view's buttons.
/// </summary>
public sealed class AccountNotice : ComponentBase
{
    /// <summary>
    /// Each instance gets its own id so several notices on one page label their own sections.
    /// </summary>
    readonly string _id = $"account-notice-{Guid.NewGuid():N}";

    /// <summary>How the message paragraph is marked.</summary>
    [Parameter]
    public BannerKind Kind { get; set; } = BannerKind.Information;

    /// <summary>The heading's words, shown as given.</summary>
    [Parameter, EditorRequired]
    public required string Title { get; set; }

    /// <summary>The paragraph's words, shown as given.</summary>
    [Parameter, EditorRequired]
    public required string Text { get; set; }

    /// <summary>The message key of <see cref="Title"/>, exposed on the heading.</summary>
    [Parameter, EditorRequired]
    public required string TitleKey { get; set; }

    /// <summary>The message key of <see cref="Text"/>, exposed on the paragraph.</summary>
    [Parameter, EditorRequired]
    public required string TextKey { get; set; }

    /// <summary>What follows the paragraph and sits above the buttons.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    /// <summary>The view's buttons.</summary>
    [Parameter]
    public RenderFragment? Buttons { get; set; }

    string TitleId => _id + "-title";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "account-notice");
        // The section is named by its heading through this id.
        builder.AddAttribute(2, "aria-labelledby", TitleId);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "account-notice-title");
        builder.AddAttribute(5, "id", TitleId);
        builder.AddAttribute(6, "data-message", TitleKey);
        builder.AddContent(7, Title);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "account-notice-banner");
        // The key goes on a wrapping div because the banner takes only its parameters here.
        builder.AddAttribute(10, "data-message", TextKey);
        builder.OpenComponent<Banner>(11);
        builder.AddComponentParameter(12, "Kind", Kind);
        builder.AddComponentParameter(13, "Inline", true);
        builder.AddComponentParameter(14, "Text", Text);
        builder.CloseComponent();
        builder.CloseElement();

        if (ChildContent is not null)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "account-notice-text");
            builder.AddContent(17, ChildContent);
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "account-notice-buttons");
        // The buttons row is rendered even when Buttons is null, leaving an empty container.
        builder.AddContent(20, Buttons);
        builder.CloseElement();
        builder.CloseElement();
    }
}
