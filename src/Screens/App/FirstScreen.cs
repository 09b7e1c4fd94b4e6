using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Welcome;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Desktop.Ui.Components.Errors;
using Jalronor.Sdk.Desktop.Ui.Components.Window;
using Jalronor.Sdk.Desktop.Ui.Screens.Welcome;

namespace Jalronor.Sdk.Desktop.Ui.Screens.App;

/// <summary>
/// The page holds the machine's first screen here until it has loaded what is needed to
/// show it — the machine's language and the screen's own first texts — so the first
/// frame is already finished and the text never turns over underneath it.
/// </summary>
internal sealed class FirstScreen
{
    /// <summary>
    /// Holders are counted by identity, so two holders that compare equal still hold separately and
    /// each must let go for itself.
    /// </summary>
    private readonly HashSet<object> _holding = new(ReferenceEqualityComparer.Instance);
    private bool _arrived;

    /// <summary>
    /// Whether the first screen has been drawn; re-checked when a waiting screen leaves so
    /// one standing behind it is never drawn first.
    /// </summary>
    public bool IsDrawn { get; private set; }

    /// <summary>
    /// Called when the first screen is drawn; cancels the wait for the window to show.
    /// </summary>
    public Action? Drawn { get; set; }

    /// <summary>
    /// Called when the last screen to have been waiting leaves, so the new first screen
    /// can be drawn if it has settled; set while a <see cref="FirstScreenSettling"/> demands it.
    /// </summary>
    public Action? Settling { get; set; }

    /// <summary>
    /// Holds back while the holder is loading something it should wait for first.
    /// </summary>
    /// <param name="holder">What may hold; identified by object identity.</param>
    public void Hold(object holder)
    {
        // Once the screen is drawn, holds are ignored, so a holder arriving late can never hold
        // back a screen already shown.
        if (IsDrawn == false)
        {
            _holding.Add(holder);
        }
    }

    /// <summary>
    /// Lets go of a holding; the screen is drawn once nothing holds.
    /// </summary>
    /// <param name="holder">What is letting go.</param>
    public void LetGo(object holder)
    {
        // Settling runs only when this holder really was holding. A second LetGo, or one from a
        // holder never added, does nothing.
        if (_holding.Remove(holder) && IsDrawn == false) { Settling?.Invoke(); }
    }

    /// <summary>
    /// The first screen has been added to the page; it waits for its own texts.
    /// </summary>
    public void Arrive()
    {
        _arrived = true;
        Settle();
    }

    /// <summary>
    /// Draws the first screen if it has arrived and nothing holds it.
    /// </summary>
    public void Settle()
    {
        // Both are needed. A screen with no holds that has not yet arrived, or an arrived one
        // still held, stays undrawn.
        if (_arrived && _holding.Count == 0) { Draw(); }
    }

    /// <summary>
    /// Draws the first screen once; later calls change nothing.
    /// </summary>
    public void Draw()
    {
        if (IsDrawn)
        {
            return;
        }

        // IsDrawn is set before Drawn is invoked, so a Draw re-entered from the callback returns
        // at once instead of drawing twice.
        IsDrawn = true;
        // Any holds left over are dropped, because they can no longer matter once the screen is
        // drawn.
        _holding.Clear();
        Drawn?.Invoke();
    }
}

/// <summary>
/// Announces that the first screen has been drawn; placed inside the machine's screen.
/// </summary>
internal sealed class FirstScreenDrawn : ComponentBase
{
    /// <summary>
    /// Renders the announcement.
    /// </summary>
    public static readonly RenderFragment Placed = builder =>
    {
        builder.OpenComponent<FirstScreenDrawn>(0);
        builder.CloseComponent();
    };

    [CascadingParameter]
    private FirstScreen? Screen { get; set; }

    /// <inheritdoc/>
    protected override void OnAfterRender(bool firstRender)
    {
        // Only the first render announces the draw. Later renders of the same component change
        // nothing, since Draw runs once.
        if (firstRender)
        {
            Screen?.Draw();
        }
    }
}

/// <summary>
/// Lets the machine's first screen be drawn once the page around it has finished its texts.
/// </summary>
internal sealed class FirstScreenSettling : ComponentBase, IDisposable
{
    private bool _asked;

    /// <summary>
    /// The first screen the page holds back; its own until then.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public required FirstScreen Screen { get; set; }

    /// <inheritdoc/>
    public void Dispose() => Screen.Settling = null;

    /// <inheritdoc/>
    protected override void OnInitialized() => Screen.Settling = Ask;

    /// <inheritdoc/>
    protected override bool ShouldRender() => _asked;

    /// <inheritdoc/>
    protected override void OnAfterRender(bool firstRender)
    {
        // Settle runs only after a render that Ask requested. Other renders skip it.
        if (_asked == false)
        {
            return;
        }

        // The flag is cleared before Settle, so a Settling raised during Settle asks for a new
        // render instead of being lost.
        _asked = false;
        Screen.Settle();
    }

    private void Ask()
    {
        _asked = true;
        // The render is queued through InvokeAsync because LetGo can come from a disposal outside
        // this component's own render. Settle then runs in OnAfterRender, after the page around
        // the screen has rendered.
        _ = InvokeAsync(StateHasChanged);
    }
}

/// <summary>
/// Carries the welcome of the machine to the next start: taken from the page before the
/// window shows, kept none, short of that, or dropped, as the keeping is switched off or
/// the page is left for another screen.
/// </summary>
internal sealed partial class LastWelcomeKeeping
{
    private readonly HashSet<object> _welcomes = new(ReferenceEqualityComparer.Instance);
    private readonly TaskCompletionSource _firstScreenDrawn = new();
    private int _asked;
    private bool _languageChanged;

    /// <summary>
    /// Asked again when what the welcome takes along has changed before it is kept.
    /// </summary>
    public event Action? Again;

    /// <summary>
    /// Knows the page this runs on really is the machine's.
    /// </summary>
    public required bool OnTheMachine { get; init; }

    /// <summary>
    /// Sends <see cref="KeepLastWelcome"/> and <see cref="ForgetLastWelcome"/>.
    /// </summary>
    public required IDispatcher Dispatcher { get; init; }

    /// <summary>
    /// Reads the language and the screen the kept text is shown for; null out of the page.
    /// </summary>
    public required Func<Task<string[]?>> Read { get; init; }

    /// <summary>
    /// Knows whether the settings are open; while they are, nothing is kept.
    /// </summary>
    public required Func<bool> SettingsOpen { get; init; }

    /// <summary>
    /// Logs a read the page did not give the text.
    /// </summary>
    public required ILogger Log { get; init; }

    /// <summary>
    /// Whether the welcome is kept: on the machine, with the language unchanged and the
    /// settings not open.
    /// </summary>
    public bool Keeps => OnTheMachine
        && _languageChanged == false
        && SettingsOpen() == false;

    /// <summary>
    /// The welcome screen has come where the page holds it; it is the machine's while held.
    /// </summary>
    public void Arrive(object welcome) => _welcomes.Add(welcome);

    /// <summary>
    /// The welcome screen has left the page.
    /// </summary>
    public void Leave(object welcome) => _welcomes.Remove(welcome);

    /// <summary>
    /// Takes the welcome again: what it keeps has changed before it reached the page.
    /// </summary>
    public void KeepAgain() => Again?.Invoke();

    /// <summary>
    /// Reads the welcome of the page before showing the window, or keeps none when
    /// <paramref name="inSight"/> says the page has been left for another screen by then.
    /// </summary>
    /// <param name="inSight">Knows the page is still the one where the read was started.</param>
    public async Task KeepAsync(Func<bool> inSight)
    {
        // A null inSight throws here rather than after the awaits below.
        ArgumentNullException.ThrowIfNull(inSight);
        // When keeping is off, nothing is read and the welcome kept before stays untouched.
        if (Keeps == false)
        {
            return;
        }

        // Each keep takes a new number. A later keep, or a ForgetAsync that bumps _asked, makes
        // this one stale, so its result is dropped below.
        var asked = ++_asked;
        string[]? welcome;
        try
        {
            // The texts are read only after the first screen is drawn. Before that, the welcome
            // screen's text may not be on the page yet.
            await _firstScreenDrawn.Task;
            welcome = await Read();
        }
        catch (JSDisconnectedException) { return; }
        catch (OperationCanceledException) { return; }
        catch (JSException exception)
        {
            // One that will not read keeps the welcome kept the start before; a machine
            // that keeps none at all is not a reason to give up the window.
            TheWelcomeWasNotRead(Log, exception);
            return;
        }

        // Only a result of exactly two strings is kept, so null or any other length is dropped.
        // Keeps and inSight are checked again because the language, the settings or the page may
        // have changed during the awaits.
        if (welcome is not [var language, var title] || asked != _asked || Keeps == false || inSight() == false)
        {
            return;
        }

        // The keep is sent without cancellation, so once it is started here it is not stopped by a
        // leaving page.
        await Dispatcher.SendAsync(new KeepLastWelcome(language, title), CancellationToken.None);
    }

    /// <summary>
    /// Drops the welcome kept before, keeping none the next start either.
    /// </summary>
    public Task ForgetAsync()
    {
        if (OnTheMachine == false)
        {
            return Task.CompletedTask;
        }

        // The bump makes any KeepAsync still waiting stale, so it cannot store a welcome after
        // this forget.
        _asked++;
        return Dispatcher.SendAsync(new ForgetLastWelcome(), CancellationToken.None);
    }

    /// <summary>
    /// The page is to find this language the next start; the welcome kept before is in the
    /// one it built, and its title said a further start will show.
    /// </summary>
    public Task TheLanguageChangedAsync()
    {
        // The flag is set first so Keeps is false from now on, and no later KeepAsync stores a
        // welcome in the old language.
        _languageChanged = true;
        return ForgetAsync();
    }

    /// <summary>
    /// The page has drawn the screen waiting to be the first, so the welcome screen's texts
    /// are on it and may be read; with no welcome screen on the page, the kept one is dropped.
    /// </summary>
    public Task TheFirstScreenIsDrawnAsync()
    {
        // TrySetResult tolerates repeated calls. Every read waiting in KeepAsync, or arriving
        // later, proceeds at once.
        _firstScreenDrawn.TrySetResult();
        // When no welcome screen is held on the page, the welcome kept from an earlier start is
        // dropped.
        return _welcomes.Count > 0 ? Task.CompletedTask : ForgetAsync();
    }

    [LoggerMessage(Level = LogLevel.Warning, Message = "The page did not give the welcome to keep for the next start; the one kept before stays.")]
    private static partial void TheWelcomeWasNotRead(ILogger log, Exception exception);
}

/// <summary>
/// The page no screen names: the address of it is outside the pages' set, reached by the
/// browser only, so it cannot reach any screen of its own.
/// </summary>
[Route("/not-found")]
public sealed class NotFoundScreen : ComponentBase, IDisposable
{
    private const string TheRoute = "not-found";
    private const string TheAddress = "{0}";
    /// <summary>
    /// Each instance gets its own ids, so aria-labelledby always points to this screen's title even
    /// when two are on the page.
    /// </summary>
    private readonly string _ids = $"not-found-{Guid.NewGuid():N}";
    private ObservedState<string?> _failed = null!;
    private string _before = string.Empty;
    private string _after = string.Empty;

    private string TitleId => _ids + "-title";

    [CascadingParameter] private DesktopApp? App { get; set; }
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IStringLocalizer<NotFoundScreen> Text { get; set; } = null!;
    [CascadingParameter] private IDesktopWindow CascadedWindow { get; set; } = null!;

    private string WindowChrome => DesktopWindows.ChromeOf(DesktopWindows.Of(CascadedWindow));

    /// <inheritdoc/>
    public void Dispose() => Navigation.LocationChanged -= Readdress;

    /// <inheritdoc/>
    protected override void OnInitialized()
    {
        // The split is capped at two parts around the first "{0}". For example, "Nothing at {0}
        // here" gives "Nothing at " and " here". A text without the placeholder gives one part,
        // and _after stays empty.
        var parts = Text["NotFoundScreen_TextAt"].Value.Split(TheAddress, 2);
        _before = parts[0];
        _after = parts is [_, var after] ? after : string.Empty;
        // The state starts from the address shown now. Readdress keeps it current as the location
        // changes.
        _failed = new(FailedNow());
        Navigation.LocationChanged += Readdress;
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", TheRoute);
        builder.AddAttribute(2, "data-window-chrome", WindowChrome);

        builder.OpenComponent<WindowCaption>(3);
        builder.CloseComponent();

        builder.OpenComponent<WelcomeMenu>(4);
        builder.AddComponentParameter(5, "Brand", TheBrand);
        builder.AddComponentParameter(6, "Footer", App?.Menu);
        builder.CloseComponent();

        builder.OpenElement(7, "main");
        builder.AddAttribute(8, "class", "not-found-main");
        builder.AddAttribute(9, "aria-labelledby", TitleId);

        builder.OpenElement(10, "h1");
        builder.AddAttribute(11, "class", "not-found-title");
        builder.AddAttribute(12, "id", TitleId);
        builder.AddContent(13, Text["NotFoundScreen_Title"].Value);
        builder.CloseElement();

        builder.OpenComponent<ObservedRegion<string?>>(14);
        builder.AddComponentParameter(15, "State", _failed);
        builder.AddComponentParameter(16, "Delay", TimeSpan.Zero);
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment<string?>)FailureText);
        builder.CloseComponent();

        builder.OpenComponent<Link>(18);
        builder.AddComponentParameter(19, "data-action", "back");
        builder.AddComponentParameter(20, "Label", Text["NotFoundScreen_Back"].Value);
        builder.AddComponentParameter(21, "Href", Navigation.BaseUri);
        builder.AddComponentParameter(22, "data-arrival-focus", true);
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
    }

    private RenderFragment FailureText(string? failed) => builder =>
    {
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "not-found-text");
        builder.AddAttribute(2, "data-message", failed is null ? "NotFoundScreen_Text" : "NotFoundScreen_TextAt");
        if (failed is not null)
        {
            builder.AddContent(3, _before);
            builder.OpenElement(4, "code");
            builder.AddAttribute(5, "class", "not-found-address");
            builder.AddContent(6, failed);
            builder.CloseElement();
            builder.AddContent(7, _after);
        }
        else
        {
            builder.AddContent(8, Text["NotFoundScreen_Text"].Value);
        }

        builder.CloseElement();
    };

    /// <summary>
    /// LocationChanged may be raised off the renderer's dispatcher, so the state is set through
    /// InvokeAsync.
    /// </summary>
    private void Readdress(object? sender, LocationChangedEventArgs change)
        => _ = InvokeAsync(() => _failed.Set(FailedNow()));

    /// <summary>
    /// Without an App, an empty fragment is passed, so WelcomeMenu always receives a Brand.
    /// </summary>
    private RenderFragment TheBrand => App?.Brand ?? (_ => { });

    private string? FailedNow()
    {
        var uri = Navigation.ToBaseRelativePath(Navigation.Uri);
        // The query and fragment are cut off before comparing. "not-found?x=1" still counts as
        // this page's own address and shows the general text.
        var relative = uri.AsSpan().IndexOfAny('?', '#') is var cut and >= 0 ? uri[..cut] : uri;
        // The failed address is shown with its query and fragment, prefixed with "/". For example,
        // "a/b?c" becomes "/a/b?c".
        return relative == TheRoute ? null : "/" + uri;
    }
}

/// <summary>
/// Holds the machine's first screen until the page around it has loaded what is needed to
/// show it — its texts — so the screen waiting to be shown is not drawn before then. The
/// component renders nothing; it exists to be dropped from the render tree together with
/// what holds until then, when the page no longer needs the holding.
/// </summary>
public sealed class SplashHold : ComponentBase, IDisposable
{
    /// <summary>
    /// Whether the screen may not be drawn while the component is rendered; the page clears
    /// it once what is needed is loaded, dropping the component from the render tree.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public required bool Holding { get; set; }

    [CascadingParameter] private FirstScreen? Screen { get; set; }

    /// <inheritdoc/>
    public void Dispose() => Screen?.LetGo(this);

    /// <inheritdoc/>
    protected override void OnParametersSet()
    {
        // Hold and LetGo are keyed on this instance, so repeated parameter sets with the same
        // value add or remove nothing more.
        if (Holding)
        {
            Screen?.Hold(this);
        }
        else
        {
            Screen?.LetGo(this);
        }
    }

    /// <inheritdoc/>
    protected override bool ShouldRender() => false;
}

/// <summary>
/// A boundary around the screen that reports what it could not draw — whether its own
/// renderer dropped the page, a screen's rendering fell, or something the desktop seam raised
/// — to the supervisor that decides what to do about it, while that decision takes a while; the
/// first screen holds till then instead of turning waiting into the page.
/// </summary>
public sealed class UnhandledErrorBoundary : ErrorBoundaryBase
{
    /// <summary>
    /// Reports what the boundary could not draw; the supervisor decides what to do about it.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public required Action<Exception> OnError { get; set; }

    /// <inheritdoc/>
    protected override Task OnErrorAsync(Exception exception)
    {
        // The error is only reported here, and the task completes at once. What happens next is
        // left to the receiver of OnError.
        OnError(exception);
        return Task.CompletedTask;
    }

    /// <inheritdoc/>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (CurrentException is null)
        {
            builder.AddContent(0, ChildContent);
            return;
        }

        builder.OpenComponent<UnhandledErrorNotice>(1);
        builder.CloseComponent();
        // The notice is followed by the draw announcement, so a first screen still held is drawn
        // even when its content failed, instead of waiting forever.
        builder.AddContent(2, FirstScreenDrawn.Placed);
    }
}
