using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.OAuth.Waits;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Jalronor.Sdk.Ui.Primitives.Tables;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Hint = Jalronor.Sdk.Ui.Primitives.Feedback.Hint;
using HintStatus = Jalronor.Sdk.Ui.Primitives.Feedback.HintStatus;
using Loader = Jalronor.Sdk.Ui.Primitives.Feedback.Loader;

namespace Jalronor.Sdk.Desktop.Ui.Components.OAuth;

/// <summary>Shows and drives one slot of the desktop token vault.</summary>
/// <remarks>
/// It follows the kept OAuth token and the OAuth wait for its own slot, and shows from them the
/// token's status, the obtain and discard buttons, the device code a browser flow is waiting on
/// with its countdown, the reason the last obtain was refused, and the claims the token names.
/// Closing the view cancels both watches.
/// </remarks>
public sealed class OAuthTokenState : ComponentBase, IDisposable
{
    /// <summary>How often the expiry countdown reads the clock again while a wait runs.</summary>
    /// <remarks>
    /// A countdown in minutes and seconds needs to read the time itself once a second; a longer
    /// interval leaves it visibly stuck, a shorter one only re-reports a value that did not change.
    /// </remarks>
    private static readonly TimeSpan CountdownRefresh = TimeSpan.FromSeconds(1);

    private readonly CancellationTokenSource _gone = new();
    private readonly ObservedState<Shown> _shown = new(Shown.Nothing, null);
    private readonly ObservedState<string> _remaining = new(string.Empty, null);
    private IReadOnlyList<DataColumn> _claimColumns = Array.Empty<DataColumn>();
    private CancellationTokenSource? _watching;
    private ITimer? _expiry;
    private OAuthTokenSlot? _watched;

    /// <summary>The element id of the view.</summary>
    [Parameter]
    [EditorRequired]
    public required string Id { get; set; }

    /// <summary>The slot whose token this view shows.</summary>
    [Parameter]
    [EditorRequired]
    public required OAuthTokenSlot Slot { get; set; }

    /// <summary>The client settings a token is obtained under.</summary>
    [Parameter]
    [EditorRequired]
    public required OAuthClientSettings Settings { get; set; }

    /// <summary>Receives the fields the settings were refused for.</summary>
    [Parameter]
    public EventCallback<IReadOnlyList<OAuthFieldRefusal>> OnRefused { get; set; }

    /// <summary>Why obtaining is not possible right now, absent when it is.</summary>
    [Parameter]
    public string? Unavailable { get; set; }

    /// <summary>The secrets an obtain is sent with.</summary>
    [Parameter]
    public OAuthSecrets Secrets { get; set; } = OAuthSecrets.None;

    [Inject]
    private IDispatcher Dispatcher { get; set; } = default!;

    [Inject]
    private TimeProvider Clock { get; set; } = default!;

    [Inject]
    private ILogger<OAuthTokenState> Log { get; set; } = default!;

    [Inject]
    private Clipboard Clipboard { get; set; } = default!;

    [Inject]
    private IStringLocalizer<OAuthTokenState> Text { get; set; } = default!;

    /// <summary>What the view shows: the held token, the running wait's state, and the last result.</summary>
    internal sealed record Shown
    {
        /// <summary>Nothing read yet, nothing running, nothing copied and no refusal.</summary>
        public static readonly Shown Nothing = new();

        /// <summary>Whether the kept value has been read even once.</summary>
        public bool Read { get; init; }

        /// <summary>The held token, absent when none is.</summary>
        public OAuthToken? Token { get; init; }

        /// <summary>Whether the held token's expiry has passed while it was shown.</summary>
        public bool Expired { get; init; }

        /// <summary>The claims the held token names, absent when it names none.</summary>
        public TableRows<OAuthClaim>? Claims { get; init; }

        /// <summary>Whether an obtain is running right now.</summary>
        public bool Waiting { get; init; }

        /// <summary>The code a running browser flow is waiting on, absent otherwise.</summary>
        public OAuthDeviceCode? DeviceCode { get; init; }

        /// <summary>What copying the open code last told, absent before it is tried.</summary>
        public bool? Copied { get; init; }

        /// <summary>The reason the last obtain was refused, absent when none was.</summary>
        public OAuthFailure? Failure { get; init; }

        /// <summary>
        /// This shown view carrying <paramref name="token"/> and the rows its claims make.
        /// </summary>
        public Shown Holding(OAuthToken? token) =>
            this with
            {
                Read = true,
                Token = token,
                Expired = false,
                Claims = token?.Claims is { Count: > 0 } claims
                    ? TableRows<OAuthClaim>.Of(claims, claim => claim.Name)
                    : null,
            };
    }

    /// <summary>Where a browser flow's device code goes, posted onto the renderer thread.</summary>
    private sealed class DeviceCodeReporter : IProgress<OAuthDeviceCode>
    {
        private readonly OAuthTokenState _state;

        /// <summary>Binds this reporter to <paramref name="state"/>, the component it reports to.</summary>
        public DeviceCodeReporter(OAuthTokenState state)
        {
            _state = state;
        }

        /// <inheritdoc />
        public void Report(OAuthDeviceCode value) => _state.InvokeAsync(() => _state.Show(value));
    }

    /// <summary>Cancels the watches and the waits started under this view before it lets go.</summary>
    public void Dispose()
    {
        // The watch source is cancelled before _gone, so watches stop before the waits that depend
        // on _gone are cancelled.
        _watching?.Cancel();
        _watching?.Dispose();
        _expiry?.Dispose();
        _gone.Cancel();
        _gone.Dispose();
    }

    /// <summary>Builds the claims table's columns under the culture this instance renders in.</summary>
    protected override void OnInitialized()
    {
        // The columns are built once, so their labels use the culture in effect when the view
        // starts.
        _claimColumns = [
            new()
            {
                Label = Text["OAuthTokenState_ClaimName"],
            },
            new()
            {
                Label = Text["OAuthTokenState_ClaimValue"],
            },
        ];
    }

    /// <summary>
    /// Starts the watches when the view is first given its slot, and again when a different slot
    /// replaces it.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Parameters are set again on every parent render; the watches restart only when a
        // different slot arrives, otherwise they would be cancelled and restarted each time.
        if (_watched == Slot)
        {
            return;
        }

        _watched = Slot;
        // The watches of the previous slot are cancelled first, so they cannot post values for the
        // old slot into the new state.
        _watching?.Cancel();
        _watching?.Dispose();
        // The watches are linked to _gone, so disposing the view also stops watches started for an
        // earlier slot.
        _watching = CancellationTokenSource.CreateLinkedTokenSource(_gone.Token);
        // The state is reset before the new watches start, so the token, wait state and claims of
        // the previous slot are not shown under the new one.
        _shown.Set(Shown.Nothing);
        // The slot and the cancellation token are taken into locals, so the watches keep following
        // the slot they were started for even if Slot changes later.
        var slot = Slot;
        var cancellationToken = _watching.Token;

        _ = Watches.FollowAsync(
            Dispatcher,
            new WatchKeptOAuthToken(slot),
            token => InvokeAsync(() =>
            {
                // Watch callbacks can arrive off the renderer thread, so the state is changed
                // inside InvokeAsync.
                _shown.Update(shown => shown.Holding(token));
                // The status says "valid until" only until then: at the expiry it is drawn again, as expired.
                _expiry?.Dispose();
                _expiry = token?.ExpiresAt is { } at && at > Clock.GetUtcNow()
                    ? Clock.CreateTimer(_ => InvokeAsync(() => _shown.Update(shown => shown with { Expired = true })),
                        null, TimeSpan.FromMilliseconds(Math.Min((at - Clock.GetUtcNow()).TotalMilliseconds, uint.MaxValue - 1d)), Timeout.InfiniteTimeSpan)
                    : null;
            }),
            Log,
            _ => Task.CompletedTask,
            cancellationToken);
        _ = Watches.FollowAsync(
            Dispatcher,
            new WatchOAuthWait(slot.Name),
            waiting => InvokeAsync(() => _shown.Update(shown => shown with { Waiting = waiting })),
            Log,
            _ => Task.CompletedTask,
            cancellationToken);
    }

    /// <summary>Lays out the status row, the running wait, the last refusal and the claims.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "oauth-token-state");
        builder.AddAttribute(2, "id", Id);
        builder.OpenComponent<ObservedRegion<Shown>>(3);
        builder.AddComponentParameter(4, "State", _shown);
        builder.AddComponentParameter(5, "Delay", TimeSpan.Zero);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment<Shown>)(shown => inner => BuildShown(inner, shown)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>Lays out what <paramref name="shown"/> holds.</summary>
    private void BuildShown(RenderTreeBuilder builder, Shown shown)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "oauth-token-state-row");
        builder.AddAttribute(2, "data-slot", Slot.Name);
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "oauth-token-state-status");
        builder.AddAttribute(5, "role", "status");
        // aria-busy is set only until the kept token has been read once, so assistive technology
        // is not told the status is settled while it still shows the initial value.
        builder.AddAttribute(6, "aria-busy", shown.Read ? null : "true");
        builder.AddAttribute(7, "data-message", StatusKeyOf(shown.Token));
        builder.AddContent(8, StatusOf(shown.Token));
        builder.CloseElement();

        // The obtain and discard buttons are hidden while a wait runs, so a second obtain or a
        // discard cannot start during the first.
        if (!shown.Waiting)
        {
            builder.OpenComponent<Button>(9);
            builder.AddComponentParameter(10, "data-action", "obtain");
            builder.AddComponentParameter(11, "Label", Text["OAuthTokenState_Obtain"].Value);
            builder.AddComponentParameter(12, "Variant", ButtonVariant.Primary);
            // The obtain button is disabled, not hidden, when obtaining is unavailable; the reason
            // shows in the hint below it.
            builder.AddComponentParameter(13, "Disabled", Unavailable is not null);
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, ObtainAsync));
            builder.CloseComponent();
            if (shown.Token is not null)
            {
                builder.OpenComponent<Button>(15);
                builder.AddComponentParameter(16, "data-action", "discard");
                builder.AddComponentParameter(17, "Label", Text["OAuthTokenState_Discard"].Value);
                builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, DiscardAsync));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();

        if (Unavailable is not null)
        {
            builder.OpenComponent<Hint>(19);
            builder.AddComponentParameter(20, "Text", Unavailable);
            builder.CloseComponent();
        }

        if (shown.Waiting)
        {
            // A running wait with no device code yet, or a flow that never uses one, shows only
            // the loader and a cancel link.
            if (shown.DeviceCode is { } code)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "oauth-token-state-device");
                builder.AddAttribute(23, "role", "group");
                builder.AddAttribute(24, "aria-label", Text["OAuthTokenState_Device_Name"].Value);
                builder.OpenElement(25, "span");
                builder.AddAttribute(26, "data-message", "OAuthTokenState_Device");
                builder.AddAttribute(27, "data-verification", code.VerificationUri.AbsoluteUri);
                builder.AddContent(28, Text["OAuthTokenState_Device", code.VerificationUri.AbsoluteUri].Value);
                builder.CloseElement();

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "oauth-token-state-row");
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "oauth-token-state-code");
                builder.OpenComponent<TextField>(33);
                builder.AddComponentParameter(34, "data-field", "code");
                builder.AddComponentParameter(35, "Label", Text["OAuthTokenState_Code_Name"].Value);
                builder.AddComponentParameter(36, "Value", code.UserCode);
                builder.AddComponentParameter(37, "ReadOnly", true);
                builder.AddComponentParameter(38, "Monospace", true);
                builder.AddComponentParameter(39, "Spellcheck", false);
                builder.AddComponentParameter(40, "SelectsOnFocus", true);
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenComponent<Button>(41);
                builder.AddComponentParameter(42, "data-action", "copy");
                builder.AddComponentParameter(43, "Label", Text["OAuthTokenState_Copy"].Value);
                builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create(this, CopyAsync));
                builder.CloseComponent();
                if (shown.Copied is { } copied)
                {
                    builder.OpenComponent<Hint>(45);
                    builder.AddComponentParameter(46, "Text", copied ? Text["OAuthTokenState_Copied"].Value : Text["OAuthTokenState_NotCopied"].Value);
                    builder.AddComponentParameter(47, "Status", copied ? HintStatus.Success : HintStatus.Warning);
                    builder.AddComponentParameter(48, "role", "status");
                    builder.AddComponentParameter(49, "data-message", copied ? "OAuthTokenState_Copied" : "OAuthTokenState_NotCopied");
                    builder.CloseComponent();
                }

                builder.CloseElement();

                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "oauth-token-state-row");
                builder.OpenComponent<Link>(52);
                builder.AddComponentParameter(53, "data-action", "open-page");
                builder.AddComponentParameter(54, "Label", Text["OAuthTokenState_OpenPage"].Value);
                builder.AddComponentParameter(55, "External", true);
                builder.AddComponentParameter(56, "OnClick", EventCallback.Factory.Create(this, OpenPageAsync));
                builder.CloseComponent();
                builder.OpenComponent<ObservedRegion<string>>(57);
                builder.AddComponentParameter(58, "State", _remaining);
                builder.AddComponentParameter(59, "Delay", TimeSpan.Zero);
                builder.AddComponentParameter(60, "Refresh", (Func<CancellationToken, Task<string>>)RemainingAsync);
                builder.AddComponentParameter(61, "RefreshEvery", CountdownRefresh);
                builder.AddComponentParameter(62, "ChildContent", (RenderFragment<string>)(remaining => countdown =>
                {
                    countdown.OpenElement(0, "span");
                    countdown.AddAttribute(1, "class", "oauth-token-state-countdown");
                    countdown.AddAttribute(2, "data-remaining", remaining);
                    countdown.AddContent(3, Text["OAuthTokenState_ExpiresIn", remaining].Value);
                    countdown.CloseElement();
                }));
                builder.CloseComponent();
                builder.OpenComponent<Link>(63);
                builder.AddComponentParameter(64, "data-action", "cancel");
                builder.AddComponentParameter(65, "Label", Text["OAuthTokenState_Cancel"].Value);
                builder.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "oauth-token-state-row");
                builder.OpenComponent<Loader>(69);
                builder.CloseComponent();
                builder.OpenElement(70, "span");
                // The waiting text depends on whether the settings open a browser, so the message
                // matches what the user is waiting for.
                builder.AddAttribute(71, "data-message", Settings.OpensBrowser ? "OAuthTokenState_WaitingForBrowser" : "OAuthTokenState_Obtaining");
                builder.AddContent(72, Settings.OpensBrowser ? Text["OAuthTokenState_WaitingForBrowser"].Value : Text["OAuthTokenState_Obtaining"].Value);
                builder.CloseElement();
                builder.OpenComponent<Link>(73);
                builder.AddComponentParameter(74, "data-action", "cancel");
                builder.AddComponentParameter(75, "Label", Text["OAuthTokenState_Cancel"].Value);
                builder.AddComponentParameter(76, "OnClick", EventCallback.Factory.Create(this, CancelAsync));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        if (shown.Failure is { } failure)
        {
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "oauth-token-state-refusal");
            builder.AddAttribute(79, "data-message", SaidKey(failure));
            builder.OpenComponent<Banner>(80);
            builder.AddComponentParameter(81, "Kind", BannerKind.Error);
            builder.AddComponentParameter(82, "Inline", true);
            builder.AddComponentParameter(83, "Text", Said(failure));
            builder.AddComponentParameter(84, "Detail", Detail(failure));
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (shown.Claims is { } claims)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "oauth-token-state-claims");
            builder.OpenComponent<Hint>(87);
            builder.AddComponentParameter(88, "data-message", "OAuthTokenState_Claims");
            builder.AddComponentParameter(89, "Text", Text["OAuthTokenState_Claims"].Value);
            builder.CloseComponent();
            builder.OpenComponent<DataTable<OAuthClaim>>(90);
            builder.AddComponentParameter(91, "Columns", _claimColumns);
            builder.AddComponentParameter(92, "Rows", claims);
            builder.AddComponentParameter(93, "Label", Text["OAuthTokenState_Claims_Name"].Value);
            // As many rows are reserved as there are claims, so the table keeps its height while
            // it renders.
            builder.AddComponentParameter(94, "ReservedRows", claims.Count);
            builder.AddComponentParameter(95, "Row", (RenderFragment<OAuthClaim>)(claim => row =>
            {
                row.OpenComponent<TableCell>(0);
                row.AddComponentParameter(1, "ChildContent", (RenderFragment)(cell => cell.AddContent(0, claim.Name)));
                row.CloseComponent();
                row.OpenComponent<TableCell>(2);
                row.AddComponentParameter(3, "ChildContent", (RenderFragment)(cell =>
                {
                    cell.OpenElement(0, "span");
                    cell.AddAttribute(1, "class", "oauth-token-state-value");
                    cell.AddContent(2, claim.Value);
                    cell.CloseElement();
                }));
                row.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>States what the slot's token is in the moment, from when it expires against the clock.</summary>
    private string StatusOf(OAuthToken? token) => token?.ExpiresAt is { } expiry && expiry > Clock.GetUtcNow()
        ? Text[StatusKeyOf(token), TimeZoneInfo.ConvertTime(expiry, Clock.LocalTimeZone).ToString("t", System.Globalization.CultureInfo.CurrentCulture)]
        : Text[StatusKeyOf(token)];

    /// <summary>Names the text key for what the slot's token is.</summary>
    private string StatusKeyOf(OAuthToken? token) => token is null
        ? "OAuthTokenState_None"
        : token.ExpiresAt is not { } expiry
            ? "OAuthTokenState_Valid"
            : expiry > Clock.GetUtcNow()
                ? "OAuthTokenState_ValidUntil"
                : "OAuthTokenState_Expired";

    /// <summary>
    /// Obtains a token for the slot under the settings, or hands the fields they were refused for
    /// to the caller.
    /// </summary>
    private async Task ObtainAsync()
    {
        var created = OAuthClientSettings.TryCreate(
            Settings,
            out var client,
            out var refused);
        if (!created)
        {
            // When the settings do not form a flow, nothing is sent; the refused fields go to the
            // parent to show next to the settings.
            await OnRefused.InvokeAsync(refused);
            return;
        }

        // The last refusal and the copy hint are cleared before the new obtain is sent, so they do
        // not stay on screen while it runs.
        _shown.Update(shown => shown with { Failure = null, Copied = null });
        // The obtain runs under _gone.Token rather than the watch token, so changing the slot does
        // not cancel an obtain that is already running, and closing the view does.
        var outcome = await Dispatcher.SendAsync(
            new ObtainOAuthToken(
                Slot,
                client,
                Secrets,
                new DeviceCodeReporter(this)),
            _gone.Token);
        // When the obtain returns, the device code is dropped whatever the outcome, so the code
        // and countdown no longer show.
        _shown.Update(shown => shown with
        {
            DeviceCode = null,
            Failure = outcome.Failure is { Refusal: not OAuthRefusal.Unspecified } failure
                ? failure
                : null,
        });
    }

    /// <summary>Empties the slot and forgets the last refusal.</summary>
    private Task DiscardAsync()
    {
        _shown.Update(shown => shown with { Failure = null });
        return Dispatcher.SendAsync(new ForgetOAuthToken(Slot), _gone.Token);
    }

    /// <summary>Cancels the running wait.</summary>
    private Task CancelAsync() => Dispatcher.SendAsync(new CancelOAuthWait(Slot.Name), _gone.Token);

    /// <summary>
    /// Puts the code on the clipboard and states whether that happened.
    /// </summary>
    /// <remarks>
    /// The code is what the person at the other device types in to approve this one, so copying
    /// it is the point of the button.
    /// </remarks>
    private async Task CopyAsync()
    {
        // The code is read when the button is pressed, so a code replaced or cleared in the
        // meantime is never copied.
        if (_shown.Value.DeviceCode is { } code)
        {
            var copied = await Clipboard.WriteAsync(code.UserCode, _gone.Token);
            // The clipboard result is kept as a bool, so the hint can tell success from failure;
            // while it is null no hint shows.
            _shown.Update(shown => shown with { Copied = copied });
        }
    }

    /// <summary>Opens the page the code is approved on.</summary>
    private Task OpenPageAsync() => _shown.Value.DeviceCode is { } code
        ? Dispatcher.SendAsync(
            new OpenExternalLink(code.VerificationUriComplete ?? code.VerificationUri),
            _gone.Token)
        : Task.CompletedTask;

    /// <summary>Reads the countdown again, empty when no code is shown.</summary>
    private Task<string> RemainingAsync(CancellationToken cancellationToken) =>
        Task.FromResult(_shown.Value.DeviceCode is { } code ? Remaining(code) : string.Empty);

    /// <summary>How long the device code has before it expires.</summary>
    /// <remarks>
    /// Minutes and two-digit seconds, never below zero, so the countdown does not widen once a second.
    /// </remarks>
    private string Remaining(OAuthDeviceCode code)
    {
        // The device code's expiry is an absolute instant, so the time left is read against the
        // injected clock on every refresh rather than counted down from the first value.
        var left = code.ExpiresAt - Clock.GetUtcNow();
        // Once the code has expired the difference turns negative; clamping it to zero keeps the
        // text at "0:00" instead of showing a minus sign.
        if (left < TimeSpan.Zero)
        {
            left = TimeSpan.Zero;
        }

        // Whole minutes come from TotalMinutes and the seconds are padded to two digits, so 125
        // seconds left reads "2:05" and 59 seconds reads "0:59".
        return string.Create(
            System.Globalization.CultureInfo.CurrentCulture,
            $"{(int)left.TotalMinutes}:{left.Seconds:00}");
    }

    /// <summary>States why the last obtain was refused, naming the port when the failure carries one.</summary>
    private string Said(OAuthFailure failure) =>
        Text[SaidKey(failure), failure.Port?.ToString(System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty];

    /// <summary>Names the text key for why the last obtain was refused.</summary>
    private static string SaidKey(OAuthFailure failure) => failure.Refusal switch
    {
        OAuthRefusal.PortInUse => "OAuthTokenState_PortInUse",
        OAuthRefusal.ServerRefused => "OAuthTokenState_ServerRefused",
        OAuthRefusal.Unreachable => "OAuthTokenState_Unreachable",
        OAuthRefusal.DiscoveryRefused => "OAuthTokenState_DiscoveryRefused",
        OAuthRefusal.Unavailable => "OAuthTokenState_Unavailable",
        _ => "OAuthTokenState_Abandoned",
    };

    /// <summary>The code and the description together, the code first, when the failure carries both.</summary>
    private static string? Detail(OAuthFailure failure) => failure.Error switch
    {
        null => failure.Description,
        { } error when failure.Description is { } description => $"{error}: {description}",
        { } error => error,
    };

    /// <summary>Shows <paramref name="code"/>, under the remaining time, and forgets whatever an earlier code left behind.</summary>
    private void Show(OAuthDeviceCode code)
    {
        // The countdown is filled in at once, so it shows the right time before its first
        // one-second refresh.
        _remaining.Set(Remaining(code));
        // A new code clears the copy hint, because a hint about the earlier code would be wrong
        // for this one.
        _shown.Update(shown => shown with { DeviceCode = code, Copied = null });
    }
}
