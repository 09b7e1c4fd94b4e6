using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Tunnels.Ssh;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>
/// The connection editor's SSH tunnel section: switch a tunnel on, point it at the host that
/// runs <c>sshd</c>, and choose how the operator signs in.
/// </summary>
/// <remarks>
/// <para>
/// The component owns no settings. It is a view over what the editor handed it and a way
/// for the editor to be told what just changed; every edit leaves the component as a new
/// tunnel rather than as a field it could go stale against.
/// </para>
/// <para>
/// It does not decide what is wrong. It takes <see cref="Refused"/>, a verdict the editor
/// has settled, and lays the message for each field that verdict named on that field's
/// input. Who took focus where stays the editor's business; <see cref="FocusAsync"/> is the
/// way it asks for it.
/// </para>
/// </remarks>
public sealed partial class SshTunnelFields
{
    private const string NoTunnel = "none";
    private const string ByTunnel = "ssh";
    private const int DefaultPort = 22;

    /// <summary>
    /// The identifier the toggle is labelled by and the fields derive theirs from. Routed by
    /// the host, as on every input.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Id { get; set; }

    /// <summary>
    /// The tunnel being configured; <c>null</c> for a connection that goes out directly.
    /// </summary>
    [Parameter]
    public SshTunnelSettings? Tunnel { get; set; }

    /// <summary>
    /// Raised whenever a field changes; carries the tunnel as it now reads, <c>null</c>
    /// meaning the operator switched the tunnel off.
    /// </summary>
    [Parameter]
    public EventCallback<SshTunnelSettings?> TunnelChanged { get; set; }

    /// <summary>
    /// The operator's password; owned above because it is a secret.
    /// </summary>
    [Parameter]
    public string? Password { get; set; }

    /// <inheritdoc cref="Password"/>
    [Parameter]
    public EventCallback<string?> PasswordChanged { get; set; }

    /// <summary>
    /// The key's passphrase. Owned above, beside <see cref="Password"/>, and for the same
    /// reason: a secret does not ride inside the settings.
    /// </summary>
    [Parameter]
    public string? Passphrase { get; set; }

    /// <inheritdoc cref="Passphrase"/>
    [Parameter]
    public EventCallback<string?> PassphraseChanged { get; set; }

    /// <summary>
    /// Raised just after a field has been written back, so the verdict is derived from what
    /// is on screen rather than from a snapshot of how things stood when it first rendered.
    /// </summary>
    [Parameter]
    public EventCallback<SshTunnelField> FieldChanged { get; set; }

    /// <summary>
    /// Why the tunnel cannot be switched on, or <c>null</c> when it can. While this has a
    /// value and there is no tunnel, the option to switch one on is disabled and the reason
    /// shows as a hint; the key file's browse button carries it too.
    /// </summary>
    [Parameter]
    public string? Unavailable { get; set; }

    /// <summary>
    /// Why the saved tunnel would not be accepted, exactly as far as it would not: which
    /// field each one names, and why.
    /// </summary>
    /// <remarks>
    /// A verdict the editor has settled.
    /// </remarks>
    [Parameter]
    public IReadOnlyCollection<SshTunnelRefusal> Refused { get; set; } = [];

    /// <summary>
    /// Asks for the keyboard to go to one of the tunnel's fields, scrolling it into view.
    /// </summary>
    /// <remarks>
    /// A no-op for a field that has never been rendered, since there is nothing there to
    /// land on.
    /// </remarks>
    public ValueTask FocusAsync(SshTunnelField field) => field switch
    {
        SshTunnelField.Host => _host?.FocusAsync() ?? ValueTask.CompletedTask,
        SshTunnelField.Port => _port?.FocusAsync() ?? ValueTask.CompletedTask,
        SshTunnelField.User => _user?.FocusAsync() ?? ValueTask.CompletedTask,
        SshTunnelField.Password => _password?.FocusAsync() ?? ValueTask.CompletedTask,
        SshTunnelField.KeyFile => _keyFile?.FocusAsync() ?? ValueTask.CompletedTask,
        SshTunnelField.KeyPassphrase => _passphrase?.FocusAsync() ?? ValueTask.CompletedTask,
        _ => ValueTask.CompletedTask,
    };

    protected override void OnParametersSet()
    {
        // The port text is parsed back and compared with the tunnel's number, so "022" against a
        // port of 22 counts as unmoved and is left exactly as typed.
        if (Tunnel is { } current && PortOf(_portText) != current.Port)
        {
            // Only when the number itself moved. The tunnel is also rebuilt when other fields
            // change, and rewriting the text then would turn what the operator typed into a
            // change nobody made.
            _portText = current.Port.ToString(CultureInfo.InvariantCulture);
        }

        // Before the early return below, since availability can change while the verdict
        // does not.
        var unavailable = Unavailable is not null && Tunnel is null;

        // Starts as null, so the first render always builds the options; after that they are
        // rebuilt only when the disabled state flips, not on every parameter change.
        if (unavailable != _tunnelUnavailable)
        {
            // Disabled only while there is no tunnel; once one is on, the option to keep it stays
            // selectable even if the section has become unavailable.
            _tunnelUnavailable = unavailable;
            _tunnels =
            [
                new SegmentedOption { Value = NoTunnel, Label = Localized["SshTunnelFields_NoTunnel"] },

                new SegmentedOption
                {
                    Value = ByTunnel,
                    Label = Localized["SshTunnelFields_ByTunnel"],
                    Disabled = unavailable,
                },
            ];
        }

        // The verdict is laid out again only when the editor hands over a different collection;
        // the same instance, even if changed in place, keeps the messages laid out before.
        if (ReferenceEquals(Refused, _refusedLaidOut))
        {
            return;
        }

        _refusedLaidOut = Refused;

        // The first refusal named for a field wins.
        var verdict = new Dictionary<SshTunnelField, string>();

        foreach (var refusal in Refused)
        {
            // TryAdd keeps the first message for a field. A reason this component has no entry for
            // still claims the field, with a null message, so neither the error nor the marker
            // shows for it.
            verdict.TryAdd(
                refusal.Field,
                refusal.Reason switch
                {
                    SshTunnelRefusalReason.HostRequired => "SshTunnelFields_HostRequired",
                    SshTunnelRefusalReason.PortOutOfRange => "SshTunnelFields_PortOutOfRange",
                    SshTunnelRefusalReason.UserRequired => "SshTunnelFields_UserRequired",
                    SshTunnelRefusalReason.PasswordRequired => "SshTunnelFields_PasswordRequired",
                    SshTunnelRefusalReason.KeyFileRequired => "SshTunnelFields_KeyFileRequired",
                    SshTunnelRefusalReason.KeyPassphraseRequired => "SshTunnelFields_KeyPassphraseRequired",
                    _ => null,
                });
        }

        _refusals = verdict;
    }

    /// <summary>
    /// Built once; unlike the tunnel options these never depend on a parameter.
    /// </summary>
    protected override void OnInitialized() => _authentications =
    [
        new SegmentedOption
        {
            Value = nameof(SshTunnelAuthentication.Password),
            Label = Localized["SshTunnelFields_ByPassword"],
        },
        new SegmentedOption
        {
            Value = nameof(SshTunnelAuthentication.PrivateKey),
            Label = Localized["SshTunnelFields_ByPrivateKey"],
        },
    ];

    /// <summary>
    /// Blank text means the default port, 22. Anything that is not plain digits (a sign, a decimal
    /// point, spaces inside) or that overflows an int becomes 0, a port the editor can then refuse,
    /// rather than a guess.
    /// </summary>
    private static int PortOf(string? written) => string.IsNullOrWhiteSpace(written)
        ? DefaultPort
        : int.TryParse(written.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value : 0;

    /// <summary>
    /// Null when the field has no refusal or its reason has no message, so the input shows no
    /// error.
    /// </summary>
    private string? ErrorOf(SshTunnelField field)
    {
        var reason = RefusalOf(field);

        return reason is null ? null : Localized[reason];
    }

    // Shared by the message and the `data-refusal` marker, so both read the same entry.
    private string? RefusalOf(SshTunnelField field) => _refusals.GetValueOrDefault(field);

    /// <summary>
    /// With an Id of "conn", the host field's id is "conn-host".
    /// </summary>
    private string IdOf(string field) => Id + "-" + field;

    private async Task ChooseTunnelAsync(string value)
    {
        // Only a real switch goes on: choosing the state already shown returns below without
        // raising anything.
        if (value == ByTunnel && Tunnel is null)
        {
            // Arrives blank rather than guessed at: there is no host anyone could have meant.
            _portText = DefaultPort.ToString(CultureInfo.InvariantCulture);

            await TunnelChanged.InvokeAsync(new SshTunnelSettings { Host = string.Empty, User = string.Empty });
        }
        else if (value == NoTunnel && Tunnel is not null)
        {
            // The tunnel is reported gone before its secrets are cleared, so by the time the
            // secrets go there is no tunnel they could be sent with.
            await TunnelChanged.InvokeAsync(null);
            await ForgetSecretsAsync();
        }
        else
        {
            return;
        }

        // Switching changes which fields exist, so every field's verdict is looked at again.
        foreach (var field in Enum.GetValues<SshTunnelField>())
        {
            await FieldChanged.InvokeAsync(field);
        }
    }

    private Task TypeHostAsync(string value) =>
        // The fingerprint goes with it: it belonged to the host that was there before.
        ChangeAsync(SshTunnelField.Host, Tunnel! with { Host = value, AcceptedFingerprint = null });

    /// <summary>
    /// Changing the port drops the accepted fingerprint too, since the key seen before was seen at
    /// another port.
    /// </summary>
    private Task TypePortAsync(string value)
    {
        // Kept as written, so text that does not parse as a port stays on screen as typed.
        _portText = value;

        return ChangeAsync(SshTunnelField.Port, Tunnel! with { Port = PortOf(value), AcceptedFingerprint = null });
    }

    private Task TypeUserAsync(string value) =>
        ChangeAsync(SshTunnelField.User, Tunnel! with { User = value });

    private Task TypeKeyFileAsync(string value) =>
        ChangeAsync(SshTunnelField.KeyFile, Tunnel! with { KeyFile = value });

    private async Task BrowseAsync()
    {
        // A null result is taken as the picker closing without a choice, and leaves the key file
        // as it was.
        var file = await Dispatcher.QueryAsync(new PickFileToOpen(AnyFile), CancellationToken.None);

        // The tunnel is looked at again after the picker returns, since it may have been switched
        // off while the picker was open.
        if (file is not null && Tunnel is not null)
        {
            await TypeKeyFileAsync(file);
        }
    }

    private async Task ChooseAuthenticationAsync(string value)
    {
        // A value that names no authentication, or the one already chosen, changes nothing and
        // raises nothing.
        if (!Enum.TryParse<SshTunnelAuthentication>(value, out var choice) || choice == Tunnel!.Authentication)
        {
            return;
        }

        // Switching the way in drops the key file and the passphrase flag, so nothing from the key
        // route is carried over into the password route or back.
        await TunnelChanged.InvokeAsync(Tunnel with
        {
            Authentication = choice,
            KeyFile = null,
            KeyHasPassphrase = false,
        });

        // Reported after the new tunnel, so the editor clears the secrets against the route just
        // chosen.
        await ForgetSecretsAsync();

        // The way in changed, so every field that belongs to either way is looked at again.
        await FieldChanged.InvokeAsync(SshTunnelField.Password);
        await FieldChanged.InvokeAsync(SshTunnelField.KeyFile);
        await FieldChanged.InvokeAsync(SshTunnelField.KeyPassphrase);
    }

    private async Task CheckPassphraseAsync(bool value)
    {
        // Reported before the passphrase is cleared, so the flag and the secret never reach the
        // editor out of step.
        await TunnelChanged.InvokeAsync(Tunnel! with { KeyHasPassphrase = value });

        if (!value)
        {
            // Unticking what is being typed should not leave a passphrase there to be sent on
            // the strength of a checkbox the operator can no longer see is ticked.
            await PassphraseChanged.InvokeAsync(null);
        }

        await FieldChanged.InvokeAsync(SshTunnelField.KeyPassphrase);
    }

    private async Task TypePasswordAsync(string value)
    {
        // The secret goes up before the field is reported, so the verdict is taken on the new
        // value.
        await PasswordChanged.InvokeAsync(value);
        await FieldChanged.InvokeAsync(SshTunnelField.Password);
    }

    private async Task TypePassphraseAsync(string value)
    {
        await PassphraseChanged.InvokeAsync(value);
        await FieldChanged.InvokeAsync(SshTunnelField.KeyPassphrase);
    }

    private async Task ChangeAsync(SshTunnelField field, SshTunnelSettings tunnel)
    {
        // The tunnel goes up first, so when FieldChanged arrives the editor already judges the new
        // value.
        await TunnelChanged.InvokeAsync(tunnel);
        await FieldChanged.InvokeAsync(field);
    }

    private async Task ForgetSecretsAsync()
    {
        await PasswordChanged.InvokeAsync(null);
        await PassphraseChanged.InvokeAsync(null);
    }

    private TextField? _host;
    private TextField? _port;
    private TextField? _user;
    private TextField? _password;
    private TextField? _keyFile;
    private TextField? _passphrase;
    private bool? _tunnelUnavailable;
    private IReadOnlyCollection<SshTunnelRefusal>? _refusedLaidOut;
    private IReadOnlyList<SegmentedOption> _tunnels = [];
    private IReadOnlyList<SegmentedOption> _authentications = [];
    private Dictionary<SshTunnelField, string> _refusals = [];
    private string _portText = DefaultPort.ToString(CultureInfo.InvariantCulture);

    private static readonly IReadOnlyList<FileKind> AnyFile = [FileKind.Any];
}
