using System.Text.Json;
using Duende.IdentityModel.Client;
using Jalronor.Sdk.Application.Handlers;

namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>The tokens kept for this run of the program, by slot name, with their watchers.</summary>
public sealed class OAuthTokenVault
{
    /// <summary>
    /// Null is the absent value, so keeping null removes the slot and watchers receive null.
    /// </summary>
    private readonly Watched<OAuthToken?> _tokens = new(null);

    public OAuthToken? this[OAuthTokenSlot slot] => _tokens[slot.Name];

    public void Keep(OAuthTokenSlot slot, OAuthToken? token) => _tokens.Set(slot.Name, token);

    public IAsyncEnumerable<OAuthToken?> Watch(OAuthTokenSlot slot, CancellationToken cancellationToken) =>
        _tokens.Watch(slot.Name, cancellationToken);
}

public sealed class ForgetOAuthTokenHandler(OAuthTokenVault vault) : ICommandHandler<ForgetOAuthToken>
{
    public Task HandleAsync(ForgetOAuthToken command, CancellationToken cancellationToken)
    {
        // Forgetting is keeping null. The vault drops the entry, and watchers of the slot see
        // null.
        vault.Keep(command.Slot, null);
        return Task.CompletedTask;
    }
}

public sealed class WatchKeptOAuthTokenHandler(OAuthTokenVault vault) : IStreamQueryHandler<WatchKeptOAuthToken, OAuthToken?>
{
    public IAsyncEnumerable<OAuthToken?> HandleAsync(WatchKeptOAuthToken query, CancellationToken cancellationToken) =>
        vault.Watch(query.Slot, cancellationToken);
}

public sealed class DiscoverOAuthEndpointsHandler(IHttpClientFactory http) : IQueryHandler<DiscoverOAuthEndpoints, OAuthDiscovery>
{
    public const string Client = "Jalronor.OAuth";

    public async Task<OAuthDiscovery> HandleAsync(DiscoverOAuthEndpoints query, CancellationToken cancellationToken)
    {
        using HttpClient client = http.CreateClient(Client);
        return await DiscoverAsync(client, query.Issuer, cancellationToken);
    }

    /// <summary>Reads the discovery document of <paramref name="issuer"/>.</summary>
    internal static async Task<OAuthDiscovery> DiscoverAsync(HttpClient client, Uri issuer, CancellationToken cancellationToken)
    {
        DiscoveryDocumentResponse document = await client.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest
        {
            Address = issuer.AbsoluteUri.TrimEnd('/'),
            Policy = new DiscoveryPolicy { RequireKeySet = false },
        }, cancellationToken);
        if (document.IsError)
        {
            return new()
            {
                Failure = new()
                {
                    Refusal = document.ErrorType is ResponseErrorType.Exception ? OAuthRefusal.Unreachable : OAuthRefusal.DiscoveryRefused,
                    Error = document.Error,
                    Description = document.Error,
                },
            };
        }

        return new()
        {
            Endpoints = new()
            {
                AuthorizationEndpoint = UriOf(document.AuthorizeEndpoint),
                TokenEndpoint = UriOf(document.TokenEndpoint),
                DeviceAuthorizationEndpoint = UriOf(document.DeviceAuthorizationEndpoint),
            },
        };
    }

    /// <summary>
    /// An endpoint the document lacks or holds in a form that does not parse is left null. The flow
    /// that needs it then reports it as unavailable.
    /// </summary>
    private static Uri? UriOf(string? address) => Uri.TryCreate(address, UriKind.Absolute, out Uri? uri) ? uri : null;
}

/// <summary>Reads what a token names, for showing: the payload of a JWT, unverified.</summary>
public static class OAuthTokenClaims
{
    public static IReadOnlyList<OAuthClaim>? Of(string accessToken)
    {
        // Only a three-part dot-separated token is read as a JWT. Opaque tokens give null instead
        // of claims.
        string[] parts = accessToken.Split('.');
        if (parts.Length != 3)
            return null;
        try
        {
            // Base64url is turned into standard base64 with its padding restored. A 10-character
            // payload gets (4 − 10 % 4) % 4 = 2 '=' signs; an 8-character one gets none.
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - (payload.Length % 4)) % 4, '=');
            using JsonDocument document = JsonDocument.Parse(Convert.FromBase64String(payload));
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return null;
            // String values are kept as text. Numbers, objects and arrays keep their raw JSON, so
            // a numeric claim such as "exp" stays parseable.
            return [.. document.RootElement.EnumerateObject().Select(property => new OAuthClaim(property.Name,
                property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString()! : property.Value.GetRawText()))];
        }
        catch (Exception e) when (e is FormatException or JsonException)
        {
            return null;
        }
    }
}
