/*
 * Renders one project as a colored icon beside a text block: a title row holding the name and
 * optional tunnel and favorite icons, then the detail line, then the hints. Each part is a span
 * with a fixed class name for styling, and the icon labels come from the injected localizer.
 */
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

public sealed class ProjectCell : ComponentBase
{
    [Parameter, EditorRequired] public required string Initials { get; set; }
    [Parameter, EditorRequired] public required ProjectColor Color { get; set; }
    [Parameter, EditorRequired] public required string Name { get; set; }
    /// One line under the name.
    [Parameter, EditorRequired] public required string Detail { get; set; }
    /// Points the tunnel out with an icon and says so on hover.
    [Parameter] public bool Tunneled { get; set; }
    [Parameter] public bool Favorite { get; set; }
    [Parameter] public RenderFragment? LeadingHints { get; set; }
    /// <summary>
    /// Defaults to an empty list, so the nested MissingSecretsHint renders nothing unless the
    /// caller passes labels.
    /// </summary>
    [Parameter] public IReadOnlyList<string> MissingSecrets { get; set; } = [];
    /// Whatever page-specific hints belong with the name.
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Inject] IStringLocalizer<ProjectCell> Text { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "project-cell");
        builder.OpenComponent<ProjectIcon>(2);
        builder.AddComponentParameter(3, "Initials", Initials);
        builder.AddComponentParameter(4, "Color", Color);
        builder.CloseComponent();
        // Puts literal whitespace between the inline spans, which the browser shows as one space.
        builder.AddMarkupContent(5, "\n    ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "project-item-text");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "project-item-title");
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "project-item-name");
        builder.AddContent(12, Name);
        builder.CloseElement();
        if (Tunneled)
        {
            builder.OpenComponent<Tooltip>(13);
            builder.AddComponentParameter(14, "Text", Text["ProjectCell_Tunneled"].Value);
            // The tooltip hands a TooltipTarget to its child content, and that target's
            // DescribedBy value links the icon span to the tooltip text.
            builder.AddAttribute(15, "ChildContent", (RenderFragment<TooltipTarget>)(context => inner =>
            {
                // Sequence numbers restart at 0 because this lambda writes into the fragment's own
                // builder, not the outer one.
                inner.OpenElement(0, "span");
                inner.AddAttribute(1, "class", "project-item-tunnel");
                inner.AddAttribute(2, "aria-describedby", context.DescribedBy);
                inner.OpenComponent<Icon>(3);
                inner.AddComponentParameter(4, "Name", "ssh");
                inner.AddComponentParameter(5, "Label", Text["ProjectCell_Tunneled"].Value);
                inner.CloseComponent();
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        if (Favorite)
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "project-item-favorite");
            builder.OpenComponent<Icon>(18);
            builder.AddComponentParameter(19, "Name", "nodes/star");
            builder.AddComponentParameter(20, "Label", Text["ProjectCell_Favorite"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Closes the title span opened at sequence 8, so the tunnel and favorite icons sit inside
        // the title row next to the name.
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n        ");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "project-item-detail");
        builder.AddContent(24, Detail);
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n        ");
        // LeadingHints comes before the missing-secrets hint and ChildContent comes after it; a
        // null fragment adds nothing.
        builder.AddContent(26, LeadingHints);
        builder.AddMarkupContent(27, "\n        ");
        builder.OpenComponent<MissingSecretsHint>(28);
        builder.AddComponentParameter(29, "Labels", MissingSecrets);
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\n        ");
        builder.AddContent(31, ChildContent);
        // Closes the text span first and then the outer project-cell span.
        builder.CloseElement();
        builder.CloseElement();
    }
}
