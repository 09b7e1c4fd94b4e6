/*
 * Code-behind for a Blazor component that edits one `OAuthClientSettings` and never changes it in
 * place: each user action builds a copy with `with`, raises `SettingsChanged`, and then raises
 * `FieldChanged` for each field whose meaning moved. `OnParametersSet` rebuilds derived state
 * (flow options, shown fields, refusals) only when the input references differ from those last
 * laid out. `_issuerRefused` is shared by discovery, issuer typing and the endpoint switch, and
 * every change to it must be followed by `LayOutTheRefusals` to show up in `_refusals`. Discovery
 * runs through the injected dispatcher and drops its answer if the issuer changed meanwhile.
 */
namespace Jalronor.Sdk.Desktop.Ui.Components.OAuth;

using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

// One sign-in's fields, driven by `OAuthClientSettings` alone. Which flow, where
// the endpoints come from, and where the secret goes are choices in here, so every
// sign-in is the same fields in a different arrangement rather than a form of its
// own.
public sealed partial class OAuthFields : ComponentBase
{
    /// <summary>
    /// Null until assigned; `FocusAsync` treats a null field as nothing to focus.
    /// </summary>
    TextField? _issuer;
    TextField? _authorization;
    TextField? _token;
    TextField? _device;
    TextField? _clientId;
    TextField? _username;
    TextField? _port;

    /// <summary>
    /// The port as typed, overwritten only when its parsed value disagrees with
    /// `Settings.RedirectPort`.
    /// </summary>
    string _portText = string.Empty;
    IReadOnlyList<DropdownOption> _flowOptions = [];

    // What was laid out last.
    IReadOnlyList<OAuthFlow>? _flowsLaidOut;

    /// <summary>
    /// Recomputed only when a different `Settings` instance arrives, not on every render.
    /// </summary>
    HashSet<OAuthField> _shown = [];
    /// <summary>
    /// Values are localizer keys, translated by `ErrorOf`.
    /// </summary>
    Dictionary<OAuthField, string> _refusals = [];
    OAuthClientSettings? _settingsLaidOut;
    IReadOnlyCollection<OAuthFieldRefusal>? _refusedLaidOut;
    OAuthFieldRefusalReason? _issuerRefusedLaidOut;

    OAuthFieldRefusalReason? _issuerRefused;
    /// <summary>
    /// `_discovered` and `_found` hold the last discovery's answer; `_discovering` is true only
    /// while the query is awaited.
    /// </summary>
    OAuthDiscovery? _discovered;
    string? _found;
    bool _discovering;

    [Parameter, EditorRequired]
    public required string Id { get; set; }

    [Parameter, EditorRequired]
    public required OAuthClientSettings Settings { get; set; }

    [Parameter]
    public EventCallback<OAuthClientSettings> SettingsChanged { get; set; }

    [Parameter, EditorRequired]
    public required IReadOnlyList<OAuthFlow> Flows { get; set; }

    [Parameter]
    public string? ClientSecret { get; set; }

    [Parameter]
    public EventCallback<string?> ClientSecretChanged { get; set; }

    [Parameter]
    public string? Password { get; set; }

    [Parameter]
    public EventCallback<string?> PasswordChanged { get; set; }

    [Parameter]
    public EventCallback<OAuthField> FieldChanged { get; set; }

    [Parameter]
    public IReadOnlyCollection<OAuthFieldRefusal> Refused { get; set; } = [];

    [Inject]
    IDispatcher Dispatcher { get; set; } = default!;

    [Inject]
    IStringLocalizer<OAuthFields> Text { get; set; } = default!;

    /// <summary>
    /// A field with no matching case, or whose reference is still null, completes at once without
    /// focusing anything.
    /// </summary>
    public ValueTask FocusAsync(OAuthField field) => field switch
    {
        OAuthField.Issuer => _issuer?.FocusAsync() ?? ValueTask.CompletedTask,
        OAuthField.AuthorizationEndpoint => _authorization?.FocusAsync() ?? ValueTask.CompletedTask,
        OAuthField.TokenEndpoint => _token?.FocusAsync() ?? ValueTask.CompletedTask,
        OAuthField.DeviceAuthorizationEndpoint => _device?.FocusAsync() ?? ValueTask.CompletedTask,
        OAuthField.ClientId => _clientId?.FocusAsync() ?? ValueTask.CompletedTask,
        OAuthField.Username => _username?.FocusAsync() ?? ValueTask.CompletedTask,
        OAuthField.RedirectPort => _port?.FocusAsync() ?? ValueTask.CompletedTask,
        _ => ValueTask.CompletedTask,
    };

    /// <summary>
    /// The values the endpoint switch sends back; `ChooseEndpointsAsync` treats anything other than
    /// `ByDiscovery` as written endpoints.
    /// </summary>
    const string ByDiscovery = "discovery";
    const string Written = "written";

    IReadOnlyList<SegmentedOption> EndpointOptions =>
    [
        new() { Value = ByDiscovery, Label = Text["OAuthFields_ByDiscovery"] },
        new() { Value = Written, Label = Text["OAuthFields_Written"] },
    ];

    /// <summary>
    /// Equals the enum member's name, so `Enum.TryParse` in `ChoosePlacementAsync` turns it back
    /// into `BasicHeader`.
    /// </summary>
    const string Basic = nameof(OAuthSecretPlacement.BasicHeader);

    IReadOnlyList<SegmentedOption> PlacementOptions =>
    [
        new() { Value = nameof(OAuthSecretPlacement.Body), Label = Text["OAuthFields_SecretInBody"] },
        new() { Value = Basic, Label = Text["OAuthFields_SecretInHeader"] },
    ];

    protected override void OnParametersSet()
    {
        // Comparing parsed values keeps equivalent text: with "080" typed and a port of 80, both
        // give 80, so "080" stays.
        if (PortOf(_portText) != Settings.RedirectPort)
        {
            _portText = Settings.RedirectPort?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }

        // Reference equality: a new list with the same flows still rebuilds the options.
        if (!ReferenceEquals(Flows, _flowsLaidOut))
        {
            _flowsLaidOut = Flows;
            List<DropdownOption> options = new(Flows.Count);

            foreach (OAuthFlow flow in Flows)
            {
                // `ToString` gives the member name, which `ChooseFlowAsync` parses back.
                options.Add(new DropdownOption { Value = flow.ToString(), Label = NameOf(flow) });
            }

            _flowOptions = options;
        }

        if (!ReferenceEquals(Settings, _settingsLaidOut))
        {
            _settingsLaidOut = Settings;
            _shown = OAuthFieldsLayout.Shown(Settings);
        }

        // Called on every parameter set; it returns early when nothing it depends on changed.
        LayOutTheRefusals();
    }

    // Re-laid when either of its two inputs moves: the refusals passed in (`Refused`)
    // and the issuer's own.
    void LayOutTheRefusals()
    {
        // `Refused` is compared by reference and the issuer refusal by value.
        if (ReferenceEquals(Refused, _refusedLaidOut)
            && _issuerRefused == _issuerRefusedLaidOut)
        {
            return;
        }

        _refusedLaidOut = Refused;
        _issuerRefusedLaidOut = _issuerRefused;
        _refusals = OAuthFieldsLayout.Refusals(Refused, _issuerRefused);
    }

    // `null` for anything empty, so a cleared port reads as unset; anything that is
    // not a number reads as port zero rather than as unset.
    static int? PortOf(string? written) =>
        string.IsNullOrWhiteSpace(written) ? null :
        int.TryParse(written.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out int port) ? port :
        0;

    /// <summary>
    /// Only fields listed for the current settings are shown.
    /// </summary>
    bool Shows(OAuthField field) => _shown.Contains(field);

    string? ErrorOf(OAuthField field)
    {
        // A null refusal means no error; otherwise the stored key is looked up in the localizer.
        string? refusal = RefusalOf(field);
        return refusal is null ? null : Text[refusal];
    }

    string? RefusalOf(OAuthField field) =>
        _refusals.TryGetValue(field, out string? refusal) ? refusal : null;

    /// <summary>
    /// Any flow without its own case, `Implicit` included, gets the implicit label.
    /// </summary>
    string NameOf(OAuthFlow flow) => flow switch
    {
        OAuthFlow.AuthorizationCode => Text["OAuthFields_Flow_AuthorizationCode"],
        OAuthFlow.ClientCredentials => Text["OAuthFields_Flow_ClientCredentials"],
        OAuthFlow.DeviceCode => Text["OAuthFields_Flow_DeviceCode"],
        OAuthFlow.Password => Text["OAuthFields_Flow_Password"],
        _ => Text["OAuthFields_Flow_Implicit"],
    };

    /// <summary>
    /// For example, Id "main" and field "issuer" give "main-issuer".
    /// </summary>
    string IdOf(string field) => $"{Id}-{field}";

    // A flow change can reshape every field, so each is told in turn.
    async Task ChooseFlowAsync(string value)
    {
        // Unparseable text or the flow already chosen raises no events.
        if (!Enum.TryParse(value, out OAuthFlow flow) || flow == Settings.Flow)
        {
            return;
        }

        // Settings go first; the password is cleared for every flow except `Password`.
        await SettingsChanged.InvokeAsync(Settings with { Flow = flow });
        if (flow != OAuthFlow.Password)
        {
            await PasswordChanged.InvokeAsync(null);
        }

        // Implicit has no client secret, so one typed earlier goes too.
        if (flow == OAuthFlow.Implicit)
        {
            await ClientSecretChanged.InvokeAsync(null);
        }

        // Raised once for every `OAuthField` value, in enum order.
        foreach (OAuthField field in Enum.GetValues<OAuthField>())
        {
            await FieldChanged.InvokeAsync(field);
        }
    }

    async Task ChooseEndpointsAsync(string value)
    {
        bool discovery = value == ByDiscovery;
        // Choosing the current mode again changes nothing.
        if (discovery == Settings.UsesDiscovery)
        {
            return;
        }

        // Discovery state belongs to the old mode, so it is cleared and the refusals re-laid
        // before the parent hears of the switch.
        _discovered = null;
        _issuerRefused = null;
        LayOutTheRefusals();

        await SettingsChanged.InvokeAsync(Settings with { UsesDiscovery = discovery });

        // The issuer and the endpoints change their meaning at once, so each is
        // told in turn.
        foreach (OAuthField field in
            new[] { OAuthField.Issuer, OAuthField.AuthorizationEndpoint, OAuthField.TokenEndpoint, OAuthField.DeviceAuthorizationEndpoint })
        {
            await FieldChanged.InvokeAsync(field);
        }
    }

    Task ChoosePlacementAsync(string value)
    {
        // Unparseable values are ignored, and no `FieldChanged` is raised for placement.
        if (!Enum.TryParse(value, out OAuthSecretPlacement placement))
        {
            return Task.CompletedTask;
        }

        return SettingsChanged.InvokeAsync(Settings with { SecretPlacement = placement });
    }

    Task TypeIssuerAsync(string value)
    {
        // Neither the discovered document nor the issuer's refusal outlives its issuer.
        _discovered = null;
        _issuerRefused = null;
        LayOutTheRefusals();

        return ChangeAsync(OAuthField.Issuer, Settings with { Issuer = value });
    }

    Task TypePortAsync(string value)
    {
        // Kept as typed, so a half-finished number survives the next render.
        _portText = value;
        // `PortOf` maps text to the setting: "" gives null and "-1" gives 0, since
        // `NumberStyles.None` rejects signs.
        return ChangeAsync(OAuthField.RedirectPort, Settings with { RedirectPort = PortOf(value) });
    }

    async Task DiscoverAsync()
    {
        // Validation comes first; a refusal stops the query and is laid out at once.
        _issuerRefused = OAuthFieldsLayout.IssuerRefusal(Settings);
        LayOutTheRefusals();
        // A well-formed issuer that is still not an absolute URI clears the result without showing
        // a refusal.
        if (_issuerRefused is not null
            || !Uri.TryCreate(Settings.Issuer?.Trim(), UriKind.Absolute, out Uri? issuer))
        {
            _discovered = null;
            return;
        }

        _discovering = true;
        // Captured so the answer can be matched against the issuer still in `Settings` after the
        // await.
        string? asked = Settings.Issuer;
        try
        {
            // Not cancelled; if the issuer is typed over while this runs, the result is dropped.
            OAuthDiscovery discovered = await Dispatcher.QueryAsync(
                new DiscoverOAuthEndpoints(issuer), CancellationToken.None);
            // `Settings` may have been replaced by a newer parameter set while the query ran.
            if (Settings.Issuer != asked)
            {
                return;
            }

            // With no endpoints, `_found` is null while `_discovered` still keeps the answer.
            _found = discovered.Endpoints is { } endpoints
                ? OAuthFieldsLayout.Found(endpoints, Text)
                : null;
            _discovered = discovered;
        }
        finally
        {
            // Reset even when the query throws; the exception itself still propagates.
            _discovering = false;
        }
    }

    /// <summary>
    /// A null field raises only `SettingsChanged`; otherwise the settings always go before the
    /// field notice.
    /// </summary>
    async Task ChangeAsync(OAuthField? field, OAuthClientSettings settings)
    {
        await SettingsChanged.InvokeAsync(settings);

        if (field is { } changed)
        {
            await FieldChanged.InvokeAsync(changed);
        }
    }
}
