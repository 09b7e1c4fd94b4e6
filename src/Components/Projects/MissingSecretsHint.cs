/*
 * Joins the missing secret labels with a localized separator, fills the joined text into a
 * localized sentence, and passes that sentence to a Hint component.
 */
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// Names the secrets a project is missing; renders nothing when there are none.
public sealed class MissingSecretsHint : ComponentBase
{
    [Parameter, EditorRequired] public required IReadOnlyList<string> Labels { get; set; }
    [Inject] IStringLocalizer<MissingSecretsHint> Text { get; set; } = null!;

    /// <summary>
    /// The joined labels are the resource's single format argument; for example, labels A and B
    /// with a separator of ", " give "A, B" as that argument.
    /// </summary>
    string Worded => Text["MissingSecretsHint_Text", string.Join(Text["MissingSecretsHint_Separator"].Value, Labels)];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty list adds no Hint at all, so callers can pass the list unconditionally.
        if (Labels.Count > 0)
        {
            builder.OpenComponent<Hint>(0);
            // data-message carries the fixed resource key rather than the localized text, so it
            // reads the same in every language.
            builder.AddComponentParameter(1, "data-message", "MissingSecretsHint_Text");
            builder.AddComponentParameter(2, "Text", Worded);
            builder.CloseComponent();
        }
    }
}
