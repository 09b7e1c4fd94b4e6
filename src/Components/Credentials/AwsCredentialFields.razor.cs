using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Credentials;

/// <summary>
/// The AWS block inside a form: how to find the credential,
/// and which region.
///
/// <para>
/// Where the access key comes from is a choice the person makes: the default
/// chain, a named profile, or a key typed in. Choosing passes a new
/// <see cref="AwsCredentialSettings"/> on through <see cref="SettingsChanged"/>.
/// </para>
/// </summary>
public sealed partial class AwsCredentialFields
{
    /// <summary>
    /// The AWS regions offered: the public ones.
    /// </summary>
    private static IReadOnlyList<DropdownOption> Regions { get; } = OptionsOf(AwsRegions.Public);

    /// <summary>The named AWS profiles, as options.</summary>
    private IReadOnlyList<DropdownOption> _profiles = [];

    /// <summary>
    /// The three credential sources, rebuilt only when the profile source turns on or off.
    /// </summary>
    private IReadOnlyList<SegmentedOption> _sources = [];

    /// <summary>The error shown under each field, from what is refused.</summary>
    private Dictionary<AwsCredentialField, string> _errors = [];

    private Combobox? _profile;
    private TextField? _accessKeyId;
    private TextField? _secretKey;
    private TextField? _sessionToken;
    private Combobox? _region;

    /// <summary>Prefix of every element id in this form.</summary>
    [Parameter]
    [EditorRequired]
    public required string Id { get; set; }

    [Parameter]
    [EditorRequired]
    public required AwsCredentialSettings Settings { get; set; }
    [Parameter]
    public EventCallback<AwsCredentialSettings> SettingsChanged { get; set; }

    /// <summary>The secret access key, when the chosen source holds one.</summary>
    [Parameter]
    public string? SecretKey { get; set; }
    [Parameter]
    public EventCallback<string?> SecretKeyChanged { get; set; }

    /// <summary>The session token, if any.</summary>
    [Parameter]
    public string? SessionToken { get; set; }
    [Parameter]
    public EventCallback<string?> SessionTokenChanged { get; set; }

    /// <summary>
    /// Shows the region field.
    /// </summary>
    [Parameter]
    public bool RegionAsked { get; set; }
    /// <summary>
    /// Raised with each field the person has changed.
    /// </summary>
    [Parameter]
    public EventCallback<AwsCredentialField> FieldChanged { get; set; }
    /// <summary>
    /// The refusals to show; a new collection instance is needed to show new errors.
    /// </summary>
    [Parameter]
    public IReadOnlyCollection<AwsCredentialRefusal> Refused { get; set; } = [];
    /// <summary>
    /// Why the profile source cannot be chosen, or <c>null</c> when it can.
    /// </summary>
    [Parameter]
    public string? Unavailable { get; set; }

    /// <summary>
    /// Reads the AWS profiles there are.
    /// </summary>
    [Inject]
    private IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    private IStringLocalizer<AwsCredentialFields> Localized { get; set; } = default!;

    /// <summary>Last laid out: whether the profile option was disabled.</summary>
    private bool? _sourcesUnavailable;

    /// <summary>Last laid out: the refusals the sources were put together from.</summary>
    private IReadOnlyCollection<AwsCredentialRefusal>? _refusedLaidOut;

    /// <summary>
    /// The profile source is off when the host says so, unless it is already the chosen one.
    /// </summary>
    private bool ProfileUnavailable => Unavailable != null && Settings.Source != AwsCredentialSource.Profile;

    /// <summary>
    /// The label of each option is its value.
    /// </summary>
    private static List<DropdownOption> OptionsOf(IReadOnlyCollection<string> names)
    {
        var options = new List<DropdownOption>(names.Count);

        foreach (var name in names)
            options.Add(new DropdownOption { Value = name, Label = name });

        return options;
    }

    /// <summary>Moves the focus to a field, if it is shown.</summary>
    public ValueTask FocusAsync(AwsCredentialField field) => field switch
    {
        AwsCredentialField.Profile when _profile is not null => _profile.FocusAsync(),
        AwsCredentialField.AccessKeyId when _accessKeyId is not null => _accessKeyId.FocusAsync(),
        AwsCredentialField.SecretKey when _secretKey is not null => _secretKey.FocusAsync(),
        AwsCredentialField.SessionToken when _sessionToken is not null => _sessionToken.FocusAsync(),
        AwsCredentialField.Region when _region is not null => _region.FocusAsync(),
        _ => ValueTask.CompletedTask
    };

    /// <summary>
    /// The sources and errors are laid out before the first render, while the profiles are read
    /// asynchronously after.
    /// </summary>
    protected override void OnInitialized() => LayOut();

    protected override Task OnInitializedAsync() => ReadProfilesAsync();

    protected override void OnParametersSet() => LayOut();

    /// <summary>
    /// Puts the sources and the errors together again only when what they come from has changed.
    /// </summary>
    private void LayOut()
    {
        // Compares against a nullable bool, so the first call always builds the sources, since
        // null never equals true or false.
        if (ProfileUnavailable != _sourcesUnavailable)
        {
            _sourcesUnavailable = ProfileUnavailable;

            _sources =
            [
                new SegmentedOption { Value = nameof(AwsCredentialSource.Environment), Label = Localized["AwsCredentialFields_Environment"] },
                new SegmentedOption { Value = nameof(AwsCredentialSource.Profile), Label = Localized["AwsCredentialFields_ByProfile"], Disabled = ProfileUnavailable },
                new SegmentedOption { Value = nameof(AwsCredentialSource.AccessKey), Label = Localized["AwsCredentialFields_ByAccessKey"] }
            ];
        }

        // The refusals are laid out again only when a different collection instance arrives; a
        // host that changes the same collection in place will not see new errors until it passes a
        // new one.
        if (ReferenceEquals(Refused, _refusedLaidOut))
            return;

        _refusedLaidOut = Refused;

        var errors = new Dictionary<AwsCredentialField, string?>();

        foreach (var refusal in Refused)
            errors.TryAdd(refusal.Field, refusal.Reason switch
            {
                AwsCredentialRefusalReason.ProfileRequired => Localized["AwsCredentialFields_ProfileRequired"],
                AwsCredentialRefusalReason.AccessKeyIdRequired => Localized["AwsCredentialFields_AccessKeyIdRequired"],
                AwsCredentialRefusalReason.SecretKeyRequired => Localized["AwsCredentialFields_SecretKeyRequired"],
                AwsCredentialRefusalReason.RegionInvalid => Localized["AwsCredentialFields_RegionInvalid"],
                AwsCredentialRefusalReason.RegionRequired => Localized["AwsCredentialFields_RegionRequired"],
                _ => null
            });

        // Reasons without a message map to null, and ErrorOf then reads them the same as a field
        // with no error.
        _errors = errors!;
    }

    /// <summary>
    /// Reads the named profiles into the dropdown's options.
    /// </summary>
    private async Task ReadProfilesAsync() =>
        _profiles = OptionsOf(await Dispatcher.QueryAsync(new ListAwsProfiles()));

    /// <summary>Why this field is refused, or <c>null</c> if it is not.</summary>
    private string? ErrorOf(AwsCredentialField field) => _errors.GetValueOrDefault(field);

    /// <summary>
    /// An element id for one field, prefixed with this form's id so that
    /// several forms on one page do not share ids.
    /// </summary>
    private string IdOf(string field) => $"{Id}-{field}";

    /// <summary>
    /// Switches where the credential comes from, keeping only the region, and
    /// clears the secret and the token when leaving the access key.
    /// </summary>
    private async Task ChooseSourceAsync(string value)
    {
        if (!Enum.TryParse<AwsCredentialSource>(value, out var source) || source == Settings.Source)
            return;

        // The profiles are read again before the switch, so a profile made since the form opened
        // is offered.
        if (source == AwsCredentialSource.Profile)
            await ReadProfilesAsync();

        // The source has to be read before SettingsChanged, because the host may hand back new
        // settings during that call.
        var leaving = Settings.Source;

        // Only the source and the region carry over; the profile and the access key ID are dropped
        // with the old source.
        await SettingsChanged.InvokeAsync(new AwsCredentialSettings { Source = source, Region = Settings.Region });

        // The secret and the token live outside the settings, so they are cleared here, and only
        // when leaving the access key source.
        if (leaving is AwsCredentialSource.AccessKey)
        {
            await SecretKeyChanged.InvokeAsync(null);
            await SessionTokenChanged.InvokeAsync(null);
        }

        // Every field that may have been emptied is reported, so the host can check them all
        // again.
        await FieldChanged.InvokeAsync(AwsCredentialField.Source);
        await FieldChanged.InvokeAsync(AwsCredentialField.Profile);
        await FieldChanged.InvokeAsync(AwsCredentialField.AccessKeyId);
        await FieldChanged.InvokeAsync(AwsCredentialField.SecretKey);
        await FieldChanged.InvokeAsync(AwsCredentialField.SessionToken);
    }

    private Task TypeProfileAsync(string? value)
        => ChangeAsync(AwsCredentialField.Profile, Settings with { Profile = value ?? string.Empty });

    private Task TypeAccessKeyIdAsync(string? value)
        => ChangeAsync(AwsCredentialField.AccessKeyId, Settings with { AccessKeyId = value });

    private Task TypeRegionAsync(string? value)
        => ChangeAsync(AwsCredentialField.Region, Settings with { Region = value ?? string.Empty });

    // The secret and the session token are their own parameters, not part of
    // the settings.

    private async Task TypeSecretKeyAsync(string? value)
    {
        await SecretKeyChanged.InvokeAsync(value);
        await FieldChanged.InvokeAsync(AwsCredentialField.SecretKey);
    }

    private async Task TypeSessionTokenAsync(string? value)
    {
        await SessionTokenChanged.InvokeAsync(value);
        await FieldChanged.InvokeAsync(AwsCredentialField.SessionToken);
    }

    /// <summary>Passes the changed settings on, then the field that changed.</summary>
    private async Task ChangeAsync(AwsCredentialField field, AwsCredentialSettings settings)
    {
        // The settings go first, so the host has the new value when it hears which field changed.
        await SettingsChanged.InvokeAsync(settings);
        await FieldChanged.InvokeAsync(field);
    }
}
