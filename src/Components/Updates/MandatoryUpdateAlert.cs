/*
 * Shows a modal dialog for an update that must be applied, until the offer starts restarting or a
 * quit request is in flight. Each render builds a dialog element around an Alert holding the
 * release note lines, a failure line and the quit and update buttons. After a render, if the
 * dialog is visible but not yet open, the script module is imported once and its "open" is called
 * with the dialog and the selector of the button to focus. CloseDialogAsync calls "close", and
 * disposal sets _disposed first so an import or open still in progress hands the module back.
 */
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Updates;

/// <summary>
/// A modal alert for an update that must be applied - the user either updates or quits.
/// Hidden once the program restarts onto the update.
/// </summary>
public sealed class MandatoryUpdateAlert : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The component's script module, served from the package's static web assets.
    /// </summary>
    public const string Script = "./_content/Jalronor.Sdk.Desktop.Ui/Components/Updates/MandatoryUpdateAlert.razor.js";

    /// <summary>
    /// CSS selectors passed to the script's "open" to choose the button that takes focus; the quit
    /// one is used only after a quit request has returned without closing.
    /// </summary>
    private const string TheMainButton = ".button-primary";
    private const string TheQuitButton = ".button-secondary";

    /// <summary>A message up to this length fits the narrow alert.</summary>
    private const int TheLongestNarrowText = 130;

    /// <summary>
    /// Product, CurrentVersion and the offered version fill the localized message's three
    /// arguments, in that order.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Product { get; set; }

    /// <summary>The version of the running program, before the update.</summary>
    [Parameter, EditorRequired]
    public required string CurrentVersion { get; set; }

    /// <summary>
    /// Read on every render: Restarting hides the alert, Downloading disables the update button and
    /// shows Progress, Failed adds the error line, and Notes forces the wide layout.
    /// </summary>
    [Parameter, EditorRequired]
    public required OfferedDesktopUpdate Offered { get; set; }

    /// <summary>
    /// Raised by the update button; the component does no update work itself.
    /// </summary>
    [Parameter]
    public EventCallback OnUpdate { get; set; }

    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private IJSRuntime Scripts { get; set; } = null!;

    [Inject]
    private IStringLocalizer<MandatoryUpdateAlert> Text { get; set; } = null!;

    /// <summary>
    /// While true, nothing is rendered and OnAfterRenderAsync does not open the dialog; _quitting
    /// hides it for as long as a quit request runs.
    /// </summary>
    private bool Hidden => Offered.Restarting || _quitting;

    /// <summary>
    /// Formatted on each read, so Wide measures the text after the arguments are filled in: a
    /// 131-character result goes wide, a 130-character one does not.
    /// </summary>
    private string Message => Text["MandatoryUpdateAlert_Text", Product, CurrentVersion, Offered.Update.Version];

    /// <summary>Release notes or a long message need the wide alert.</summary>
    private bool Wide => Offered.Notes != null || Message.Length > TheLongestNarrowText;

    private ElementReference _dialog;
    private Button? _quit;
    /// <summary>
    /// Cached lines and the notes they were split from, so the split reruns only when Offered.Notes
    /// changes.
    /// </summary>
    private IReadOnlyList<string> Lines { get; set; } = [];
    private string? LinesOf { get; set; }

    private string LabelOfTheUpdate => Text[KeyOfTheUpdate, Offered.Progress];

    /// <summary>
    /// Not downloading with mode Download gives the download key; downloading gives the downloading
    /// key whatever the mode; anything else gives the restart key.
    /// </summary>
    private string KeyOfTheUpdate =>
        Offered is { Downloading: false } and { Update.Mode: DesktopUpdateMode.Download }
            ? "MandatoryUpdateAlert_Download"
            : Offered is { Downloading: true }
                ? "MandatoryUpdateAlert_Downloading"
                : "MandatoryUpdateAlert_Restart";

    private IJSObjectReference? _module;
    private bool _disposed;
    private bool _open;
    /// <summary>
    /// Set while the import and "open" are awaited, so a render that lands during those awaits does
    /// not start a second open.
    /// </summary>
    private bool _opening;
    private bool _quitting;

    /// <summary>Set when a close request comes back without closing, so focus returns to the quit button.</summary>
    private bool _backFromQuitting;

    /// <summary>
    /// The module is copied and cleared before any await, so a CloseDialogAsync or
    /// OnAfterRenderAsync running meanwhile finds no module; an open dialog is handed over with
    /// "close" and the dialog reference.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        var module = _module;
        _module = null;
        if (_open)
        {
            _open = false;
            await ScriptModules.LetGoAsync(module, "close", _dialog);
        }
        else
        {
            await ScriptModules.LetGoAsync(module);
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // The ordinal comparison treats null and null as equal, so absent notes are not split
        // again on each parameter set.
        if (!string.Equals(Offered.Notes, LinesOf, StringComparison.Ordinal))
        {
            LinesOf = Offered.Notes;
            Lines = ReleaseNoteLines.Of(Offered.Notes);
        }
        if (Offered.Restarting)
        {
            _backFromQuitting = false;
            await CloseDialogAsync();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render, not only the first, so these guards decide whether an open
        // is needed now.
        if (Hidden || _open || _opening || _disposed)
            return;

        _opening = true;
        try
        {
            if (_module == null)
            {
                var module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);
                if (_disposed)
                {
                    await ScriptModules.LetGoAsync(module);
                    return;
                }
                _module = module;
            }
            // Checked again because parameters can change during the import await, for example
            // when Offered starts restarting.
            if (Hidden)
                return;
            await _module.InvokeVoidAsync("open", _dialog, _backFromQuitting ? TheQuitButton : TheMainButton);
            _open = true;
        }
        catch (JSException) when (_disposed)
        {
        }
        finally
        {
            // Cleared even when the call throws, so a later render can try to open again.
            _opening = false;
        }
    }

    private async Task QuitAsync()
    {
        // Ignores repeated clicks while a quit request is already running.
        if (_quitting)
            return;
        _quitting = true;
        _backFromQuitting = false;
        await CloseDialogAsync();
        // Re-renders with Hidden true, which removes the dialog's content while the close request
        // is pending.
        StateHasChanged();
        try
        {
            await Dispatcher.SendAsync(new RequestDesktopClose());
        }
        finally
        {
            // Reached whether the request returns or throws; the alert shows again and the next
            // open focuses the quit button, while any exception still propagates.
            _quitting = false;
            _backFromQuitting = true;
        }
    }

    /// <summary>
    /// Wired to the Alert's OnHeld; it only moves focus after a quit request has come back.
    /// </summary>
    private async Task FocusTheQuitAsync()
    {
        if (_backFromQuitting && _quit != null)
            await _quit.FocusAsync();
    }

    private async Task CloseDialogAsync()
    {
        if (!_open || _module == null)
            return;
        // Cleared before the await, so a second call made during the close returns early.
        _open = false;
        try
        {
            await _module.InvokeVoidAsync("close", _dialog);
        }
        catch (JSDisconnectedException)
        {
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Hidden)
            return;

        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "mandatory-update");
        builder.AddAttribute(2, "data-message", "MandatoryUpdateAlert_Text");
        builder.AddElementReferenceCapture(3, element => _dialog = element);
        builder.OpenComponent<Alert>(4);
        builder.AddComponentParameter(5, "Kind", AlertKind.Warning);
        builder.AddComponentParameter(6, "Title", Text["MandatoryUpdateAlert_Title"].Value);
        builder.AddComponentParameter(7, "Text", Message);
        builder.AddComponentParameter(8, "Wide", Wide);
        builder.AddComponentParameter(9, "OnHeld", EventCallback.Factory.Create(this, FocusTheQuitAsync));
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)RenderContent);
        builder.AddComponentParameter(11, "Buttons", (RenderFragment)RenderButtons);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Notes that are only whitespace still produce the notes container, but with no lines in it.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder)
    {
        if (Offered.Notes != null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mandatory-update-notes");
            foreach (var line in Lines)
            {
                builder.OpenElement(2, "p");
                builder.AddAttribute(3, "class", "mandatory-update-line");
                builder.AddContent(4, line);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        if (Offered.Failed)
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "mandatory-update-error");
            builder.AddAttribute(7, "role", "alert");
            builder.AddAttribute(8, "data-message", "MandatoryUpdateAlert_Failed");
            builder.AddContent(9, Text["MandatoryUpdateAlert_Failed"].Value);
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Quit comes first, then the update button; data-progress is set only while downloading, and
    /// the reference capture keeps _quit for FocusTheQuitAsync.
    /// </summary>
    private void RenderButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, "data-action", "quit");
        builder.AddComponentParameter(2, "Label", Text["MandatoryUpdateAlert_Quit"].Value);
        builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, QuitAsync));
        builder.AddComponentReferenceCapture(4, component => _quit = (Button)component);
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\n");
        builder.OpenComponent<Button>(6);
        builder.AddComponentParameter(7, "data-action", "update");
        builder.AddComponentParameter(8, "data-message", KeyOfTheUpdate);
        builder.AddComponentParameter(9, "data-progress", Offered.Downloading ? Offered.Progress : null);
        builder.AddComponentParameter(10, "Label", LabelOfTheUpdate);
        builder.AddComponentParameter(11, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(12, "Disabled", Offered.Downloading);
        builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create(this, OnUpdate));
        builder.CloseComponent();
    }
}
