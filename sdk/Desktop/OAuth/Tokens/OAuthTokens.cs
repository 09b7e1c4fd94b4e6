using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>A named place in the token vault.</summary>
public sealed record OAuthTokenSlot(string Name);

/// <summary>A token kept in a slot.</summary>
public sealed record OAuthToken
{
    public required string AccessToken { get; init; }
    public string? TokenType { get; init; }
    public string? RefreshToken { get; init; }

    /// <summary>Null when the provider named no expiry.</summary>
    public DateTimeOffset? ExpiresAt { get; init; }

    /// <summary>The claims the token names, when it is a JWT.</summary>
    public IReadOnlyList<OAuthClaim>? Claims { get; init; }
}

public sealed record OAuthClaim(string Name, string Value);

/// <summary>The code a device flow waits on, and where it is approved.</summary>
public sealed record OAuthDeviceCode
{
    public required string UserCode { get; init; }
    public required Uri VerificationUri { get; init; }
    public Uri? VerificationUriComplete { get; init; }
    public required DateTimeOffset ExpiresAt { get; init; }
}

/// <summary>Why a sign-in or a discovery failed; <see cref="Error"/> is the provider's OAuth error code.</summary>
public sealed record OAuthFailure
{
    public required OAuthRefusal Refusal { get; init; }
    public int? Port { get; init; }
    public string? Error { get; init; }
    public string? Description { get; init; }
}

public enum OAuthRefusal
{
    /// <summary>No failure.</summary>
    Unspecified,
    PortInUse,
    ServerRefused,
    Unreachable,
    DiscoveryRefused,
    Unavailable,
    Abandoned,
}

/// <summary>The secrets a sign-in is sent with, kept apart from its settings.</summary>
public sealed record OAuthSecrets
{
    public static OAuthSecrets None { get; } = new();

    public string? ClientSecret { get; init; }
    public string? Password { get; init; }
}

public sealed record OAuthEndpoints
{
    public Uri? AuthorizationEndpoint { get; init; }
    public Uri? TokenEndpoint { get; init; }
    public Uri? DeviceAuthorizationEndpoint { get; init; }
}

/// <summary>What discovery found: the endpoints, or why there are none.</summary>
public sealed record OAuthDiscovery
{
    public OAuthEndpoints? Endpoints { get; init; }
    public OAuthFailure? Failure { get; init; }
}

/// <summary>Reads the endpoints from <paramref name="Issuer"/>'s discovery document.</summary>
public sealed record DiscoverOAuthEndpoints(Uri Issuer) : IQuery<OAuthDiscovery>;

/// <summary>
/// Signs in through <paramref name="Direction"/>'s flow and keeps the token in <paramref name="Slot"/>;
/// a device flow's code is told to <paramref name="DeviceCode"/>.
/// </summary>
public sealed record ObtainOAuthToken(OAuthTokenSlot Slot, OAuthClient Direction, OAuthSecrets Secrets,
    IProgress<OAuthDeviceCode>? DeviceCode) : ICommand<OAuthObtained>;

/// <summary>The end of a sign-in: no failure when the token is kept.</summary>
public sealed record OAuthObtained(OAuthFailure? Failure);

/// <summary>Empties <paramref name="Slot"/>.</summary>
public sealed record ForgetOAuthToken(OAuthTokenSlot Slot) : ICommand;

/// <summary>The token in <paramref name="Slot"/>, at once and on each change; null when there is none.</summary>
public sealed record WatchKeptOAuthToken(OAuthTokenSlot Slot) : IStreamQuery<OAuthToken?>;
