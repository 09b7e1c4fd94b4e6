/*
 * Asks, through a warning Alert, whether to discard unsaved changes in one or more tabs, or
 * whether to quit or restart the app with them. OnParametersSet rejects inconsistent parameters
 * before each render, and the null-forgiving uses in Title rely on that. TitleKey picks a message
 * by Action and by whether Count is 1, and Title formats it. The buttons depend on whether
 * OnSaveAll has a handler. In either layout, the cancel button is captured into _cancel so the
 * Alert's OnHeld can focus it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Confirmations;

/// <summary>A request to confirm before tabs with unsaved changes close.</summary>
public sealed class UnsavedChangesAlert : ComponentBase
{
    /// <summary>
    /// Set by reference capture when a cancel button renders, so it is null before the first
    /// render.
    /// </summary>
    Button? _cancel;

    /// <summary>The tabs that would close; one or more.</summary>
    [Parameter, EditorRequired]
    public required int Count { get; set; }

    /// <summary>The tab the request asks about, when only one.</summary>
    [Parameter]
    public string? Name { get; set; }

    /// <summary>What the request asks to do with those tabs.</summary>
    [Parameter]
    public UnsavedChangesAction Action { get; set; }

    /// <summary>The product a quit or restart would end.</summary>
    [Parameter]
    public string? Product { get; set; }

    /// <summary>Fires when the user keeps the changes, and the app with them.</summary>
    [Parameter]
    public EventCallback OnCancel { get; set; }

    /// <summary>Fires when the user closes the tabs and discards the changes.</summary>
    [Parameter]
    public EventCallback OnDiscard { get; set; }

    /// <summary>Fires when the user saves every tab first; rendered only when given.</summary>
    [Parameter]
    public EventCallback OnSaveAll { get; set; }

    [Inject]
    IStringLocalizer<UnsavedChangesAlert> Localized { get; set; } = default!;

    /// <summary>
    /// Quit and restart messages take Product and Count whatever the count, while other actions
    /// take Name for one tab and Count otherwise. For example, a quit with Count 3 formats the
    /// quit-many message with Product and 3, and another action with Count 1 formats the
    /// discard-one message with Name.
    /// </summary>
    string Title => Action switch
    {
        UnsavedChangesAction.Quit or UnsavedChangesAction.Restart => Localized[TitleKey, Product!, Count],
        _ => Count == 1 ? Localized[TitleKey, Name!] : Localized[TitleKey, Count]
    };

    string TitleKey => Action switch
    {
        UnsavedChangesAction.Quit => Count == 1
            ? "UnsavedChangesAlert_QuitOne"
            : "UnsavedChangesAlert_QuitMany",
        UnsavedChangesAction.Restart => Count == 1
            ? "UnsavedChangesAlert_RestartOne"
            : "UnsavedChangesAlert_RestartMany",
        _ => Count == 1 ? "UnsavedChangesAlert_DiscardOne" : "UnsavedChangesAlert_DiscardMany"
    };

    bool EndsTheApp => Action is UnsavedChangesAction.Quit or UnsavedChangesAction.Restart;

    /// <summary>
    /// The checks run in order, so Count 0 fails on the first. Name is required only for a single
    /// tab when the app keeps running, since quit and restart titles never use Name. Product is
    /// required whenever the app would end, even for one tab.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (Count < 1)
        {
            throw new InvalidOperationException(
                $"{nameof(UnsavedChangesAlert)} asks about at least one tab, not {Count}.");
        }

        if (Count == 1 && !EndsTheApp && string.IsNullOrWhiteSpace(Name))
        {
            throw new InvalidOperationException(
                $"{nameof(UnsavedChangesAlert)} names the one tab it asks about, by {nameof(Name)}.");
        }

        if (EndsTheApp && string.IsNullOrWhiteSpace(Product))
        {
            throw new InvalidOperationException(
                $"{nameof(UnsavedChangesAlert)} names the product it asks to end, by {nameof(Product)}.");
        }
    }

    /// <summary>
    /// Handed to the Alert as OnHeld. It does nothing when no cancel button has been captured yet.
    /// </summary>
    async Task FocusTheCancelAsync()
    {
        if (_cancel is not null)
        {
            await _cancel.FocusAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "unsaved-changes-alert");
        // Exposes which message the title used, since the localized title itself varies by culture
        // and arguments.
        builder.AddAttribute(2, "data-message", TitleKey);
        builder.OpenComponent<Alert>(3);
        builder.AddComponentParameter(4, "Kind", AlertKind.Warning);
        builder.AddComponentParameter(5, "Title", Title);
        builder.AddComponentParameter(6, "Text", Localized["UnsavedChangesAlert_Text"].Value);
        builder.AddComponentParameter(7, "OnHeld", EventCallback.Factory.Create(this, FocusTheCancelAsync));
        // The Alert gets OnCancel as well, so its own cancel path and the cancel button reach the
        // same callback.
        builder.AddComponentParameter(8, "OnCancel", EventCallback.Factory.Create(this, OnCancel));
        builder.AddAttribute(9, "Buttons", (RenderFragment)(buttons =>
        {
            // With a save handler the order is discard, cancel, then save-all as the primary
            // button. The early return keeps the two-button layout, where discard is primary, from
            // also rendering. The two layouts use separate sequence ranges, 10–23 and 24–33.
            if (OnSaveAll.HasDelegate)
            {
                buttons.OpenComponent<Button>(10);
                buttons.AddComponentParameter(11, "data-action", "discard");
                buttons.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, OnDiscard));
                buttons.AddComponentParameter(13, "Label", Localized["UnsavedChangesAlert_Discard"].Value);
                buttons.CloseComponent();

                buttons.OpenComponent<Button>(14);
                buttons.AddComponentParameter(15, "data-action", "cancel");
                buttons.AddComponentParameter(16, "OnClick", EventCallback.Factory.Create(this, OnCancel));
                buttons.AddComponentParameter(17, "Label", Localized["UnsavedChangesAlert_Cancel"].Value);
                buttons.AddComponentReferenceCapture(18, button => _cancel = (Button)button);
                buttons.CloseComponent();

                buttons.OpenComponent<Button>(19);
                buttons.AddComponentParameter(20, "data-action", "save-all");
                buttons.AddComponentParameter(21, "Variant", ButtonVariant.Primary);
                buttons.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create(this, OnSaveAll));
                buttons.AddComponentParameter(23, "Label", Localized["UnsavedChangesAlert_SaveAll"].Value);
                buttons.CloseComponent();
                return;
            }

            buttons.OpenComponent<Button>(24);
            buttons.AddComponentParameter(25, "data-action", "cancel");
            buttons.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, OnCancel));
            buttons.AddComponentParameter(27, "Label", Localized["UnsavedChangesAlert_Cancel"].Value);
            buttons.AddComponentReferenceCapture(28, button => _cancel = (Button)button);
            buttons.CloseComponent();

            buttons.OpenComponent<Button>(29);
            buttons.AddComponentParameter(30, "data-action", "discard");
            buttons.AddComponentParameter(31, "Variant", ButtonVariant.Primary);
            buttons.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, OnDiscard));
            buttons.AddComponentParameter(33, "Label", Localized["UnsavedChangesAlert_Discard"].Value);
            buttons.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
