using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Jalronor.Sdk.Desktop.OAuth.Settings;

/// <summary>One sign-in's settings as they are edited; <see cref="TryCreate"/> turns them into an <see cref="OAuthClient"/>.</summary>
public sealed record OAuthClientSettings
{
    public OAuthFlow Flow { get; init; }
    public bool UsesDiscovery { get; init; } = true;
    public string? Issuer { get; init; }
    public string? AuthorizationEndpoint { get; init; }
    public string? TokenEndpoint { get; init; }
    public string? DeviceAuthorizationEndpoint { get; init; }
    public string ClientId { get; init; } = string.Empty;
    public OAuthSecretPlacement SecretPlacement { get; init; }
    public string? Username { get; init; }
    public string? Scope { get; init; }
    public string? Audience { get; init; }

    /// <summary>The loopback port a browser flow is sent back to; null takes any free one.</summary>
    public int? RedirectPort { get; init; }

    /// <summary>Whether the flow signs in through the browser.</summary>
    public bool OpensBrowser => Flow is OAuthFlow.AuthorizationCode or OAuthFlow.Implicit;

    /// <summary>The fields this flow and way of finding the endpoints ask for, beyond those every flow has.</summary>
    public IEnumerable<OAuthField> Fields
    {
        // Every flow asks for ClientId. Discovery needs only the issuer. A written setup asks for
        // the authorization endpoint only for browser flows, the token endpoint for every flow but
        // implicit, and the device endpoint only for the device flow.
        get
        {
            if (UsesDiscovery)
                yield return OAuthField.Issuer;
            else
            {
                if (OpensBrowser)
                    yield return OAuthField.AuthorizationEndpoint;
                if (Flow != OAuthFlow.Implicit)
                    yield return OAuthField.TokenEndpoint;
                if (Flow == OAuthFlow.DeviceCode)
                    yield return OAuthField.DeviceAuthorizationEndpoint;
            }

            yield return OAuthField.ClientId;
            if (Flow == OAuthFlow.Password)
                yield return OAuthField.Username;
            if (OpensBrowser)
                yield return OAuthField.RedirectPort;
        }
    }

    /// <summary>The settings as a client ready to sign in, or every field they are refused for.</summary>
    public static bool TryCreate(OAuthClientSettings settings, [NotNullWhen(true)] out OAuthClient? client,
        out IReadOnlyList<OAuthFieldRefusal> refused)
    {
        // Only the fields the flow asks for are checked and kept. An endpoint written for a flow
        // that does not use it is ignored and stays null in the client.
        ArgumentNullException.ThrowIfNull(settings);
        List<OAuthFieldRefusal> refusals = [];
        Dictionary<OAuthField, Uri> addresses = [];
        HashSet<OAuthField> fields = [.. settings.Fields];
        foreach ((OAuthField field, string? written) in new[]
                 {
                     (OAuthField.Issuer, settings.Issuer),
                     (OAuthField.AuthorizationEndpoint, settings.AuthorizationEndpoint),
                     (OAuthField.TokenEndpoint, settings.TokenEndpoint),
                     (OAuthField.DeviceAuthorizationEndpoint, settings.DeviceAuthorizationEndpoint),
                 })
        {
            if (!fields.Contains(field))
                continue;
            // Whitespace is trimmed before parsing. Only http and https are accepted, and plain
            // http only to this machine.
            if (string.IsNullOrWhiteSpace(written))
                refusals.Add(new(field, OAuthFieldRefusalReason.Required));
            else if (!Uri.TryCreate(written.Trim(), UriKind.Absolute, out Uri? address)
                     || (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps))
                refusals.Add(new(field, OAuthFieldRefusalReason.NotAnAbsoluteHttpAddress));
            else if (address.Scheme == Uri.UriSchemeHttp && !IsAllowedUnsecured(address))
                refusals.Add(new(field, OAuthFieldRefusalReason.UnsecuredAddressNotOnAllowList));
            else
                addresses[field] = address;
        }

        // ClientId is checked outside the loop because every flow asks for it, so it is never
        // skipped.
        if (string.IsNullOrWhiteSpace(settings.ClientId))
            refusals.Add(new(OAuthField.ClientId, OAuthFieldRefusalReason.Required));
        if (fields.Contains(OAuthField.Username) && string.IsNullOrWhiteSpace(settings.Username))
            refusals.Add(new(OAuthField.Username, OAuthFieldRefusalReason.Required));
        // A null port passes because the pattern never matches null, and a free port is then
        // picked at sign-in. 0 and 65536 are refused; 8080 is kept.
        if (fields.Contains(OAuthField.RedirectPort) && settings.RedirectPort is < 1 or > 65535)
            refusals.Add(new(OAuthField.RedirectPort, OAuthFieldRefusalReason.PortOutOfRange));

        // Every refusal is gathered before any client is built, so one call can report all bad
        // fields together.
        refused = refusals;
        client = refusals.Count > 0 ? null : new OAuthClient
        {
            Flow = settings.Flow,
            Issuer = addresses.GetValueOrDefault(OAuthField.Issuer),
            AuthorizationEndpoint = addresses.GetValueOrDefault(OAuthField.AuthorizationEndpoint),
            TokenEndpoint = addresses.GetValueOrDefault(OAuthField.TokenEndpoint),
            DeviceAuthorizationEndpoint = addresses.GetValueOrDefault(OAuthField.DeviceAuthorizationEndpoint),
            ClientId = settings.ClientId.Trim(),
            SecretPlacement = settings.SecretPlacement,
            Username = settings.Username?.Trim(),
            Scope = string.IsNullOrWhiteSpace(settings.Scope) ? null : settings.Scope.Trim(),
            Audience = string.IsNullOrWhiteSpace(settings.Audience) ? null : settings.Audience.Trim(),
            RedirectPort = settings.RedirectPort,
        };
        return client is not null;
    }

    /// <summary>Plain http is allowed only to this machine.</summary>
    private static bool IsAllowedUnsecured(Uri address) =>
        address.IsLoopback || (IPAddress.TryParse(address.IdnHost, out IPAddress? ip) && IPAddress.IsLoopback(ip));
}

/// <summary>Settings that <see cref="OAuthClientSettings.TryCreate"/> accepted: what a sign-in runs on.</summary>
public sealed record OAuthClient
{
    public required OAuthFlow Flow { get; init; }

    /// <summary>Set when the endpoints are discovered from it.</summary>
    public Uri? Issuer { get; init; }

    public Uri? AuthorizationEndpoint { get; init; }
    public Uri? TokenEndpoint { get; init; }
    public Uri? DeviceAuthorizationEndpoint { get; init; }
    public required string ClientId { get; init; }
    public OAuthSecretPlacement SecretPlacement { get; init; }
    public string? Username { get; init; }
    public string? Scope { get; init; }
    public string? Audience { get; init; }
    public int? RedirectPort { get; init; }
}

public enum OAuthFlow
{
    AuthorizationCode,
    ClientCredentials,
    DeviceCode,
    Password,
    Implicit,
}

public enum OAuthField
{
    Issuer,
    AuthorizationEndpoint,
    TokenEndpoint,
    DeviceAuthorizationEndpoint,
    ClientId,
    Username,
    RedirectPort,
}

/// <summary>Where the client secret travels: the form body or the basic authorization header.</summary>
public enum OAuthSecretPlacement
{
    Body,
    BasicHeader,
}

public sealed record OAuthFieldRefusal(OAuthField Field, OAuthFieldRefusalReason Reason);

public enum OAuthFieldRefusalReason
{
    Required,
    NotAnAbsoluteHttpAddress,
    UnsecuredAddressNotOnAllowList,
    PortOutOfRange,
}
