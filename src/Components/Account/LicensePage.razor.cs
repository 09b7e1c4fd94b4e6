using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Desktop.Ui.Screens.Account;
using Jalronor.Sdk.Desktop.Ui.Screens.App;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Account;

/// <summary>
/// The account settings page: the plan the reading reports, the account holder and, for an
/// offline key, the date the license lapses, followed by the available account actions. In
/// the demo host the actions are rendered but never enabled, and a hint says so.
/// </summary>
public sealed class LicensePage : ComponentBase
{
    // Action keys, rendered as each button's data-action.
    private const string Manage = "manage";
    /// <summary>
    /// Sign-out is offered both to a commercial plan and to a signed-in non-commercial holder;
    /// ActAsync handles both the same way.
    /// </summary>
    private const string SignOut = "sign-out";
    private const string SignIn = "sign-in";
    private const string Pricing = "pricing";
    private const string Deactivate = "deactivate";

    /// <summary>
    /// The account reading: the gate's, then the application's cached one, otherwise
    /// queried on initialisation; null until then.
    /// </summary>
    private ProductAccessReading? _reading;

    /// <summary>
    /// Set by the deactivate action and cleared by Cancel or once DeactivateAsync ends; while set,
    /// the confirmation alert is rendered.
    /// </summary>
    private bool _confirming;
    /// <summary>
    /// True only inside WorkingAsync; it blocks further actions and disables every button so a
    /// second click cannot start overlapping work.
    /// </summary>
    private bool _working;

    /// <summary>
    /// Disables the action buttons but not the confirmation's buttons, which follow _working alone.
    /// </summary>
    [Parameter]
    public bool Busy { get; set; }

    /// <summary>
    /// Invoked after a non-commercial holder signs in, before the page reports the change.
    /// </summary>
    [Parameter]
    public EventCallback OnWayIn { get; set; }

    [CascadingParameter]
    private AccountGate? Gate { get; set; }

    /// <summary>The application, whose cached reading and change notification the page falls back to.</summary>
    [CascadingParameter]
    private DesktopApp? App { get; set; }

    [Inject]
    private Jalronor.Sdk.Application.Dispatching.IDispatcher Dispatcher { get; set; } = default!;

    [Inject]
    private Microsoft.Extensions.Localization.IStringLocalizer<LicensePage> Text { get; set; } = default!;

    [CascadingParameter]
    private DesktopHostKind Host { get; set; }

    /// <summary>The hint shown in the demo host, where no action is available; null elsewhere.</summary>
    private string? UnavailableInTheDemo =>
        Host == DesktopHostKind.Demo ? Text["LicensePage_UnavailableInTheDemo"].Value : null;

    /// <summary>
    /// Used only in the deactivation text; empty when neither the gate, the application nor the
    /// reading names a product.
    /// </summary>
    private string Product =>
        Gate?.Product ?? App?.Product ?? _reading?.Product ?? string.Empty;

    private bool IsNonCommercial => _reading?.IsNonCommercial ?? false;

    /// <summary>The name the reading vouches for — the signed-in account, or an offline key's licensee.</summary>
    private string? Holder => _reading is { Person: not null } or { OfflineKey: true } ? _reading.Name : null;

    /// <summary>
    /// The date an offline key's licence lapses, in this machine's culture; null for any
    /// other reading.
    /// </summary>
    private string? OfflineUntil =>
        _reading is { OfflineKey: true, LicenseExpiresOn: { } expiresOn }
            ? expiresOn.ToLocalTime().ToString("d", CultureInfo.CurrentCulture)
            : null;

    /// <summary>
    /// The actions there are, as (key, label) pairs: none without a reading, only
    /// deactivation for an offline key, account management and sign-out for a commercial
    /// plan, and pricing with sign-in or sign-out for non-commercial use.
    /// </summary>
    private IReadOnlyList<(string Key, string Label)> Actions => _reading switch
    {
        null => Array.Empty<(string Key, string Label)>(),
        { OfflineKey: true } => new[] { (Deactivate, Text["LicensePage_Deactivate"].Value) },
        _ when !IsNonCommercial => new[] { (Manage, Text["LicensePage_Manage"].Value), (SignOut, Text["LicensePage_SignOut"].Value) },
        { Person: null } => new[] { (SignIn, Text["LicensePage_SignIn"].Value), (Pricing, Text["LicensePage_Pricing"].Value) },
        _ => new[] { (Pricing, Text["LicensePage_Pricing"].Value), (SignOut, Text["LicensePage_SignOut"].Value) },
    };

    /// <summary>
    /// The plan's localised name, or the plan id itself where there is no key for it.
    /// </summary>
    private string? PlanName =>
        PlanKey is { } key ? Text[key].Value : PlanUnnamed;

    /// <summary>The localiser key for the plan the reading describes, or null where it has none and the id stands in.</summary>
    private string? PlanKey
    {
        get
        {
            // Non-commercial use wins over the plan id, so a non-commercial reading never shows a
            // commercial plan's name.
            if (IsNonCommercial)
            {
                return "LicensePage_Plan_NonCommercial";
            }

            var product = _reading?.Product;

            // Plan ids are matched against the reading's own product, so with product "x" only
            // "x.commercial_individuals" maps to the individual plan; a null product makes each
            // case compare against ".commercial_individuals" and so on.
            return _reading?.PlanId switch
            {
                null => "LicensePage_NoPlan",
                "pack.individuals" => "LicensePage_Plan_PackIndividuals",
                "pack.organizations" => "LicensePage_Plan_PackOrganizations",
                { } id when id == product + ".commercial_individuals" => "LicensePage_Plan_CommercialIndividuals",
                { } id when id == product + ".commercial_organizations" => "LicensePage_Plan_CommercialOrganizations",
                { } id when id == product + ".non_commercial" => "LicensePage_NoPlan",

                // Any other plan: the id stands in.
                _ => null,
            };
        }
    }

    /// <summary>The identifier itself, where PlanName has no key for it.</summary>
    private string? PlanUnnamed => PlanKey is null ? _reading?.PlanId : null;

    // The cascaded reading, or a query when there is none.
    protected override async Task OnInitializedAsync()
    {
        // Gate first, then the application's cache; the dispatcher is queried only when both are
        // null, and _reading stays null until that query returns.
        _reading = Gate?.Reading
            ?? App?.AccountReading
            ?? await Dispatcher.QueryAsync(new GetProductStanding());
    }

    private async Task ActAsync(string key)
    {
        // The demo host never acts, even if a click arrives from a button whose disabled state has
        // not been re-rendered yet.
        if (_working || UnavailableInTheDemo is not null)
        {
            return;
        }

        switch (key)
        {
            case Manage:
                await Dispatcher.SendAsync(new OpenJalronorSitePage(JalronorSitePage.Account));
                break;

            case Pricing:
                await Dispatcher.SendAsync(new OpenJalronorSitePage(JalronorSitePage.Pricing));
                break;

            // Deactivation only opens the confirmation; DeactivateAsync does the work.
            case Deactivate:
                _confirming = true;
                break;

            case SignOut:
                await WorkingAsync(async () =>
                {
                    var reading = await Dispatcher.SendAsync(new SignOutOfProduct());
                    // Signing out of an offline key is not reported as a sign-out, since the key
                    // remains in effect.
                    await ChangedAsync(reading, signedOut: !reading.OfflineKey);
                });
                break;

            case SignIn:
                await WorkingAsync(async () =>
                {
                    // Captured before the call so the report can tell whether this sign-in is what
                    // made the standing active.
                    var before = _reading?.Standing;
                    var reading = await Dispatcher.SendAsync(new WithdrawNonCommercialUse());

                    // Invoked before the change is reported, so the host sees the way in before
                    // the gate or application reacts to the new reading.
                    await OnWayIn.InvokeAsync();

                    // Reported as signedOut only when the standing moves to Granted from anything
                    // else, including no earlier reading.
                    await ChangedAsync(
                        reading,
                        signedOut: reading.Standing == ProductStanding.Granted
                            && before != ProductStanding.Granted);
                });
                break;
        }
    }

    /// <summary>Stores the new reading and reports the change to the gate, or else to the application.</summary>
    private Task ChangedAsync(ProductAccessReading reading, bool signedOut)
    {
        _reading = reading;

        // Only one of the two is told: when a gate is present the application is not notified
        // here.
        return (Gate?.AccountChangedAsync(reading, signedOut) ?? App?.AccountChangedAsync(reading, signedOut))
            ?? Task.CompletedTask;
    }

    /// <summary>Runs the work with the page marked as working.</summary>
    private async Task WorkingAsync(Func<Task> work)
    {
        _working = true;

        // The finally resets _working even when the work throws, so the buttons come back enabled.
        try
        {
            await work();
        }
        finally
        {
            _working = false;
        }
    }

    private void Cancel()
    {
        // The confirmation cannot be dismissed while a deactivation is running.
        if (!_working)
        {
            _confirming = false;
        }
    }

    private async Task DeactivateAsync()
    {
        if (_working)
        {
            return;
        }

        // The confirmation closes whether deactivation succeeds or throws.
        try
        {
            await WorkingAsync(async () =>
            {
                var deactivation = await Dispatcher.SendAsync(new DeactivateLicense());
                await ChangedAsync(deactivation.Reading, signedOut: true);
            });
        }
        finally
        {
            _confirming = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "license-page");

        builder.OpenElement(2, "dl");
        builder.AddAttribute(3, "class", "license-facts");
        // The plan key goes into data-message; it is null, and the attribute left out, when the
        // raw plan id is shown.
        AddFact(builder, 4, Text["LicensePage_Plan"].Value, "plan", PlanName, PlanKey);

        if (Holder is { } holder)
        {
            AddFact(builder, 5, Text["LicensePage_Account"].Value, "account", holder, null);
        }

        if (OfflineUntil is { } offlineUntil)
        {
            AddFact(builder, 6, Text["LicensePage_OfflineUntil"].Value, "offline-until", offlineUntil, null);
        }

        builder.CloseElement();

        if (IsNonCommercial)
        {
            AddHint(builder, 7, "LicensePage_NonCommercial_Hint", Text["LicensePage_NonCommercial_Hint"].Value);
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "license-actions");

        // Each button's lambda captures its own loop variable, so a click acts on that button's
        // key.
        foreach (var (key, label) in Actions)
        {
            builder.OpenComponent<Button>(10);
            builder.AddComponentParameter(11, "data-action", key);
            builder.AddComponentParameter(12, "Label", label);
            // All buttons are disabled in the demo host, while busy, or while work is running.
            builder.AddComponentParameter(13, "Disabled", Busy || _working || UnavailableInTheDemo is not null);
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, () => ActAsync(key)));
            builder.CloseComponent();
        }

        builder.CloseElement();

        if (UnavailableInTheDemo is { } unavailable)
        {
            AddHint(builder, 15, "LicensePage_UnavailableInTheDemo", unavailable);
        }

        if (_confirming)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "license-deactivation");
            builder.AddAttribute(18, "data-message", "LicensePage_Deactivate_Title");
            builder.OpenComponent<Alert>(19);
            builder.AddComponentParameter(20, "Kind", AlertKind.Warning);
            builder.AddComponentParameter(21, "Title", Text["LicensePage_Deactivate_Title"].Value);
            // The product name fills the localised text's placeholder, worded around the product
            // being deactivated.
            builder.AddComponentParameter(22, "Text", Text["LicensePage_Deactivate_Text", Product].Value);
            builder.AddComponentParameter(23, "OnCancel", EventCallback.Factory.Create(this, Cancel));
            // The buttons are a separate fragment, so they re-render with the current _working
            // state.
            builder.AddComponentParameter(24, "Buttons", (RenderFragment)RenderDeactivationButtons);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderDeactivationButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Button>(0);
        builder.AddComponentParameter(1, "data-action", "cancel");
        builder.AddComponentParameter(2, "Label", Text["LicensePage_Deactivate_Cancel"].Value);
        builder.AddComponentParameter(3, "Disabled", _working);
        builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, Cancel));
        builder.CloseComponent();

        builder.OpenComponent<Button>(5);
        builder.AddComponentParameter(6, "data-action", "confirm-deactivation");
        builder.AddComponentParameter(7, "Label", Text["LicensePage_Deactivate_Confirm"].Value);
        builder.AddComponentParameter(8, "Variant", ButtonVariant.Primary);
        builder.AddComponentParameter(9, "Disabled", _working);
        builder.AddComponentParameter(10, "Busy", _working);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, DeactivateAsync));
        builder.CloseComponent();
    }

    /// <summary>One term and its value; a null message leaves the data-message attribute out.</summary>
    private static void AddFact(RenderTreeBuilder builder, int sequence, string label, string fact, string? value, string? message)
    {
        // A region gives each fact its own sequence numbers, so one helper can emit several facts
        // without clashes.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "dt");
        builder.AddContent(1, label);
        builder.CloseElement();
        builder.OpenElement(2, "dd");
        builder.AddAttribute(3, "data-fact", fact);
        builder.AddAttribute(4, "data-message", message);
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void AddHint(RenderTreeBuilder builder, int sequence, string message, string text)
    {
        // Like AddFact, a region keeps the helper's fixed sequence numbers apart from those of its
        // caller.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "license-hint");
        builder.AddAttribute(2, "data-message", message);
        builder.OpenComponent<Hint>(3);
        builder.AddComponentParameter(4, "Text", text);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
