using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

/// <summary>
/// One confirmation the user can skip the question about, and whether they do.
/// </summary>
public sealed record ConfirmationChoice
{
    /// <summary>
    /// The confirmation this switch is about.
    /// </summary>
    public required DesktopConfirmation Confirmation { get; init; }

    /// <summary>
    /// The confirmation's translated name.
    /// </summary>
    public required string Label { get; init; }

    /// <summary>
    /// An optional translated hint shown with the name.
    /// </summary>
    public string? Hint { get; init; }

    /// <summary>
    /// Whether the user is asked about it.
    /// </summary>
    public required bool Asked { get; init; }
}

/// <summary>
/// A flipped confirmation switch, with the confirmation it is for.
/// </summary>
public sealed record ConfirmationAsked
{
    /// <summary>
    /// The confirmation the switch came from.
    /// </summary>
    public required DesktopConfirmation Confirmation { get; init; }

    /// <summary>
    /// Whether the user is asked about it, `false` once it is skipped.
    /// </summary>
    public required bool Asked { get; init; }
}

/// <summary>
/// The confirmations the user can skip the reaffirmation of, one switch for each, with a note
/// below them.
/// </summary>
/// <remarks>
/// The page keeps no state of its own, it tells the parent about each flipped switch.
/// </remarks>
public sealed class ConfirmationsPage : ComponentBase
{
    [Inject] private IStringLocalizer<ConfirmationsPage> Text { get; set; } = null!;

    /// <summary>
    /// The confirmations the user can skip, in the order they are shown in, each with whether the 
    /// user is asked about it.
    /// </summary>
    [Parameter, EditorRequired]
    public required IReadOnlyList<ConfirmationChoice> Choices { get; set; }

    /// <summary>
    /// Raised when a switch is flipped, with the confirmation it is for and whether the user is 
    /// asked about it from now on.
    /// </summary>
    [Parameter]
    public EventCallback<ConfirmationAsked> AskedChanged { get; set; }

    /// <summary>
    /// Whether a switch is being saved and the page can not take another change.
    /// </summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>
    /// The page only reflects Choices and Busy, so the parent owns every switch's state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "confirmations-page");
        // Scope attribute that Blazor's isolated CSS for this component matches on. Every element
        // styled by that stylesheet needs it.
        builder.AddAttribute(2, "b-vz6cydoojb");

        // No key is set, so switches are matched by position when Choices changes between renders.
        foreach (var choice in Choices)
        {
            builder.OpenComponent<Checkbox>(3);
            builder.AddComponentParameter(4, "data-field", choice.Confirmation.Key);
            builder.AddComponentParameter(5, "Label", choice.Label);
            builder.AddComponentParameter(6, "Hint", choice.Hint);
            // A switch that is on means the user is asked, so turning it off skips the
            // confirmation.
            builder.AddComponentParameter(7, "Checked", choice.Asked);
            // Each iteration captures its own choice, so the callback reports the switch's
            // confirmation. Choices is not changed here, and the parent has to supply the new
            // Asked value.
            builder.AddComponentParameter(8, "CheckedChanged", EventCallback.Factory.Create<bool>(this, asked => AskedChanged.InvokeAsync(new ConfirmationAsked { Confirmation = choice.Confirmation, Asked = asked })));
            // One flag disables every switch, so only one change is saved at a time.
            builder.AddComponentParameter(9, "Disabled", Busy);
            builder.CloseComponent();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "confirmations-page-note");
        builder.AddAttribute(12, "b-vz6cydoojb");
        builder.OpenComponent<Hint>(13);
        // The note shows even when Choices is empty.
        builder.AddComponentParameter(14, "Text", (string)Text["ConfirmationsPage_AlwaysAsked"]);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
