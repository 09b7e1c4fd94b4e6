using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.OAuth;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

/// <summary>
/// One project in the project library drawer — composes
/// <see cref="ProjectCell"/> with the per-item chrome: click-to-select, the
/// double-click to open, the selected state, and a busy veil ("cloning…",
/// "tunneling…") with the card's options hidden while a step runs. The options
/// popover is anchored to the item's <see cref="MoreId"/>, the trigger-element form.
/// </summary>
public sealed class ProjectItem : ComponentBase
{
    /// <summary>
    /// This is a scope attribute repeated on every element this item renders, so scoped styles
    /// apply to them.
    /// </summary>
    private const string Scope = "b-oga0hyio03";

    /// <summary>Unique drawer id; the options trigger uses <c>&lt;Id&gt;-more</c>.</summary>
    [Parameter, EditorRequired] public required string Id { get; set; }

    /// <summary>What the card says — the project is the one and only domain type.</summary>
    [Parameter, EditorRequired] public required ProjectEntry Project { get; set; }

    /// <summary>
    /// The roving selection — drawn as the selected class and the <c>aria-selected</c>.
    /// </summary>
    [Parameter] public bool Selected { get; set; }

    /// <summary>
    /// The item's own place among the reorderable units — opaque; what the file
    /// list's roving reorder reads back to place the item and renumber the rest.
    /// <c>null</c> when the host keeps no order of its own.
    /// </summary>
    [Parameter] public int? Place { get; set; }

    /// <summary>
    /// Shows the busy veil in place of the options trigger: the loader, or the
    /// browser sign-in wait.
    /// </summary>
    [Parameter] public bool Busy { get; set; }

    /// <summary>
    /// What the card is busy doing, when the host knows — cloning, tunneling.
    /// Null shows the loader alone.
    /// </summary>
    [Parameter] public string? BusyText { get; set; }

    /// <summary>
    /// The busy step is the browser's to finish: the veil shows the browser
    /// sign-in wait instead of the loader.
    /// </summary>
    [Parameter] public bool BusyInBrowser { get; set; }

    /// <summary>
    /// Whose sign-in the browser waits on — a provider's name, or null for the
    /// chooser card's directory sign-in.
    /// </summary>
    [Parameter] public string? BusyBrowserProvider { get; set; }

    /// <summary>
    /// The host lets its own busy step be given up: the busy veil shows a cancel
    /// link under the loader, and the browser wait's cancel calls it too.
    /// </summary>
    [Parameter] public EventCallback OnCancelBusy { get; set; }

    /// <summary>
    /// Moves the roving selection here — the typed mouse tuple, so the host reads
    /// none of the event back. Busy gating is the handler's: the one such guard.
    /// </summary>
    [Parameter] public EventCallback<MouseEventArgs> OnSelect { get; set; }

    /// <summary>The double click opens the project.</summary>
    [Parameter] public EventCallback OnOpen { get; set; }

    [Parameter] public EventCallback OnMore { get; set; }

    /// <summary>
    /// The right click that opens the context menu, fired with where it landed.
    /// The item prevents the browser's own menu.
    /// </summary>
    [Parameter] public EventCallback<PopupOrigin> OnContextMenu { get; set; }

    /// <summary>The options trigger the popover is anchored to — <c>&lt;Id&gt;-more</c>.</summary>
    public string MoreId => Id + "-more";

    /// <summary>
    /// The busy step waits on the browser, so the veil shows the sign-in wait.
    /// </summary>
    private bool WaitsForTheBrowser => Busy && BusyInBrowser;

    [Inject] private IStringLocalizer<ProjectItem> Text { get; set; } = default!;

    private Task AskAtPointerAsync(MouseEventArgs press) =>
        OnContextMenu.InvokeAsync(PopupOrigin.At(press.ClientX, press.ClientY));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "data-place", Place);
        // A null value leaves data-state off entirely unless the item is busy in the browser.
        builder.AddAttribute(3, "data-state", WaitsForTheBrowser ? "waiting-for-browser" : null);
        builder.AddAttribute(4, "class", "project-item " + (Selected ? "project-item-selected" : null));
        builder.AddAttribute(5, "role", "option");
        builder.AddAttribute(6, "aria-selected", Selected ? "true" : "false");
        // aria-busy is written only while busy, and is omitted rather than set to "false"
        // otherwise.
        builder.AddAttribute(7, "aria-busy", Busy ? "true" : null);
        // OnSelect is passed through with the raw mouse arguments and has no busy check here. Any
        // busy gating is the host handler's job.
        builder.AddAttribute(8, "onclick", OnSelect);
        builder.AddAttribute(9, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpen));
        builder.AddAttribute(10, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, AskAtPointerAsync));
        // The item prevents the browser menu and stops the right click from reaching the list's
        // own context handler.
        builder.AddEventPreventDefaultAttribute(11, "oncontextmenu", true);
        builder.AddEventStopPropagationAttribute(12, "oncontextmenu", true);
        builder.AddAttribute(13, Scope);

        builder.OpenComponent<ProjectCell>(14);
        builder.AddComponentParameter(15, "Initials", Project.Initials);
        builder.AddComponentParameter(16, "Color", IdentityColors.ToProjectColor(Project.Color));
        builder.AddComponentParameter(17, "Name", Project.Name);
        builder.AddComponentParameter(18, "Detail", Project.Detail);
        builder.AddComponentParameter(19, "Tunneled", Project.Tunneled);
        builder.AddComponentParameter(20, "Favorite", Project.Favorite);
        builder.AddComponentParameter(21, "MissingSecrets", Project.MissingSecrets);
        builder.CloseComponent();

        // While busy, the options trigger is not rendered at all, so MoreId has no element to
        // anchor a popover to.
        if (Busy)
        {
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "project-item-busy");
            // Clicks inside the veil are kept from reaching the li, so pressing cancel neither
            // selects nor opens the item.
            builder.AddEventStopPropagationAttribute(24, "onclick", true);
            builder.AddEventStopPropagationAttribute(25, "ondblclick", true);
            builder.AddAttribute(26, Scope);
            // The browser wait takes OnCancelBusy whether or not it has a delegate. The loader
            // branch shows its cancel link only when one is bound.
            if (WaitsForTheBrowser)
            {
                builder.OpenComponent<BrowserSignInWait>(27);
                builder.AddComponentParameter(28, "Provider", BusyBrowserProvider);
                builder.AddComponentParameter(29, "OnCancel", OnCancelBusy);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<Loader>(30);
                builder.CloseComponent();
                if (BusyText is { } busyText)
                {
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "project-item-busy-text");
                    builder.AddAttribute(33, Scope);
                    builder.AddContent(34, busyText);
                    builder.CloseElement();
                }
                if (OnCancelBusy.HasDelegate)
                {
                    builder.OpenComponent<Link>(35);
                    builder.AddComponentParameter(36, "OnClick", OnCancelBusy);
                    builder.AddComponentParameter(37, "Label", Text["ProjectItem_CancelBusy"].Value);
                    builder.CloseComponent();
                }
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "id", MoreId);
            builder.AddAttribute(40, "class", "project-item-more");
            // Stopping propagation keeps a click on the options button from also selecting the
            // row, and a double click on it from opening the project.
            builder.AddEventStopPropagationAttribute(41, "onclick", true);
            builder.AddEventStopPropagationAttribute(42, "ondblclick", true);
            builder.AddAttribute(43, Scope);
            builder.OpenComponent<ToolbarButton>(44);
            builder.AddComponentParameter(45, "data-action", "more");
            builder.AddComponentParameter(46, "Label", Text["ProjectItem_More"].Value);
            builder.AddComponentParameter(47, "Icon", "general/moreVertical");
            builder.AddComponentParameter(48, "OnClick", OnMore);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
