/*
 * Shows one release's notes in a Dialog titled with the product and version. The notes are split
 * into lines by ReleaseNoteLines, and the split is cached until Notes changes. A click outside the
 * dialog and the close button both just raise OnClose. The dialog keeps no open state of its own,
 * so the parent decides when it goes away. The caller's Action fragment renders beside the close
 * button.
 */
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// What one release says - its notes in a dialog, with a close button beside the caller's own action.
/// </summary>
public sealed class ReleaseNotesDialog : ComponentBase
{
    /// <summary>
    /// Product and Version fill the two arguments of the localized title.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    [Parameter, EditorRequired]
    public required string Version { get; set; }

    [Parameter, EditorRequired]
    public required string Notes { get; set; }

    /// <summary>The caller's action, shown beside the close button.</summary>
    [Parameter, EditorRequired]
    public required RenderFragment Action { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject]
    private IStringLocalizer<ReleaseNotesDialog> Text { get; set; } = null!;

    /// <summary>Each line of the notes becomes its own paragraph.</summary>
    private IReadOnlyList<string> Lines { get; set; } = [];
    /// <summary>
    /// The notes the current Lines came from, compared ordinally so an unchanged string is not
    /// split again.
    /// </summary>
    private string? LinesOf { get; set; }

    protected override void OnParametersSet()
    {
        if (!string.Equals(Notes, LinesOf, StringComparison.Ordinal))
        {
            LinesOf = Notes;
            Lines = ReleaseNoteLines.Of(Notes);
        }
    }

    private Task CloseAsync() =>
        OnClose.InvokeAsync();

    /// <summary>
    /// The width comes from a CSS custom property, so the stylesheet can change it without touching
    /// this code.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Dialog>(0);
        builder.AddComponentParameter(1, "Title", Text["ReleaseNotesDialog_Title", Product, Version].Value);
        builder.AddComponentParameter(2, "Width", "var(--space-release-notes)");
        builder.AddComponentParameter(3, "CancelledByAClickOutside", true);
        builder.AddComponentParameter(4, "OnCancel", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderNotes);
        builder.AddComponentParameter(6, "Buttons", (RenderFragment)RenderButtons);
        builder.CloseComponent();
    }

    private void RenderNotes(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "release-notes");
        foreach (var line in Lines)
        {
            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "release-notes-line");
            builder.AddContent(4, line);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The close button comes first, then a line break, then the caller's Action fragment as given.
    /// </summary>
    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, "data-action", "close");
        builder.AddComponentParameter(2, "Label", Text["ReleaseNotesDialog_Close"].Value);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, CloseAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n");
        builder.AddContent(5, Action);
    }
}
