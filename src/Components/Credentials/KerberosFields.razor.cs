/*
 * Renders the Kerberos credential inputs inside one field group and turns every edit into a whole
 * new settings value handed back to the host, never changing the current one in place. The
 * Variants flags and SystemLogin decide which inputs are rendered, and the same SystemLogin test
 * gates focus requests so that focus only reaches rendered fields. Refusals arrive as a parameter
 * and are turned into one localisation key per field when parameters are set; rendering reads
 * those keys both as translated error text and as raw attribute values. Each text or checkbox
 * edit, including a path picked through the keytab browser, ends in ChangeAsync, which raises
 * SettingsChanged and then FieldChanged.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Ui.Components.Forms;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Credentials;

/// <summary>The Kerberos fields — principal, service name, keytab file, service realm and the
/// canonicalise-hostname switch. The fields are a <i>writer</i>: each edit builds its complete next
/// <see cref="Settings"/> and hands it to the host to keep.</summary>
public sealed class KerberosFields : ComponentBase
{
    /// <summary>The refusals to render under the fields. Empty by default.</summary>
    [Parameter]
    public IReadOnlyCollection<KerberosRefusal> Refused { get; set; } = [];

    /// <summary>The localisation key of the first refusal for each field.</summary>
    private Dictionary<KerberosField, string> _refusals = [];

    /// <summary>The same collection instance the last computation was made from, so parameter sets
    /// that hand the same value again do not recompute it.</summary>
    private IReadOnlyCollection<KerberosRefusal>? _refusedLaidOut;

    /// <summary>The principal field, the service-name field, the keytab field, and the service-realm
    /// field — kept so a focus request can land the caret where the opener asked.</summary>
    private TextField? _principal, _serviceName, _keytab, _serviceRealm;

    /// <summary>The kinds the keytab browser filters to.</summary>
    private IReadOnlyList<FileKind> _keytabKinds = [];

    /// <summary>
    /// Used only by BrowseAsync, to ask for a file through the PickFileToOpen query.
    /// </summary>
    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    /// <summary>
    /// Resolves every label, hint, placeholder and refusal message; refusal keys are stored
    /// untranslated and looked up here at render time.
    /// </summary>
    [Inject]
    private IStringLocalizer<KerberosFields> Localized { get; set; } = null!;

    /// <summary>The prefix of the ids the inputs are given.</summary>
    [Parameter, EditorRequired]
    public required string Id { get; set; }

    /// <summary>The Kerberos settings being edited.</summary>
    [Parameter, EditorRequired]
    public required KerberosSettings Settings { get; set; }

    /// <summary>Raised with the next <see cref="Settings"/> to keep.</summary>
    [Parameter]
    public EventCallback<KerberosSettings> SettingsChanged { get; set; }

    /// <summary>The variant flags — which of keytab, service realm and canonicalise-hostname to show.</summary>
    [Parameter]
    public KerberosVariants Variants { get; set; }

    /// <summary>Whether the connection borrows the native tool's own login — when true only the
    /// service name is asked for, with a hint, and the principal, keytab and realm fields are hidden.</summary>
    [Parameter]
    public bool SystemLogin { get; set; }

    /// <summary>Why the keytab field's <i>browse…</i> is unavailable, handed to the field as is;
    /// null when it is available.</summary>
    [Parameter]
    public string? Unavailable { get; set; }

    /// <summary>Raised with the field an edit landed on, after <see cref="SettingsChanged"/>.</summary>
    [Parameter]
    public EventCallback<KerberosField> FieldChanged { get; set; }

    /// <summary>Lands the caret in the given field; a field that is not rendered is left alone.</summary>
    public ValueTask FocusAsync(KerberosField field) => field switch
    {
        KerberosField.Principal when !SystemLogin => _principal?.FocusAsync() ?? ValueTask.CompletedTask,
        KerberosField.ServiceName => _serviceName?.FocusAsync() ?? ValueTask.CompletedTask,
        KerberosField.Keytab when !SystemLogin => _keytab?.FocusAsync() ?? ValueTask.CompletedTask,
        KerberosField.ServiceRealm when !SystemLogin => _serviceRealm?.FocusAsync() ?? ValueTask.CompletedTask,
        _ => ValueTask.CompletedTask,
    };

    /// <summary>
    /// Null when the field has no refusal or its key is null, which leaves the input without an
    /// error.
    /// </summary>
    private string? ErrorOf(KerberosField field) =>
        RefusalOf(field) is { } key ? Localized[key].Value : null;

    /// <summary>
    /// Returns the raw key, not the translated text, so callers can tell which refusal is shown
    /// whatever the language.
    /// </summary>
    private string? RefusalOf(KerberosField field) => _refusals.GetValueOrDefault(field);

    /// <inheritdoc />
    protected override void OnInitialized() => _keytabKinds =
    [
        new(Localized["KerberosFields_KeytabFiles"], [".keytab"]),
        FileKind.Any,
    ];

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Only the reference is compared, so the host must pass a new collection for changed
        // refusals to show; changing the same instance in place is not picked up, while an equal
        // but new collection is laid out again.
        if (ReferenceEquals(Refused, _refusedLaidOut))
        {
            return;
        }

        // Recorded before the loop so the next parameter set with this same instance returns
        // early.
        _refusedLaidOut = Refused;
        // Built as a fresh dictionary and swapped in at the end, so rendering never sees a
        // half-filled map.
        Dictionary<KerberosField, string> refusals = [];

        foreach (KerberosRefusal refusal in Refused)
        {
            // TryAdd keeps only the first refusal listed for a field; for example,
            // PrincipalRequired followed by PrincipalInvalid for the principal shows only the
            // required message. A reason outside the three mapped ones stores a null key, so that
            // field shows no error.
            refusals.TryAdd(refusal.Field, refusal.Reason switch
            {
                KerberosRefusalReason.PrincipalInvalid => "KerberosFields_PrincipalInvalid",
                KerberosRefusalReason.PrincipalRequired => "KerberosFields_PrincipalRequired",
                KerberosRefusalReason.PrincipalRequiredForKeytab => "KerberosFields_PrincipalRequiredForKeytab",
                _ => null,
            });
        }

        _refusals = refusals;
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The numbers passed as sequences are fixed per position so the renderer can match frames
        // between renders; each branch below uses its own range, from 2 up to 71.
        builder.OpenComponent<FieldGroup>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(group =>
        {
            // Under a system login the principal is hidden, matching the guard in FocusAsync.
            if (!SystemLogin)
            {
                // AddLabelled takes sequences 2 to 5 for the row, so the input inside starts at 6.
                AddLabelled(group, 2, "KerberosFields_Principal", "principal", input =>
                {
                    input.OpenComponent<TextField>(6);
                    input.AddComponentParameter(7, "Id", IdOf("principal"));
                    input.AddComponentParameter(8, "Label", Localized["KerberosFields_Principal_Name"].Value);
                    // A null principal is shown as an empty box; typing into it sends a string,
                    // never null, back to the host.
                    input.AddComponentParameter(9, "Value", Settings.Principal ?? string.Empty);
                    input.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, TypePrincipalAsync));
                    input.AddComponentParameter(11, "Placeholder", Localized["KerberosFields_PrincipalPlaceholder"].Value);
                    input.AddComponentParameter(12, "Monospace", true);
                    input.AddComponentParameter(13, "Spellcheck", false);
                    input.AddComponentParameter(14, "Error", ErrorOf(KerberosField.Principal));
                    input.AddComponentParameter(15, "data-refusal", RefusalOf(KerberosField.Principal));
                    // The captured reference lets FocusAsync reach this input; it is set again on
                    // each render of this branch.
                    input.AddComponentReferenceCapture(16, value => _principal = (TextField)value);
                    input.CloseComponent();
                });
            }

            // Always rendered, so FocusAsync on the service name needs no SystemLogin guard.
            AddLabelled(group, 17, "KerberosFields_ServiceName", "service-name", input =>
            {
                input.OpenComponent<TextField>(21);
                input.AddComponentParameter(22, "Id", IdOf("service-name"));
                input.AddComponentParameter(23, "Label", Localized["KerberosFields_ServiceName_Name"].Value);
                input.AddComponentParameter(24, "Value", Settings.ServiceName);
                input.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeServiceNameAsync));
                input.AddComponentParameter(26, "Spellcheck", false);
                // The hint appears only under a system login, where this is the only credential
                // input shown.
                input.AddComponentParameter(27, "Hint", SystemLogin ? Localized["KerberosFields_SystemLoginHint"].Value : null);
                input.AddComponentParameter(28, "Error", ErrorOf(KerberosField.ServiceName));
                // Carries the hint key alongside the translated hint, and is null whenever the
                // hint is absent.
                input.AddComponentParameter(29, "data-hint", SystemLogin ? "KerberosFields_SystemLoginHint" : null);
                input.AddComponentParameter(30, "data-refusal", RefusalOf(KerberosField.ServiceName));
                input.AddComponentReferenceCapture(31, value => _serviceName = (TextField)value);
                input.CloseComponent();
            });

            // Both conditions must hold: the variant must allow a keytab and the login must not be
            // the system one.
            if (!SystemLogin && Variants.HasFlag(KerberosVariants.Keytab))
            {
                AddLabelled(group, 32, "KerberosFields_Keytab", "keytab", input =>
                {
                    input.OpenComponent<TextField>(36);
                    input.AddComponentParameter(37, "Id", IdOf("keytab"));
                    input.AddComponentParameter(38, "Label", Localized["KerberosFields_Keytab_Name"].Value);
                    input.AddComponentParameter(39, "Value", Settings.Keytab ?? string.Empty);
                    input.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeKeytabAsync));
                    input.AddComponentParameter(41, "Monospace", true);
                    input.AddComponentParameter(42, "Spellcheck", false);
                    input.AddComponentParameter(43, "InlineIcon", "inline/browse");
                    input.AddComponentParameter(44, "InlineLabel", Localized["KerberosFields_Browse"].Value);
                    // Passed through unchanged; a non-null reason makes the browse button
                    // unavailable and explains why.
                    input.AddComponentParameter(45, "InlineUnavailable", Unavailable);
                    // The inline browse button leads to BrowseAsync, whose picked path goes
                    // through the same path as typed text.
                    input.AddComponentParameter(46, "OnInline", EventCallback.Factory.Create(this, BrowseAsync));
                    input.AddComponentParameter(47, "Hint", Localized["KerberosFields_KeytabHint"].Value);
                    input.AddComponentParameter(48, "Error", ErrorOf(KerberosField.Keytab));
                    input.AddComponentParameter(49, "data-refusal", RefusalOf(KerberosField.Keytab));
                    input.AddComponentReferenceCapture(50, value => _keytab = (TextField)value);
                    input.CloseComponent();
                });
            }

            // Same double condition as the keytab row, with the service-realm flag instead.
            if (!SystemLogin && Variants.HasFlag(KerberosVariants.ServiceRealm))
            {
                AddLabelled(group, 51, "KerberosFields_ServiceRealm", "service-realm", input =>
                {
                    input.OpenComponent<TextField>(55);
                    input.AddComponentParameter(56, "Id", IdOf("service-realm"));
                    input.AddComponentParameter(57, "Label", Localized["KerberosFields_ServiceRealm_Name"].Value);
                    input.AddComponentParameter(58, "Value", Settings.ServiceRealm ?? string.Empty);
                    input.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<string>(this, TypeServiceRealmAsync));
                    input.AddComponentParameter(60, "Spellcheck", false);
                    input.AddComponentParameter(61, "Hint", Localized["KerberosFields_ServiceRealmHint"].Value);
                    input.AddComponentParameter(62, "Error", ErrorOf(KerberosField.ServiceRealm));
                    input.AddComponentParameter(63, "data-refusal", RefusalOf(KerberosField.ServiceRealm));
                    input.AddComponentReferenceCapture(64, value => _serviceRealm = (TextField)value);
                    input.CloseComponent();
                });
            }

            // Not hidden under a system login, unlike the keytab and realm inputs; only the
            // variant flag decides.
            if (Variants.HasFlag(KerberosVariants.CanonicalizeHostName))
            {
                // Uses a plain group item rather than AddLabelled, because the checkbox carries
                // its own label and needs no For link.
                group.OpenComponent<FieldGroupItem>(65);
                group.AddAttribute(66, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<Checkbox>(67);
                    item.AddComponentParameter(68, "Id", IdOf("canonicalize"));
                    item.AddComponentParameter(69, "Label", Localized["KerberosFields_CanonicalizeHostName"].Value);
                    item.AddComponentParameter(70, "Checked", Settings.CanonicalizeHostName);
                    item.AddComponentParameter(71, "CheckedChanged", EventCallback.Factory.Create<bool>(this, CheckCanonicalizationAsync));
                    item.CloseComponent();
                }));
                group.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>Wraps an input in a labelled row; takes four sequence numbers from
    /// <paramref name="sequence"/> on.</summary>
    private void AddLabelled(RenderTreeBuilder builder, int sequence, string label, string field, RenderFragment input)
    {
        // Uses sequence to sequence+3; for example, a call with 17 uses 17, 18, 19 and 20, which
        // is why the service-name input opens at 21.
        builder.OpenComponent<LabelledInput>(sequence);
        builder.AddComponentParameter(sequence + 1, "Label", Localized[label].Value);
        // Points the label at the input's id, which must match the Id the inner input gets from
        // IdOf with the same field name.
        builder.AddComponentParameter(sequence + 2, "For", IdOf(field));
        builder.AddAttribute(sequence + 3, "ChildContent", input);
        builder.CloseComponent();
    }

    /// <summary>
    /// With Id "conn" and field "keytab" this gives "conn-keytab", so several instances on one page
    /// need distinct Id prefixes.
    /// </summary>
    private string IdOf(string field) => $"{Id}-{field}";

    /// <summary>
    /// The with-expression copies Settings with one property changed; the input only keeps the new
    /// text if the host passes the copy back as Settings, otherwise the next render shows the old
    /// value.
    /// </summary>
    private Task TypePrincipalAsync(string value) =>
        ChangeAsync(KerberosField.Principal, Settings with { Principal = value });

    private Task TypeServiceNameAsync(string value) =>
        ChangeAsync(KerberosField.ServiceName, Settings with { ServiceName = value });

    private Task TypeKeytabAsync(string value) =>
        ChangeAsync(KerberosField.Keytab, Settings with { Keytab = value });

    private Task TypeServiceRealmAsync(string value) =>
        ChangeAsync(KerberosField.ServiceRealm, Settings with { ServiceRealm = value });

    /// <summary>
    /// The checkbox follows the same pattern, with FieldChanged reporting CanonicalizeHostName.
    /// </summary>
    private Task CheckCanonicalizationAsync(bool value) =>
        ChangeAsync(KerberosField.CanonicalizeHostName, Settings with { CanonicalizeHostName = value });

    private async Task BrowseAsync()
    {
        // The query gets the keytab filter first, then any file, as built in OnInitialized.
        string? picked = await Dispatcher.QueryAsync(new PickFileToOpen(_keytabKinds));

        // A null result means nothing was picked, and the keytab setting and both callbacks are
        // left untouched.
        if (picked is not null)
        {
            // Goes through TypeKeytabAsync so a picked path raises the same callbacks as typing
            // it.
            await TypeKeytabAsync(picked);
        }
    }

    private async Task ChangeAsync(KerberosField field, KerberosSettings settings)
    {
        // FieldChanged is awaited only after the SettingsChanged handler finishes, so a listener
        // on the field sees the host's handling of the new settings already done.
        await SettingsChanged.InvokeAsync(settings);
        await FieldChanged.InvokeAsync(field);
    }
}
