/*
 * Turns a licence reading into either the product's own content or an account panel. On first
 * render it asks the dispatcher for the standing and holds a spinner back until that answer is
 * late. Every panel action sends a command through the same dispatcher and stores the returned
 * reading in `Reading`, which decides the markup. `_busy` lets only one guarded command run at a
 * time and is also handed to panels to disable their controls. Rendering goes through an
 * `ObservedRegion` over `_shown`. `BuildGate` then reads the gate's own fields instead of the
 * region's argument.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Account;
using Jalronor.Sdk.Desktop.Ui.Components.Window;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Identity.Contracts;
using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Screens.Account;

/// <summary>
/// Decides whether a product may open and renders the window until it does. While it decides, it
/// shows the bare window chrome. A spinner appears there only once the decision is late. After that
/// it shows the sign-in, offline-activation and non-commercial panels, a no-plan panel, an
/// unverified-email notice, a machine-limit notice and a "couldn't check" notice with try-again.
/// Once access is granted, the gate cascades itself and shows <see cref="ChildContent"/>.
/// </summary>
public sealed class AccountGate : ComponentBase
{
    /// <summary>How long the decision may take before the spinner is put on screen, so a licence check
    /// answered from cache never shows it.</summary>
    public static readonly TimeSpan LoaderDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Built with a reference-equality comparer, so two readings are told apart by identity, not by
    /// value. Starts null, which `Standing` reads as `Checking`.
    /// </summary>
    private readonly ObservedState<ProductAccessReading?> _shown = new(null, ReferenceEqualityComparer.Instance);
    private readonly ObservedState<bool> _loaderShown = new(false);
    /// <summary>
    /// Shared re-entry guard for sign-in, check-again, resend, non-commercial, activation and
    /// release. The same flag feeds each panel's Sending, Checking, Busy, Declaring or Forgetting
    /// input and every notice button's Disabled.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Sign-in refusal text and the resource key it came from. The key stays null when the text is
    /// the server's own detail.
    /// </summary>
    private string? _refusal;
    private string? _refusalKey;
    /// <summary>
    /// Message from the last resend attempt and its resource key, drawn by `Resent` under the
    /// unverified notice. Cleared by `CheckAgainAsync` and `Forget`.
    /// </summary>
    private string? _resent;
    private string? _resentKey;
    /// <summary>
    /// Standing at the moment the non-commercial panel was opened. Any non-null value makes that
    /// panel replace whatever the standing would show.
    /// </summary>
    private ProductStanding? _declaringFrom;
    /// <summary>
    /// Only has an effect while the standing is SignedOut, where it picks the offline panel over
    /// sign-in.
    /// </summary>
    private bool _activatingOffline;
    /// <summary>
    /// Fetched each time the offline panel is opened and passed to it unchanged.
    /// </summary>
    private string? _machineCode;
    private OfflineActivationRefusal? _offlineRefusal;

    /// <summary>
    /// Used as the format argument of the sign-in refusal and unreachable title strings, and handed
    /// to every panel.
    /// </summary>
    [Parameter, EditorRequired] public required string Product { get; set; }

    /// <summary>The product's own identity (logo and name), shown beside every panel.</summary>
    [Parameter, EditorRequired] public required RenderFragment Brand { get; set; }

    /// <summary>What the product shows once access is granted.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>The last licence reading. When it closes routes that were open, the kept welcome
    /// register is forgotten.</summary>
    internal ProductAccessReading? Reading
    {
        get => _shown.Value;
        private set
        {
            // Compares route state before and after the store. For example, Granted to SignedOut
            // calls `ForgetAsync`, while Checking to SignedOut does not, because routes were never
            // open.
            bool wasOpen = RoutesOpen;
            _shown.Set(value);
            if (wasOpen && !RoutesOpen)
            {
                Keeping?.ForgetAsync();
            }
        }
    }

    /// <summary>The outcome of resending the verification email, if any.</summary>
    private RenderFragment? Resent
    {
        get
        {
            // No resend attempted yet, so the notice gets no child content.
            if (_resent is null) return null;

            return builder =>
            {
                builder.OpenElement(0, "span");
                // The key is null when the text is the server's detail rather than a localized
                // string.
                builder.AddAttribute(1, "data-message", _resentKey);
                builder.AddContent(2, _resent);
                builder.CloseElement();
            };
        }
    }

    [Inject] private IDispatcher Dispatcher { get; set; } = default!;

    [Inject] private NavigationManager Navigation { get; set; } = default!;

    [Inject] private TimeProvider Clock { get; set; } = default!;

    [Inject] private IStringLocalizer<AccountGate> Text { get; set; } = default!;

    /// <summary>The product window the gate is on, handed down by the host.</summary>
    [CascadingParameter] private IDesktopWindow? CascadedWindow { get; set; }

    /// <summary>The welcome register kept by the host, forgotten when the routes close again.</summary>
    [CascadingParameter] private LastWelcomeKeeping? Keeping { get; set; }

    /// <summary>The window chrome the stylesheet keys the gate's header on.</summary>
    private string? WindowChrome => DesktopWindows.ChromeOf(DesktopWindows.Of(CascadedWindow));

    /// <summary>
    /// Before any reading arrives, and while `Reading` is null, the gate counts as still checking.
    /// </summary>
    private ProductStanding Standing => Reading?.Standing ?? ProductStanding.Checking;

    /// <summary>Which panel the gate is on, exposed for adopters' own styling.</summary>
    private string StateName => _declaringFrom is not null
        ? "non-commercial"
        : Standing switch
        {
            ProductStanding.SignedOut => _activatingOffline ? "offline-activation" : "signed-out",
            ProductStanding.AwaitingDeactivationCode => "deactivation-code",
            ProductStanding.NoPlan => "no-plan",
            ProductStanding.UnverifiedEmail => "unverified",
            ProductStanding.MachineLimitReached => "machine-limit",
            ProductStanding.Unreachable => "unreachable",
            _ => "checking",
        };

    /// <summary>
    /// An awaited deactivation code keeps the routes closed. Once no code is pending, that standing
    /// opens them just like Granted.
    /// </summary>
    private bool RoutesOpen => Standing switch
    {
        ProductStanding.Granted => true,
        ProductStanding.AwaitingDeactivationCode => Reading?.PendingDeactivationCode is null,
        _ => false,
    };

    /// <summary>The code a reset machine leaves behind, shown while the person is signed out or the
    /// code is still awaited.</summary>
    private string? PendingCode
        => (Standing is ProductStanding.SignedOut or ProductStanding.AwaitingDeactivationCode)
            ? Reading?.PendingDeactivationCode
            : null;

    /// <summary>Whether the person administers billing and may manage machines on the account page.</summary>
    private bool Administers => Reading?.AdministersBilling ?? false;

    /// <summary>The address of the offline activation page, or empty when there is no reading.</summary>
    private string OfflineActivationPage => Reading?.OfflineActivationPage.AbsoluteUri ?? string.Empty;

    /// <summary>Brings a licence change made elsewhere to the open gate, so the panel it is on changes
    /// rather than waiting for the person to act.</summary>
    /// <remarks>A sign-out also drops whatever the gate was in the middle of and navigates back to the
    /// start.</remarks>
    internal Task AccountChangedAsync(ProductAccessReading? reading, bool signedOut) =>
        InvokeAsync(() =>
        {
            // Clears panel state and returns to the root before the new reading is stored. The
            // first render under the new reading then starts from a blank gate at "/".
            if (signedOut)
            {
                Forget();
                Navigation.NavigateTo("/", forceLoad: false, replace: false);
            }

            // A reading stored by a plain sign-out still goes through the setter, so closing
            // routes also forgets the welcome register.
            Reading = reading;
        });

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;

        // Started before the delay so the query and the timer race from the same moment. Runs
        // once, after the first render has put the chrome on screen.
        Task<ProductAccessReading> deciding = Dispatcher.QueryAsync(new GetProductStanding());

        // The spinner is worth putting up only when the decision is late: a check answered from
        // cache would otherwise light it up for a single paint. Once shown, it stays up for at
        // least another grace period.
        Task waited = Task.Delay(LoaderDelay, Clock);
        // The `IsCompleted` check keeps the spinner off when both tasks have finished by the time
        // `WhenAny` returns. The clock comes from the injected `TimeProvider`.
        if (ReferenceEquals(await Task.WhenAny(deciding, waited), waited) && !deciding.IsCompleted)
        {
            // A fresh delay started at the moment the spinner appears. For example, an answer at
            // 350 ms keeps the spinner up until about 600 ms.
            Task grace = Task.Delay(LoaderDelay, Clock);
            _loaderShown.Set(true);

            // Waits for both, so the spinner leaves only after the answer is in and the grace
            // period has run.
            await Task.WhenAll(deciding, grace);
        }

        ProductAccessReading? reading = await deciding;
        // Spinner is lowered before the reading is stored. This is a no-op when it was never
        // raised.
        _loaderShown.Set(false);
        Reading = reading;
    }

    private async Task SignInAsync(SignInRequest request)
    {
        // A second click while a guarded command runs is dropped, not queued.
        if (_busy) return;
        _busy = true;
        // Old refusal is cleared before sending, so the panel drops the previous message while the
        // new attempt is in flight.
        _refusal = null;
        _refusalKey = null;
        ProductAccessAnswer answer;
        try
        {
            answer = await Dispatcher.SendAsync(new SignInToProduct(request));
        }
        finally
        {
            _busy = false;
        }

        // Maps the refusal to a resource key. Unreachable and InvalidCredential have their own
        // keys. Any other refusal uses the server's detail when present and falls back to
        // `Gate_SignIn_Refused` otherwise. No refusal gives no key.
        _refusalKey = answer.Refusal switch
        {
            null => null,
            ProductRefusal.Unreachable => "Gate_SignIn_Unreachable",
            ProductRefusal.InvalidCredential => "Gate_SignIn_InvalidCredential",
            _ => answer.Detail is null ? "Gate_SignIn_Refused" : null,
        };

        // Localized text is formatted with `Product`. When the key is null because of a server
        // detail, that detail is shown as is.
        _refusal = answer.Refusal is null ? null : _refusalKey is not null ? Text[_refusalKey, Product] : answer.Detail;

        // The reading is stored even on refusal, so a sign-in that changes the standing also
        // changes the panel.
        Reading = answer.Reading;
    }

    private async Task CheckAgainAsync()
    {
        if (_busy) return;
        _busy = true;
        // Clears the resend message so it does not outlive the check it belonged to.
        _resent = null;
        _resentKey = null;
        ProductAccessReading reading;
        try
        {
            reading = await Dispatcher.SendAsync(new CheckProductAccessAgain());
        }
        finally
        {
            _busy = false;
        }

        Reading = reading;
    }

    private async Task ResendAsync()
    {
        if (_busy) return;
        _busy = true;
        try
        {
            // Resending leaves `Reading` untouched. Only the message below the unverified notice
            // changes.
            ProductAccessAnswer answer = await Dispatcher.SendAsync(new ResendProductVerification());

            // Success and Unreachable map to fixed keys, and Unreachable reuses the unreachable
            // notice's text. Any other refusal shows the server's detail, or
            // `Gate_Unverified_NotResent` when there is none.
            _resentKey = answer.Refusal switch
            {
                null => "Gate_Unverified_Resent",
                ProductRefusal.Unreachable => "Gate_Unreachable_Text",
                _ => answer.Detail is null ? "Gate_Unverified_NotResent" : null,
            };

            _resent = _resentKey is not null ? Text[_resentKey] : answer.Detail;
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Asks the dispatcher to open the given page of the account site.</summary>
    private Task OpenAsync(JalronorSitePage page) => Dispatcher.SendAsync(new OpenJalronorSitePage(page));

    /// <summary>
    /// Remembering the standing, rather than a plain flag, is what puts the non-commercial panel in
    /// front of sign-in or no-plan until Back clears it.
    /// </summary>
    private void ShowNonCommercial() => _declaringFrom = Standing;

    private void Back() => _declaringFrom = null;

    private async Task UseNonCommercialAsync()
    {
        if (_busy) return;
        _busy = true;
        ProductAccessReading reading;
        try
        {
            reading = await Dispatcher.SendAsync(new DeclareNonCommercialUse());
        }
        finally
        {
            _busy = false;
        }

        // The panel is dismissed before navigating, so the next render shows whatever the new
        // reading decides.
        _declaringFrom = null;

        // Goes back to the root before storing the reading, matching the order used on sign-out.
        Navigation.NavigateTo("/", forceLoad: false, replace: false);
        Reading = reading;
    }

    /// <summary>Opens the offline activation panel with this machine's code.</summary>
    private async Task ShowOfflineAsync()
    {
        // The code is awaited before the flag is set, so the panel first appears with its code
        // already filled in. Any old refusal is dropped.
        _machineCode = await Dispatcher.QueryAsync(new GetMachineCode());
        _offlineRefusal = null;
        _activatingOffline = true;
    }

    private void BackFromOffline()
    {
        _activatingOffline = false;
        _offlineRefusal = null;
    }

    private Task ActivateOfflineAsync(string key) => ActivatingAsync(async () =>
        await Dispatcher.SendAsync(new ActivateLicense(key)));

    /// <summary>Lets the person pick a licence file of kind <see cref="OfflineLicenseFile.Kind"/> and
    /// activates it; nothing happens when the picker is cancelled.</summary>
    private Task OpenLicenseFileAsync() => ActivatingAsync(async () =>
    {
        string? opened = await Dispatcher.QueryAsync(new PickFileToOpen(
            [OfflineLicenseFile.Kind]));

        // A cancelled picker yields null, which `ActivatingAsync` treats as nothing having
        // happened.
        return opened is null
            ? null
            : await Dispatcher.SendAsync(new ActivateOfflineLicense(opened));
    });

    private async Task ActivatingAsync(Func<Task<LicenseActivation?>> activate)
    {
        // Both offline paths, typed key and licence file, share this guard and the same refusal
        // handling.
        if (_busy) return;
        _busy = true;
        LicenseActivation? activation;
        try
        {
            activation = await activate();
        }
        finally
        {
            _busy = false;
        }

        // A null activation leaves the panel, any earlier refusal and `Reading` as they were.
        if (activation is null) return;

        // Set before the branch, so an accepted activation clears an earlier refusal as well.
        _offlineRefusal = activation.Refusal;

        // An accepted activation closes the offline panel; a refused one stays on it with the refusal.
        if (activation.Refusal is null)
        {
            _activatingOffline = false;
            Reading = activation.Reading;
        }
    }

    /// <summary>Forgets the deactivation code and goes back to signing in.</summary>
    private async Task ReleasedAsync()
    {
        if (_busy) return;
        _busy = true;
        ProductAccessReading reading;
        try
        {
            reading = await Dispatcher.SendAsync(new ForgetDeactivationCode());
        }
        finally
        {
            _busy = false;
        }

        Reading = reading;
    }

    private async Task SignOutAsync()
    {
        // Not guarded by `_busy`, so sign-out stays available while another command is running.
        ProductAccessReading reading = await Dispatcher.SendAsync(new SignOutOfProduct());

        // When the returned reading still holds an offline key, the sign-out counts as not signed
        // out. Panel state and the current route are then kept, and only the reading is replaced.
        await AccountChangedAsync(reading, !reading.OfflineKey);
    }

    /// <summary>Back to square one: no declaration, no offline panel, no refusal and no message.</summary>
    private void Forget()
    {
        _declaringFrom = null;
        _activatingOffline = false;
        _offlineRefusal = null;
        _refusal = null;
        _refusalKey = null;
        _resent = null;
        _resentKey = null;
        // Resetting the guard as well re-enables every panel's controls straight away.
        _busy = false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendering goes through an observed region over `_shown`, so a new reading, compared by
        // identity, redraws the gate.
        builder.OpenComponent<ObservedRegion<ProductAccessReading>>(0);
        builder.AddComponentParameter(1, "State", _shown);
        builder.AddComponentParameter(2, "Delay", TimeSpan.Zero);
        // The region's argument is ignored. `BuildGate` reads `Reading`, `_busy` and the panel
        // fields directly, so they must be current whenever `_shown` changes.
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment<ProductAccessReading>)(_ => BuildGate));
        builder.CloseComponent();
    }

    private void BuildGate(RenderTreeBuilder builder)
    {
        // The product content is cascaded this gate, so descendants can reach the gate itself.
        if (RoutesOpen)
        {
            builder.OpenComponent<CascadingValue<AccountGate>>(0);
            builder.AddComponentParameter(1, "Value", this);
            // The value is this same instance for the component's lifetime, so it is cascaded as
            // fixed.
            builder.AddComponentParameter(2, "IsFixed", true);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, ChildContent)));
            builder.CloseComponent();
            return;
        }

        // Only the caption and an optional spinner appear while checking, and brand and panels
        // stay hidden.
        if (Standing == ProductStanding.Checking)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "account-gate");
            builder.AddAttribute(12, "data-state", "checking");
            builder.AddAttribute(13, "data-window-chrome", WindowChrome);
            builder.AddAttribute(14, "aria-busy", "true");
            builder.OpenComponent<WindowCaption>(15);
            builder.CloseComponent();
            // A nested region over `_loaderShown`, so raising or lowering the spinner redraws only
            // this part and not the whole gate.
            builder.OpenComponent<ObservedRegion<bool>>(16);
            builder.AddComponentParameter(17, "State", _loaderShown);
            builder.AddComponentParameter(18, "Delay", TimeSpan.Zero);
            builder.AddComponentParameter(19, "ChildContent", (RenderFragment<bool>)(shown => loader =>
            {
                if (shown)
                {
                    loader.OpenComponent<Loader>(0);
                    loader.AddComponentParameter(1, "Large", true);
                    loader.CloseComponent();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        builder.AddContent(30, FirstScreenDrawn.Placed);
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "account-gate");
        builder.AddAttribute(33, "data-state", StateName);
        builder.AddAttribute(34, "data-window-chrome", WindowChrome);
        builder.OpenComponent<WindowCaption>(35);
        builder.CloseComponent();

        builder.OpenElement(36, "aside");
        builder.AddAttribute(37, "class", "account-gate-side");
        builder.AddContent(38, Brand);
        builder.CloseElement();

        builder.OpenElement(39, "main");
        builder.AddAttribute(40, "class", "account-gate-main");

        // An awaiting code sits above the sign-in or offline panel. When the standing itself is
        // AwaitingDeactivationCode, no switch case matches and the notice is the only content.
        if (PendingCode is { } code && _declaringFrom is null)
        {
            builder.OpenComponent<DeactivationCodeNotice>(41);
            builder.AddComponentParameter(42, "Code", code);
            builder.AddComponentParameter(43, "Page", OfflineActivationPage);
            builder.AddComponentParameter(44, "Forgetting", _busy);
            builder.AddComponentParameter(45, "OnReleased", EventCallback.Factory.Create(this, ReleasedAsync));
            builder.CloseComponent();
        }

        // The non-commercial panel wins over every standing, and the deactivation notice is held
        // back while it shows.
        if (_declaringFrom is not null)
        {
            BuildNonCommercial(builder, 50);
        }
        else
        {
            // Each panel gets its own region start, so switching panels replaces the subtree
            // rather than diffing one panel's attributes against another's.
            switch (Standing)
            {
                case ProductStanding.SignedOut when _activatingOffline:
                    BuildOfflineActivation(builder, 60);
                    break;
                case ProductStanding.SignedOut:
                    BuildSignIn(builder, 70);
                    break;
                case ProductStanding.NoPlan:
                    BuildNoPlan(builder, 80);
                    break;
                case ProductStanding.UnverifiedEmail:
                    BuildUnverified(builder, 90);
                    break;
                case ProductStanding.MachineLimitReached:
                    BuildMachineLimit(builder, 100);
                    break;
                case ProductStanding.Unreachable:
                    BuildUnreachable(builder, 110);
                    break;
            }
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildNonCommercial(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<NonCommercialPanel>(0);
        builder.AddComponentParameter(1, "Product", Product);
        builder.AddComponentParameter(2, "Declaring", _busy);
        builder.AddComponentParameter(3, "OnUse", EventCallback.Factory.Create(this, UseNonCommercialAsync));
        builder.AddComponentParameter(4, "OnPricing", EventCallback.Factory.Create(this, () => OpenAsync(JalronorSitePage.Pricing)));
        builder.AddComponentParameter(5, "OnBack", EventCallback.Factory.Create(this, Back));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildOfflineActivation(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<OfflineActivationPanel>(0);
        builder.AddComponentParameter(1, "Product", Product);
        builder.AddComponentParameter(2, "Code", _machineCode);
        builder.AddComponentParameter(3, "Page", OfflineActivationPage);
        builder.AddComponentParameter(4, "Busy", _busy);
        builder.AddComponentParameter(5, "Refusal", _offlineRefusal);
        builder.AddComponentParameter(6, "OnActivate", EventCallback.Factory.Create<string>(this, ActivateOfflineAsync));
        builder.AddComponentParameter(7, "OnOpenFile", EventCallback.Factory.Create(this, OpenLicenseFileAsync));
        builder.AddComponentParameter(8, "OnBack", EventCallback.Factory.Create(this, BackFromOffline));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildSignIn(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<SignInPanel>(0);
        builder.AddComponentParameter(1, "Product", Product);
        builder.AddComponentParameter(2, "Sending", _busy);
        builder.AddComponentParameter(3, "Refusal", _refusal);
        builder.AddComponentParameter(4, "RefusalKey", _refusalKey);
        builder.AddComponentParameter(5, "Ended", Reading?.SessionEnded ?? false);
        builder.AddComponentParameter(6, "OnSignIn", EventCallback.Factory.Create<SignInRequest>(this, SignInAsync));
        builder.AddComponentParameter(7, "OnSignUp", EventCallback.Factory.Create(this, () => OpenAsync(JalronorSitePage.SignUp)));
        builder.AddComponentParameter(8, "OnForgotPassword", EventCallback.Factory.Create(this, () => OpenAsync(JalronorSitePage.ForgotPassword)));
        builder.AddComponentParameter(9, "OnUseNonCommercial", EventCallback.Factory.Create(this, ShowNonCommercial));
        builder.AddComponentParameter(10, "OnActivateOffline", EventCallback.Factory.Create(this, ShowOfflineAsync));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildNoPlan(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<NoPlanPanel>(0);
        builder.AddComponentParameter(1, "Product", Product);
        builder.AddComponentParameter(2, "Administers", Administers);
        builder.AddComponentParameter(3, "Checking", _busy);
        builder.AddComponentParameter(4, "OnSubscribe", EventCallback.Factory.Create(this, () => OpenAsync(JalronorSitePage.Subscription)));
        builder.AddComponentParameter(5, "OnCheckAgain", EventCallback.Factory.Create(this, CheckAgainAsync));
        builder.AddComponentParameter(6, "OnUseNonCommercial", EventCallback.Factory.Create(this, ShowNonCommercial));
        builder.AddComponentParameter(7, "OnSignOut", EventCallback.Factory.Create(this, SignOutAsync));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildUnverified(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<AccountNotice>(0);
        builder.AddComponentParameter(1, "Title", Text["Gate_Unverified_Title"].Value);
        builder.AddComponentParameter(2, "TitleKey", "Gate_Unverified_Title");
        builder.AddComponentParameter(3, "Text", Text["Gate_Unverified_Text", Reading?.Person?.Email ?? string.Empty].Value);
        builder.AddComponentParameter(4, "TextKey", "Gate_Unverified_Text");
        builder.AddComponentParameter(5, "ChildContent", Resent);
        builder.AddComponentParameter(6, "Buttons", (RenderFragment)(buttons =>
        {
            AddButton(buttons, 0, "resend", "Gate_Unverified_Resend", ResendAsync, primary: true);
            AddButton(buttons, 1, "check-again", "Gate_CheckAgain", CheckAgainAsync);
            AddButton(buttons, 2, "sign-out", "Gate_SignOut", SignOutAsync);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildMachineLimit(RenderTreeBuilder builder, int region)
    {
        // Billing administrators get the owner text and a manage-machines button. Other members
        // get the member text.
        string textKey = Administers ? "Gate_MachineLimit_Owner" : "Gate_MachineLimit_Member";

        builder.OpenRegion(region);
        builder.OpenComponent<AccountNotice>(0);
        builder.AddComponentParameter(1, "Title", Text["Gate_MachineLimit_Title"].Value);
        builder.AddComponentParameter(2, "TitleKey", "Gate_MachineLimit_Title");
        builder.AddComponentParameter(3, "Text", Text[textKey].Value);
        builder.AddComponentParameter(4, "TextKey", textKey);
        builder.AddComponentParameter(5, "Buttons", (RenderFragment)(buttons =>
        {
            if (Administers)
            {
                AddButton(buttons, 0, "manage-machines", "Gate_MachineLimit_Manage", () => OpenAsync(JalronorSitePage.Subscription), primary: true);
                AddButton(buttons, 1, "check-again", "Gate_CheckAgain", CheckAgainAsync);
            }
            else
            {
                // A different region number from the administrator's check-again, so switching
                // between the two layouts replaces the button rather than patching it.
                AddButton(buttons, 2, "check-again", "Gate_CheckAgain", CheckAgainAsync, primary: true);
            }

            AddButton(buttons, 3, "sign-out", "Gate_SignOut", SignOutAsync);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void BuildUnreachable(RenderTreeBuilder builder, int region)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<AccountNotice>(0);
        builder.AddComponentParameter(1, "Title", Text["Gate_Unreachable_Title", Product].Value);
        builder.AddComponentParameter(2, "TitleKey", "Gate_Unreachable_Title");
        builder.AddComponentParameter(3, "Text", Text["Gate_Unreachable_Text"].Value);
        builder.AddComponentParameter(4, "TextKey", "Gate_Unreachable_Text");
        // The unreachable notice alone is marked as a warning. The other notices keep the
        // component's default kind.
        builder.AddComponentParameter(5, "Kind", BannerKind.Warning);
        builder.AddComponentParameter(6, "Buttons", (RenderFragment)(buttons =>
            AddButton(buttons, 0, "try-again", "Gate_TryAgain", CheckAgainAsync, primary: true)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each button sits in its own region, so the caller's region numbers are the only sequence
    /// identity a button has among its siblings.
    /// </summary>
    private void AddButton(RenderTreeBuilder builder, int region, string action, string labelKey, Func<Task> onClick, bool primary = false)
    {
        builder.OpenRegion(region);
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, "data-action", action);
        builder.AddComponentParameter(2, "Label", Text[labelKey].Value);
        // Non-primary buttons leave `Variant` unset and take the component's default.
        if (primary)
        {
            builder.AddComponentParameter(3, "Variant", ButtonVariant.Primary);
        }
        // Every notice button is disabled while any guarded command runs, including buttons whose
        // own action is not guarded.
        builder.AddComponentParameter(4, "Disabled", _busy);
        builder.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create(this, onClick));
        builder.CloseComponent();
        builder.CloseRegion();
    }
}
