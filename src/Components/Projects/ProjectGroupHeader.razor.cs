using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Icons;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>
/// A strip of the project list's own, set off from the projects: expandable with
/// a chevron toggle that takes a click like the projects and opens a context menu
/// on a right click, or a flat, presentational title over a group.
/// </summary>
public sealed class ProjectGroupHeader : ComponentBase
{
    /// <summary>
    /// This is a scope attribute repeated on every element, including the raw markup lines, so
    /// scoped styles apply to them.
    /// </summary>
    private const string Scope = "b-cft3uors3b";

    /// <summary>A host id; rendered on expandable headers only.</summary>
    [Parameter] public string? Id { get; set; }

    /// <summary>
    /// The group's stable identity — opaque; what the file list's roving reorder
    /// reads back to tell a group apart from the projects it moves. Set on every
    /// header, flat or expandable.
    /// </summary>
    [Parameter] public string? Key { get; set; }

    /// <summary>
    /// The group's own place among the reorderable units — opaque; what the file
    /// list's roving reorder reads back to tell the groups apart, the way it reads
    /// a project's <c>Place</c> back to place it. Set on every header, flat or
    /// expandable; <c>null</c> when the host keeps no order of its own.
    /// </summary>
    [Parameter] public int? Place { get; set; }

    [Parameter, EditorRequired] public required string Title { get; set; }

    /// <summary>Expandable headers toggle; flat ones are just a title.</summary>
    [Parameter] public bool Expandable { get; set; }

    /// <summary>
    /// The content is shown (chevron down) or collapsed (chevron right).
    /// Only read when <see cref="Expandable"/>.
    /// </summary>
    [Parameter] public bool Expanded { get; set; }

    /// <summary>
    /// The roving selection is on the header. Only read when <see cref="Expandable"/>.
    /// </summary>
    [Parameter] public bool Selected { get; set; }

    /// <summary>
    /// Moves the roving selection here; fired before <see cref="OnToggle"/>.
    /// </summary>
    [Parameter] public EventCallback OnSelect { get; set; }

    /// <summary>Expandable headers only — the handler flips <see cref="Expanded"/>.</summary>
    [Parameter] public EventCallback OnToggle { get; set; }

    /// <summary>
    /// Expandable headers only — the right click that opens a context menu, fired
    /// with where the click landed. The header prevents the browser's own menu.
    /// Flat headers take no right click.
    /// </summary>
    [Parameter] public EventCallback<PopupOrigin> OnContextMenu { get; set; }

    /// <summary>
    /// Selection is awaited before the toggle, so the host moves the roving selection first and
    /// only then flips Expanded.
    /// </summary>
    private async Task ToggleAsync()
    {
        await OnSelect.InvokeAsync();
        await OnToggle.InvokeAsync();
    }

    private Task AskAtPointerAsync(MouseEventArgs press) =>
        OnContextMenu.InvokeAsync(PopupOrigin.At(press.ClientX, press.ClientY));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Expandable)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "id", Id);
            builder.AddAttribute(2, "data-key", Key);
            // A null Place yields no data-place attribute, since Blazor omits attributes with a
            // null value.
            builder.AddAttribute(3, "data-place", Place);
            // When the header is not selected, the trailing space is left in the class string with
            // nothing after it.
            builder.AddAttribute(4, "class", "project-group-header project-group-header-expandable " + (Selected ? "project-group-header-selected" : null));
            builder.AddAttribute(5, "role", "option");
            builder.AddAttribute(6, "aria-selected", Selected ? "true" : "false");
            builder.AddAttribute(7, "aria-expanded", Expanded ? "true" : "false");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAsync));
            builder.AddAttribute(9, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, AskAtPointerAsync));
            // Preventing the default stops the browser's own menu. Stopping propagation keeps an
            // enclosing list from also handling the right click.
            builder.AddEventPreventDefaultAttribute(10, "oncontextmenu", true);
            builder.AddEventStopPropagationAttribute(11, "oncontextmenu", true);
            builder.AddAttribute(12, Scope);
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "project-group-header-cell");
            builder.AddAttribute(15, Scope);
            builder.OpenComponent<Icon>(16);
            builder.AddComponentParameter(17, "Name", Expanded ? "general/chevronDown" : "general/chevronRight");
            builder.CloseComponent();
            builder.AddMarkupContent(18, "\n            ");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "project-group-header-title");
            builder.AddAttribute(21, Scope);
            builder.AddContent(22, Title);
            builder.CloseElement();
            // The divider line is emitted as raw markup, so it must carry the scope attribute by
            // hand.
            builder.AddMarkupContent(23, $"\n            <span class=\"project-group-header-line\" aria-hidden=\"true\" {Scope}></span>");
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // A flat header has no id, selection, expansion or handlers, and its presentation role
        // keeps it out of the option set. Key and Place are still written so the reorder can tell
        // groups apart.
        builder.OpenElement(24, "li");
        builder.AddAttribute(25, "class", "project-group-header");
        builder.AddAttribute(26, "role", "presentation");
        builder.AddAttribute(27, "data-key", Key);
        builder.AddAttribute(28, "data-place", Place);
        builder.AddAttribute(29, Scope);
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "project-group-header-cell");
        builder.AddAttribute(32, Scope);
        builder.OpenElement(33, "span");
        builder.AddAttribute(34, "class", "project-group-header-title");
        builder.AddAttribute(35, Scope);
        builder.AddContent(36, Title);
        builder.CloseElement();
        builder.AddMarkupContent(37, $"\n            <span class=\"project-group-header-line\" aria-hidden=\"true\" {Scope}></span>");
        builder.CloseElement();
        builder.CloseElement();
    }
}
