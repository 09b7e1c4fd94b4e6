using Jalronor.Sdk.Desktop.Ui.Components.Window;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Welcome;

/// <summary>
/// The welcome screen that every desktop SDK app shows when it has nothing to open: the caption,
/// a left menu with the product and its footer, and the page surface with the reopen search.
/// </summary>
public sealed partial class WelcomeFrame : ComponentBase, IAsyncDisposable, IHandleEvent
{
    /// <summary>The delay an asked loading waits before it shows, so a fast load never flashes an indicator.</summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>The time a shown loading stays, so a load that just appeared never leaves already.</summary>
    public static readonly TimeSpan LoaderMinimum = TimeSpan.FromMilliseconds(400);

    /// <summary>The module this screen imports for its shortcuts.</summary>
    public const string Script = "./_content/Jalronor.Sdk.Desktop.Ui/Screens/Welcome/WelcomeFrame.razor.js";

    private ElementReference _frame;
    private ElementReference _overlays;
    private SearchField? _search;
    private IJSObjectReference? _module;
    private bool _disposed;

    // One key stroke must not run the shortcut both here (on the frame) and inside a focused
    // field whose text is cleared. This frame's keys bubble from the whole subtree, a dialog
    // included - so they run only over the frame itself, not over a focused overlay.
    private bool _overTheFrame;

    // Race the loading, the two minimums, and the leaving.
    private CancellationTokenSource? _timing;

    // The loading bar whose busy flag was read when this page rendered, so an indicator the
    // screen hid or railed meanwhile leaves the bar too - the same minimums either way. A
    // cascading snapshot of a live signal stayed at its first reading and froze the bar at
    // indeterminate in a frame that outlived the loading.
    private readonly ObservedState<LoadingView> _loadingShown = new(LoadingView.Hidden);

    // The screen's body in its own region, so a screen swap rebuilds the loading bar only - the
    // bar sits up front in the page's child sequence, and a body that shared its sequence would
    // remount the bar on every swap, running its indeterminate animation from the beginning
    // instead of through the flushed cascading change. And so the loaded screen renders before
    // the observed cascading value the chrome reads in OnAfterRenderAsync flushes - the rails
    // toggle off that value, before the screen's child components exist in the loaded frame.
    private readonly ObservedState<RenderFragment?> _body = new(null, ReferenceEqualityComparer.Instance);

    // The regions, made once in MakeTheRegions.
    private RenderFragment<LoadingView> _loadingContent = default!;
    private RenderFragment<RenderFragment?> _bodyContent = default!;

    // The welcome is asked kept again until this screen's first render has reported in.
    private bool _toKeep = true;
    private bool _loading;
    private bool _shown;
    private bool _inPlace;
    private DateTimeOffset _shownAt;

    // The screen's first parameters set is the screen coming of age here, so the location the
    // welcome froze belongs to that page.
    private bool _placed;

    // The welcome's splash, held until this screen has loaded or has nothing to load.
    private bool _holdsTheSplash;
    private AfterDrawing? _afterDrawing;
    private string? _address;

    public WelcomeFrame()
    {
        // The regions are built once, so their fragment instances stay the same across renders.
        MakeTheRegions();
    }
    
    /// <summary>The product's name, shown in the brand block.</summary>
    [Parameter, EditorRequired]
    public required string Product { get; set; }
    
    /// <summary>The product's logo image, as a url.</summary>
    [Parameter, EditorRequired]
    public required string Logo { get; set; }
    
    /// <summary>The product's version, when it has one.</summary>
    [Parameter]
    public string? Version { get; set; }
    
    /// <summary>
    /// The left menu's footer: the credits action and the account block, given by the product's
    /// welcome footer; nothing when the screen has no footer of its own.
    /// </summary>
    [Parameter]
    public RenderFragment? Footer { get; set; }
    
    /// <summary>The reopen search's accessible name and placeholder.</summary>
    [Parameter, EditorRequired]
    public required string SearchLabel { get; set; }
    
    /// <summary>
    /// The page's search text, kept where the caller holds it. Pairs with <see cref="SearchChanged"/>.
    /// </summary>
    [Parameter]
    public string? Search { get; set; }
    
    /// <summary>
    /// Fires when the page's search text changes - on what the caller rebuilds the reopen
    /// filtering from. Pairs with <see cref="Search"/>.
    /// </summary>
    [Parameter]
    public EventCallback<string> SearchChanged { get; set; }
    
    /// <summary>The toolbar's actions: the reopen's sort and row display, given by the product.</summary>
    [Parameter]
    public RenderFragment? Actions { get; set; }

    /// <summary>
    /// Fires when the New shortcut runs over the frame - the screen starts a new document, given
    /// by the product. Assigned, the shortcut is claimed; when not, it stays the webview's.
    /// </summary>
    [Parameter]
    public EventCallback OnNew { get; set; }

    /// <summary>The screen's body, on the page surface; when not, the screen has nothing in it.</summary>
    [Parameter]
    public RenderFragment? Body { get; set; }
    
    /// <summary>
    /// Whether the body's load is underway - the loading bar takes off and the page surface
    /// dims; the last loaded content stays until the body replaces it.
    /// </summary>
    [Parameter]
    public bool Loading { get; set; }
    
    /// <summary>
    /// The loading words, announced with the bar; when not, the screen announces the loading
    /// itself.
    /// </summary>
    [Parameter]
    public string? LoadingText { get; set; }
    
    /// <summary>
    /// Whatever sits outside the chrome: the page's overlays - a dialog - or status toasts that
    /// must not squeeze the chrome.
    /// </summary>
    [Parameter]
    public RenderFragment? Overlays { get; set; }
    
    /// <summary>Whether the last load could not run; a failed page is not kept.</summary>
    [Parameter]
    public bool Failed { get; set; }

    [Inject]
    private TimeProvider Clock { get; set; } = default!;

    [Inject]
    private Keyboard Keys { get; set; } = default!;

    [Inject]
    private IJSRuntime Runtime { get; set; } = default!;

    [CascadingParameter]
    private IDesktopWindow? CascadedWindow { get; set; }

    [CascadingParameter]
    private FirstScreen? FirstScreen { get; set; }
    
    [CascadingParameter]
    private LastWelcomeKeeping? Keeping { get; set; }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>Whether the kept page is still what ought to be kept.</summary>
    private bool Keepable =>
        !_disposed
        && !_loading
        && !_shown
        && !Failed
        && string.IsNullOrEmpty(Search);

    private string? WindowChrome => DesktopWindows.ChromeOf(DesktopWindows.Of(CascadedWindow));
    private string FindingShortcut => Keys.IsMac ? "Meta+F" : "Control+F";

    private void ShowTheLoading()
    {
        // InPlace and Dimmed are never both true, and all three flags are false until the delay
        // has passed. A load shorter than 300ms therefore changes nothing on screen.
        _loadingShown.Set(new LoadingView(
            _shown && _inPlace,
            _shown && !_inPlace,
            _shown,
            LoadingText));
    }

    /// <summary>Puts the focus on the reopen search, when the page has one.</summary>
    public ValueTask FocusSearchAsync() => _search?.FocusAsync() ?? ValueTask.CompletedTask;

    /// <summary>Lets go of the keys.</summary>
    public async ValueTask DisposeAsync()
    {
        // Cancelled first, so a pending show or hide returns instead of touching a disposed frame.
        _timing?.Cancel();
        _timing?.Dispose();
        _timing = null;
        _disposed = true;
        // Released here too, so a frame disposed mid-load never keeps the first screen's splash
        // held.
        if (_holdsTheSplash)
        {
            _holdsTheSplash = false;
            FirstScreen?.LetGo(this);
        }

        Navigation.LocationChanged -= Moved;
        if (Keeping is { } keeping)
        {
            // Unhooked before Leave, so a later Again cannot reach this disposed frame.
            keeping.Again -= KeepAgain;
            keeping.Leave(this);
        }

        await ScriptModules.LetGoAsync(_module, "release", _frame);
    }

    /// <summary>
    /// Events run their callback without the render that ComponentBase adds after each event.
    /// Visible changes reach the page only through the observed regions or a parameter set, so a
    /// key press or search input does not re-render the whole frame.
    /// </summary>
    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg) => callback.InvokeAsync(arg);

    // Keeps the page after each render it is asked for, and the keys once at the first render.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The keep starts before the module import is awaited, so on the first render the two run
        // side by side. The keep is not held back by the script load.
        var keeping = KeepTheWelcomeAsync();
        if (firstRender)
        {
            await KeepTheKeysAsync();
        }

        await keeping;
    }

    private async Task KeepTheKeysAsync()
    {
        var module = await Runtime.InvokeAsync<IJSObjectReference>("import", Script);
        // The frame may have been disposed while the import was pending. The module is released
        // here because DisposeAsync already ran with no module to release.
        if (_disposed)
        {
            await ScriptModules.LetGoAsync(module);
            return;
        }

        _module = module;
        try
        {
            await _module.InvokeVoidAsync("keep", _frame, _overlays, Keys.ForScripts);
        }
        catch (JSException) when (_disposed)
        {
            // The script context is gone with the window.
        }
    }

    private Task KeepTheWelcomeAsync()
    {
        if (_toKeep && Keepable && Keeping is { Keeps: true } keeping)
        {
            // Cleared before the call, so each ask yields one keep. The predicate goes along so
            // the keeping can check again later whether the page is still keepable.
            _toKeep = false;
            return keeping.KeepAsync(() => Keepable);
        }

        return Task.CompletedTask;
    }

    // Places the component that runs an asked keep after the page's next render.
    private void AfterTheDrawing(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AfterDrawing>(0);
        builder.AddComponentReferenceCapture(1, placed => _afterDrawing = (AfterDrawing)placed);
        builder.CloseComponent();
    }
    
    // Kept again once this page has rendered.
    private void KeepAgain()
    {
        _toKeep = true;
        // Before the first render _afterDrawing is null and nothing is asked. _toKeep stays true,
        // so the next OnAfterRenderAsync keeps instead.
        _afterDrawing?.Ask(KeepTheWelcomeAsync);
    }

    private void Moved(object? sender, LocationChangedEventArgs moved)
    {
        if (string.Equals(RouteOf(moved.Location), _address, StringComparison.Ordinal))
        {
            return;
        }

        // Unsubscribed at the first real move, so the page is forgotten at most once from here.
        Navigation.LocationChanged -= Moved;
        Keeping?.ForgetAsync();
    }

    private static string RouteOf(string address)
        => Uri.TryCreate(address, UriKind.Absolute, out var uri) ? uri.AbsolutePath : address;

    protected override void OnParametersSet()
    {
        _body.Set(Body);
        ShowTheLoading();
        // The route, the keeping and the splash are claimed once per component, on the first
        // parameters. Later sets only refresh the body and the bar.
        if (!_placed)
        {
            _placed = true;
            _address = RouteOf(Navigation.Uri);
            Navigation.LocationChanged += Moved;
            if (Keeping is { } keeping)
            {
                keeping.Arrive(this);
                keeping.Again += KeepAgain;
            }

            if (Loading)
            {
                // The splash is held only when the screen arrives loading. A screen that starts
                // idle never holds it.
                _holdsTheSplash = true;
                FirstScreen?.Hold(this);
            }
        }

        // Timers restart only when Loading flips. Repeated sets with the same value leave a
        // pending show or hide running.
        if (Loading != _loading)
        {
            _loading = Loading;
            // A new load asks for a keep again, so the page is kept once that load settles and
            // Keepable holds.
            _toKeep |= Loading;
            // Restart cancels the previous show or hide, so a stale timer never applies. Going
            // loading again while a hide waits keeps the bar up.
            Restart();
            // Restart has just assigned _timing, so it is not null here.
            TimeTheLoading(_timing!.Token);
        }

        LetGoOfTheSplash();
    }

    private void TimeTheLoading(CancellationToken cancellation)
    {
        if (_loading)
        {
            // A load that resumes while the bar is still shown needs no second delay. The bar
            // simply stays.
            if (!_shown)
            {
                _ = ShowAfterTheDelayAsync(cancellation);
            }
        }
        else if (_shown)
        {
            // Time still owed to the minimum. For example, shown at t=0 and done at t=150ms leaves
            // 250ms. Done at t=500ms gives a negative value, and the bar hides at once.
            var left = _shownAt + LoaderMinimum - Clock.GetUtcNow();
            _ = HideAfterAsync(left, cancellation);
        }
    }

    // Done with the welcome's splash once the screen has nothing to load or its load showed.
    private void LetGoOfTheSplash()
    {
        // While the bar is shown the splash stays held, so it is released at the hide, after the
        // minimum.
        if (_holdsTheSplash && !_loading && !_shown)
        {
            _holdsTheSplash = false;
            FirstScreen?.LetGo(this);
        }
    }

    // A key bubbles through the overlays before it reaches the frame, so their keydown marks
    // its own stroke.
    private void PressOverTheFrame() => _overTheFrame = true;

    private async Task PressAsync(KeyboardEventArgs key)
    {
        // The overlays' handler marks the stroke before it bubbles here. The flag is reset on
        // every key, so a mark never carries over to the next stroke.
        var stroke = _overTheFrame;
        _overTheFrame = false;
        if (stroke)
        {
            return;
        }

        // New wins over Find when a key matches both. Without a delegate the key is left to the
        // webview.
        if (OnNew.HasDelegate && Keys.Creates(key))
        {
            await OnNew.InvokeAsync();
            return;
        }

        if (_search is not null && Keys.Finds(key))
        {
            await FocusSearchAsync();
            await _search.SelectAsync();
        }
    }

    private void Restart()
    {
        _timing?.Cancel();
        _timing?.Dispose();
        _timing = new CancellationTokenSource();
    }

    private async Task ShowAfterTheDelayAsync(CancellationToken cancellation)
    {
        try
        {
            await Task.Delay(LoaderDelay, Clock, cancellation);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        await InvokeAsync(() =>
        {
            // The cancel can land between the delay ending and the dispatch running, so it is
            // checked again on the renderer's thread.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            _shown = true;

            // The bar takes the body's place when there is no body yet.
            _inPlace = Body is null;
            _shownAt = Clock.GetUtcNow();
            ShowTheLoading();
        });
    }

    private async Task HideAfterAsync(TimeSpan left, CancellationToken cancellation)
    {
        if (left > TimeSpan.Zero)
        {
            try
            {
                await Task.Delay(left, Clock, cancellation);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        await InvokeAsync(() =>
        {
            // Same recheck as the show: a restart during dispatch must not hide a bar that a new
            // load just kept up.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            _shown = false;
            _inPlace = false;
            ShowTheLoading();
            LetGoOfTheSplash();

            // Kept again once the chrome's flush has rendered the loaded screen - after the
            // screen's first render the kept page is the loaded screen, and the chrome's rail
            // widths only toggle after.
            _afterDrawing?.Ask(KeepTheWelcomeAsync);
        });
    }

    private sealed record LoadingView(bool InPlace, bool Dimmed, bool Busy, string? Text)
    {
        public static readonly LoadingView Hidden = new(false, false, false, null);
    }
}
