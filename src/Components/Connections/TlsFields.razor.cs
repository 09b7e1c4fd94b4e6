namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Application.Dispatching;
using Desktop.Connections.Tls;
using Desktop.Files;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Ui.Primitives.Inputs;

/// <summary>
/// The inputs that lay out a TLS connection.
/// </summary>
public sealed partial class TlsFields : ComponentBase, IDisposable
{
    /// <summary>
    /// The pause before the trusted authorities are read again, so a typed value is laid out once settled.
    /// </summary>
    public static readonly TimeSpan ReadingPause = TimeSpan.FromMilliseconds(300);

    private const string SystemAuthority = "system";
    private const string FileAuthority = "file";

    private IReadOnlyList<ListedAuthority> _authorities = Array.Empty<ListedAuthority>();
    private TextField _caFile;
    private string _authoritiesOf;
    private TextField _certificate;
    private TextField _key;
    private TextField _keystore;
    private TextField _password;

    private IReadOnlyList<DropdownOption> _authorityOptions = Array.Empty<DropdownOption>();
    private IReadOnlyList<DropdownOption> _identityOptions = Array.Empty<DropdownOption>();
    private Dictionary<TlsField, string> _refusals = new();
    private IReadOnlyList<FileKind> _certificateKinds = Array.Empty<FileKind>();
    private IReadOnlyList<FileKind> _certificateAndKeyKinds = Array.Empty<FileKind>();
    private IReadOnlyList<FileKind> _keyKinds = Array.Empty<FileKind>();
    private IReadOnlyList<FileKind> _keystoreKinds = Array.Empty<FileKind>();
    private CancellationTokenSource _reading;
    private ITimer _pause;
    private bool _typed, _gone;
    private IReadOnlyList<ClientIdentityKind> _identitiesLaidOut;
    private ClientIdentityKind _identityLaidOut;
    private IReadOnlyCollection<TlsRefusal> _refusedLaidOut;

    /// <summary>
    /// The TLS being laid out; what the components <see cref="TlsChanged"/> hand back.
    /// </summary>
    [Parameter]
    public ConnectionTls Tls { get; set; } = ConnectionTls.OfTheSystem;

    /// <summary>
    /// The inputs' shared prefix.
    /// </summary>
    [Parameter, EditorRequired]
    public required string Id { get; set; }

    /// <summary>
    /// The identity's kinds.
    /// </summary>
    [Parameter]
    public IReadOnlyList<ClientIdentityKind> Identities { get; set; } =
        [ClientIdentityKind.Pem, ClientIdentityKind.Pkcs12];

    /// <summary>
    /// The components changed.
    /// </summary>
    [Parameter]
    public EventCallback<ConnectionTls> TlsChanged { get; set; }

    /// <summary>
    /// The password of the key or the keystore, kept apart from the connection.
    /// </summary>
    [Parameter]
    public string Password { get; set; }

    /// <inheritdoc cref="Password"/>
    [Parameter]
    public EventCallback<string> PasswordChanged { get; set; }

    /// <summary>
    /// Why the components cannot be read back, if a read was declined.
    /// </summary>
    [Parameter]
    public TlsReadingRefusal ReadRefused { get; set; }

    /// <summary>
    /// The required fields declined on save.
    /// </summary>
    [Parameter]
    public IReadOnlyCollection<TlsRefusal> Refused { get; set; } = Array.Empty<TlsRefusal>();

    /// <summary>
    /// Whether the trusted authorities are laid out; without them, only the client identity is.
    /// </summary>
    [Parameter]
    public bool Authorities { get; set; } = true;

    /// <summary>
    /// The field just changed.
    /// </summary>
    [Parameter]
    public EventCallback<TlsField> FieldChanged { get; set; }

    /// <summary>
    /// Why the browse button is drawn but cannot act; <c>null</c> when it can open its window.
    /// </summary>
    [Parameter]
    public string Unavailable { get; set; }

    [Inject]
    private IDispatcher Dispatcher { get; set; }

    [Inject]
    private TimeProvider Clock { get; set; }

    [Inject]
    private IStringLocalizer<TlsFields> Localized { get; set; }

    private bool FromFile => Tls.CaFiles.Count > 0;

    private ClientIdentity Identity => Tls.ClientIdentity;

    private string CaFile => Tls.CaFiles.Count > 0 ? Tls.CaFiles[0] : string.Empty;

    /// <summary>
    /// Once a key file is set, the certificate browser offers certificate files only; without one,
    /// it also offers key files, since a single file may then carry both.
    /// </summary>
    private IReadOnlyList<FileKind> ClientCertificateKinds => !string.IsNullOrWhiteSpace(Identity.KeyFile)
        ? _certificateKinds
        : _certificateAndKeyKinds;

    /// <summary>
    /// Puts the caret in the named input.
    /// </summary>
    public ValueTask FocusAsync(TlsField field) => field switch
    {
        TlsField.CaFile => _caFile?.FocusAsync() ?? ValueTask.CompletedTask,
        TlsField.Certificate => _certificate?.FocusAsync() ?? ValueTask.CompletedTask,
        TlsField.Key => _key?.FocusAsync() ?? ValueTask.CompletedTask,
        TlsField.Keystore => _keystore?.FocusAsync() ?? ValueTask.CompletedTask,
        TlsField.Password => _password?.FocusAsync() ?? ValueTask.CompletedTask,
        _ => ValueTask.CompletedTask
    };

    /// <inheritdoc/>
    public void Dispose()
    {
        // Set first, so a browse or timer answer arriving during disposal sees the component gone.
        _gone = true;
        _pause?.Dispose();
        _pause = null;
        _reading?.Cancel();
        _reading?.Dispose();
        _reading = null;
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        _authorityOptions =
        [
            new DropdownOption { Value = SystemAuthority, Label = Localized["TlsFields_AuthoritySystem"] },
            new DropdownOption { Value = FileAuthority, Label = Localized["TlsFields_AuthorityFile"] }
        ];
        _certificateKinds =
        [
            new FileKind(Localized["TlsFields_CertificateFiles"], [".pem", ".crt", ".cer"]),
            FileKind.Any
        ];
        _certificateAndKeyKinds =
        [
            new FileKind(Localized["TlsFields_CertificateAndKeyFiles"], [".pem", ".crt", ".cer", ".key"]),
            FileKind.Any
        ];
        _keyKinds =
        [
            new FileKind(Localized["TlsFields_KeyFiles"], [".key", ".pem"]),
            FileKind.Any
        ];
        _keystoreKinds = [new FileKind(Localized["TlsFields_KeystoreFiles"], [".p12", ".pfx"]), FileKind.Any];
    }

    /// <inheritdoc />
    protected override Task OnParametersSetAsync()
    {
        LayOutTheIdentities();
        LayOutTheRefusals();

        // The flag is taken and cleared on every parameter pass, so only the pass that follows a
        // keystroke waits for the pause; a later pass reads at once.
        var typed = _typed;
        _typed = false;

        var path = Authorities && Unavailable is null && FromFile
                   && !string.IsNullOrWhiteSpace(Tls.CaFiles[0])
            ? Tls.CaFiles[0]
            : null;
        // Parameters are set again on every parent render, so the authorities are re-read only
        // when the path to read changes; an unchanged path keeps the list already shown. A null
        // path means nothing is to be read: the section is hidden, the browse window is
        // unavailable, the system authorities are chosen or the box is blank.
        if (path == _authoritiesOf)
            return Task.CompletedTask;
        // A new path supersedes the timer and any read still in flight, so a slow answer for an
        // earlier path can never land on the list of the current one.
        _pause?.Dispose();
        _pause = null;
        _reading?.Cancel();
        _reading?.Dispose();
        _reading = null;

        _authoritiesOf = path;
        // The old list goes at once, so certificates of the previous file are never shown under a
        // new path while it is read.
        _authorities = Array.Empty<ListedAuthority>();
        if (path is null)
            return Task.CompletedTask;

        if (!typed)
            return ReadAsync(path);

        // A typed path is read once the typing pauses, not at every key.
        _pause = Clock.CreateTimer(
            _ => InvokeAsync(() => ReadAfterThePauseAsync(path)),
            null, ReadingPause, Timeout.InfiniteTimeSpan);
        return Task.CompletedTask;
    }

    private void LayOutTheIdentities()
    {
        // Rebuilt only when the kinds on offer or the chosen kind changed.
        if (ReferenceEquals(Identities, _identitiesLaidOut) && Identity.Kind == _identityLaidOut)
            return;

        _identitiesLaidOut = Identities;
        _identityLaidOut = Identity.Kind;

        // None first, then the kinds on offer, and the chosen kind even when it is not on offer.
        var kinds = new List<ClientIdentityKind> { ClientIdentityKind.None };
        foreach (var kind in Identities)
            if (!kinds.Contains(kind))
                kinds.Add(kind);
        // A connection may carry a kind the caller no longer offers; it is kept in the options so
        // the dropdown can still show what is saved.
        if (!kinds.Contains(Identity.Kind))
            kinds.Add(Identity.Kind);

        var options = new List<DropdownOption>(kinds.Count);
        foreach (var kind in kinds)
            options.Add(new DropdownOption
            {
                Value = kind.ToString(),
                Label = kind switch
                {
                    ClientIdentityKind.Pem => Localized["TlsFields_IdentityPem"],
                    ClientIdentityKind.Pkcs12 => Localized["TlsFields_IdentityPkcs12"],
                    _ => Localized["TlsFields_IdentityNone"]
                }
            });

        _identityOptions = options;
    }

    private void LayOutTheRefusals()
    {
        // By reference as well: the same collection instance is not mapped again.
        if (ReferenceEquals(Refused, _refusedLaidOut))
            return;

        _refusedLaidOut = Refused;

        var refusals = new Dictionary<TlsField, string>();
        // Only the first refusal for a field is kept; a later one for the same field is dropped by
        // TryAdd. An unknown reason maps to null, which shows no error.
        foreach (var refusal in Refused)
            refusals.TryAdd(refusal.Field, refusal.Reason switch
            {
                TlsRefusalReason.CaFileRequired => "TlsFields_CaFileRequired",
                TlsRefusalReason.CertificateFileRequired => "TlsFields_CertificateFileRequired",
                TlsRefusalReason.KeystoreFileRequired => "TlsFields_KeystoreFileRequired",
                TlsRefusalReason.PasswordRequired => "TlsFields_PasswordRequired",
                _ => null
            });
        _refusals = refusals;
    }

    private async Task ReadAfterThePauseAsync(string path)
    {
        // The timer fires on its own thread and may outlive the path it was set for; a disposed
        // component or a path since changed is left alone.
        if (_gone || path != _authoritiesOf)
            return;

        _pause?.Dispose();
        _pause = null;
        try
        {
            await ReadAsync(path);
            // This read was started outside the render cycle, so the list it fills is only drawn
            // once a render is asked for.
            StateHasChanged();
        }
        catch (Exception exception)
        {
            // Failures here are raised from a timer callback, where nothing awaits them, so they
            // are handed to the renderer to surface.
            await DispatchExceptionAsync(exception);
        }
    }

    private async Task ReadAsync(string path)
    {
        var reading = new CancellationTokenSource();
        // Kept so a later path or disposal can cancel this read; the local copy keeps the token
        // valid even after the field is replaced.
        _reading = reading;
        var token = reading.Token;

        TlsMaterialReading<IReadOnlyList<TlsAuthority>> answer;
        try
        {
            answer = await Dispatcher.QueryAsync(new ReadTrustedCertificateAuthorities([path]), token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            return;
        }

        // The check of the path after the await guards against a newer path set while this one was
        // being read, even where the token was not cancelled in time. A refused reading carries no
        // content and leaves the list empty.
        if (token.IsCancellationRequested || path != _authoritiesOf || answer.Content is not { } authorities)
            return;

        var now = Clock.GetUtcNow();
        var listed = new List<ListedAuthority>(authorities.Count);
        foreach (var authority in authorities)
        {
            // The date shown is the start of validity for an authority not yet valid and the end
            // of validity otherwise, so an expired one shows the day it ended.
            var key = now < authority.NotBefore
                ? "TlsFields_AuthorityNotYetValid"
                : now > authority.NotAfter
                    ? "TlsFields_AuthorityExpired"
                    : "TlsFields_AuthorityValidUntil";

            // An authority outside its validity is flagged as an error.
            listed.Add(new ListedAuthority(
                authority.Subject,
                Localized[key, DayOf(now < authority.NotBefore ? authority.NotBefore : authority.NotAfter)],
                key,
                key == "TlsFields_AuthorityValidUntil" ? HintStatus.None : HintStatus.Error));
        }

        _authorities = listed;
    }

    private string DayOf(DateTimeOffset instant) => TimeZoneInfo.ConvertTime(instant, Clock.LocalTimeZone)
        .ToString("d", CultureInfo.CurrentCulture);

    private string ErrorOf(TlsField field)
    {
        var message = RefusalOf(field);
        return message is null ? null : Localized[message].Value;
    }

    private string RefusalOf(TlsField field)
    {
        // The required field's own, laid over a not-found reading of the same box.
        if (_refusals.TryGetValue(field, out var required)) return required;

        var refused = ReadRefused;
        return refused is not null && DrawnBelow(refused.Field) == field
            ? refused.Refusal switch
            {
                TlsMaterialRefusal.Missing => "TlsFields_FileMissing",
                TlsMaterialRefusal.Unreadable => "TlsFields_FileUnreadable",
                TlsMaterialRefusal.NotCertificate => "TlsFields_NoCertificate",
                TlsMaterialRefusal.PasswordRefused => "TlsFields_PasswordRefused",
                TlsMaterialRefusal.KeyDoesNotMatch => "TlsFields_KeyDoesNotMatch",
                TlsMaterialRefusal.KeyNotEncrypted => "TlsFields_KeyNotEncrypted",
                _ => null
            }
            : null;
    }

    // Without a password box, a refused password is shown on the file it was meant for.
    private TlsField DrawnBelow(TlsField field) => field == TlsField.Password && !Identity.HasPassword
        ? Identity.Kind == ClientIdentityKind.Pkcs12 ? TlsField.Keystore
        : !string.IsNullOrWhiteSpace(Identity.KeyFile) ? TlsField.Key
        : TlsField.Certificate
        : field;

    private string IdOf(string field) => $"{Id}-{field}";

    private async Task ChooseAuthorityAsync(string value)
    {
        // Choosing a file starts with one blank path, which marks the file mode without any path
        // to read yet; choosing the system clears every file. A choice equal to the current mode
        // changes nothing.
        if (value == FileAuthority && !FromFile)
            await ChangeAsync(TlsField.CaFile, Tls with { CaFiles = [string.Empty], OnlyCustomAuthorities = true });
        else if (value == SystemAuthority && FromFile)
            await ChangeAsync(TlsField.CaFile,
                Tls with { CaFiles = Array.Empty<string>(), OnlyCustomAuthorities = false });
    }

    // Only what came of the keyboard re-read the trust; the others are acted on the moment they land.
    private Task TypeCaFileAsync(string value)
    {
        _typed = true;
        return KeepCaFileAsync(value);
    }

    // Keeps any further file of the list as it is: the panel lays out the first only, while a connection
    // already carries several.
    private Task KeepCaFileAsync(string value)
    {
        // At least one slot, so an empty list becomes a one-entry list holding the value; with
        // three files, only the first is replaced and the other two are copied as they were.
        var files = new string[Math.Max(Tls.CaFiles.Count, 1)];
        files[0] = value;
        for (var i = 1; i < files.Length; i++)
            files[i] = Tls.CaFiles[i];
        return ChangeAsync(TlsField.CaFile, Tls with { CaFiles = files });
    }

    private async Task ChooseIdentityAsync(string value)
    {
        if (!Enum.TryParse<ClientIdentityKind>(value, out var kind) || kind == Identity.Kind)
            return;

        // A new kind starts from an empty identity, so files and the password flag of the other
        // kind are not carried over.
        await TlsChanged.InvokeAsync(Tls with
        {
            ClientIdentity = new ClientIdentity { Kind = kind }
        });
        // The password lives apart from the connection, so it is cleared with its own callback.
        await PasswordChanged.InvokeAsync(null);

        foreach (var field in new[] { TlsField.Certificate, TlsField.Key, TlsField.Keystore, TlsField.Password })
            // So the refusals against the other identity go.
            await FieldChanged.InvokeAsync(field);
    }

    private Task TypeCertificateAsync(string value) =>
        ChangeAsync(TlsField.Certificate, Tls with { ClientIdentity = Identity with { CertificateFile = value } });

    private Task TypeKeyAsync(string value) =>
        ChangeAsync(TlsField.Key, Tls with { ClientIdentity = Identity with { KeyFile = value } });

    private Task TypeKeystoreAsync(string value) =>
        ChangeAsync(TlsField.Keystore, Tls with { ClientIdentity = Identity with { KeystoreFile = value } });

    private async Task CheckPasswordAsync(bool value)
    {
        // Unchecking clears the password at once.
        await TlsChanged.InvokeAsync(Tls with { ClientIdentity = Identity with { HasPassword = value } });
        if (!value)
            await PasswordChanged.InvokeAsync(null);
        await FieldChanged.InvokeAsync(TlsField.Password);
    }

    private async Task TypePasswordAsync(string value)
    {
        await PasswordChanged.InvokeAsync(value);
        await FieldChanged.InvokeAsync(TlsField.Password);
    }

    // Nothing is kept when the pick is cancelled or the component is gone.
    private async Task BrowseAsync(IReadOnlyList<FileKind> kinds, Func<string, Task> keep)
    {
        // The pick is not cancelled on disposal, so the window can answer after the component is
        // gone; the gone flag is checked instead.
        var path = await Dispatcher.QueryAsync(new PickFileToOpen(kinds), CancellationToken.None);
        if (path is not null && !_gone)
            await keep(path);
    }

    private Task BrowseCaFileAsync() => BrowseAsync(_certificateKinds, KeepCaFileAsync);

    private Task BrowseCertificateAsync() => BrowseAsync(ClientCertificateKinds, TypeCertificateAsync);

    private Task BrowseKeyAsync() => BrowseAsync(_keyKinds, TypeKeyAsync);

    private Task BrowseKeystoreAsync() => BrowseAsync(_keystoreKinds, TypeKeystoreAsync);

    private async Task ChangeAsync(TlsField field, ConnectionTls tls)
    {
        await TlsChanged.InvokeAsync(tls);
        await FieldChanged.InvokeAsync(field);
    }

    private sealed record ListedAuthority(string Subject, string Validity, string Key, HintStatus Status);
}
