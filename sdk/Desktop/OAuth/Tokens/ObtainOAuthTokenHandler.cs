/*
 * Runs one OAuth sign-in for a slot and stores the resulting token in the vault. HandleAsync opens
 * a wait for the slot and settles the endpoints: the client's own, or all three replaced by
 * discovery when an issuer is set. It then branches by flow: client credentials and password go to
 * ByRequestAsync, device code to ByDeviceAsync, and every other flow to ByBrowserAsync. Each
 * branch returns an Obtained holding either a token or a failure; Prepared fills the request
 * fields they share, and Read with TokenOf turns a token reply into an OAuthToken. Cancelling the
 * wait's token from the caller, from CancelOAuthWait or from a newer sign-in for the same slot
 * gives an Abandoned failure rather than an exception.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Duende.IdentityModel;
using Duende.IdentityModel.Client;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Waits;

namespace Jalronor.Sdk.Desktop.OAuth.Tokens;

/// <summary>
/// Signs in through the flow the client names: the device code, the browser (code with PKCE, or implicit)
/// through a loopback redirect, client credentials or password, and keeps the token in its slot.
/// </summary>
public sealed class ObtainOAuthTokenHandler(
    IHttpClientFactory http, OAuthTokenVault vault, OAuthWaits waits, TimeProvider clock, IDispatcher dispatcher)
    : ICommandHandler<ObtainOAuthToken, OAuthObtained>
{
    public async Task<OAuthObtained> HandleAsync(ObtainOAuthToken command, CancellationToken cancellationToken)
    {
        using OAuthWaits.Wait wait = waits.Begin(command.Slot.Name, cancellationToken);
        using HttpClient client = http.CreateClient(DiscoverOAuthEndpointsHandler.Client);
        try
        {
            OAuthClient direction = command.Direction;
            OAuthEndpoints endpoints = new()
            {
                AuthorizationEndpoint = direction.AuthorizationEndpoint,
                TokenEndpoint = direction.TokenEndpoint,
                DeviceAuthorizationEndpoint = direction.DeviceAuthorizationEndpoint,
            };
            // Discovery replaces even endpoints the client named itself; when it finds none, its
            // failure ends the sign-in and nothing is kept.
            if (direction.Issuer is { } issuer)
            {
                OAuthDiscovery discovery = await DiscoverOAuthEndpointsHandler.DiscoverAsync(client, issuer, wait.Token);
                if (discovery.Endpoints is null)
                    return new(discovery.Failure);
                endpoints = discovery.Endpoints;
            }

            Obtained obtained = direction.Flow switch
            {
                OAuthFlow.ClientCredentials or OAuthFlow.Password => await ByRequestAsync(client, command, endpoints, wait.Token),
                OAuthFlow.DeviceCode => await ByDeviceAsync(client, command, endpoints, wait.Token),
                _ => await ByBrowserAsync(client, command, endpoints, wait.Token),
            };
            // The vault is written only when a token came back, so after a failure the slot keeps
            // whatever it held before.
            if (obtained.Token is { } token)
                vault.Keep(command.Slot, token);
            return new(obtained.Failure);
        }
        catch (OperationCanceledException) when (wait.Token.IsCancellationRequested)
        {
            // Only cancellation of the wait's own token lands here; the wait is linked to the
            // caller's token, so that is covered too, and other cancellations propagate.
            return new(new OAuthFailure { Refusal = OAuthRefusal.Abandoned });
        }
    }

    private sealed record Obtained(OAuthToken? Token, OAuthFailure? Failure = null);

    /// <summary>
    /// Missing is the discovery metadata name of the absent endpoint, such as token_endpoint, so
    /// the failure says which one is lacking.
    /// </summary>
    private static Obtained Unavailable(string missing) =>
        new(null, new OAuthFailure { Refusal = OAuthRefusal.Unavailable, Description = missing });

    private async Task<Obtained> ByRequestAsync(HttpClient client, ObtainOAuthToken command, OAuthEndpoints endpoints, CancellationToken cancellationToken)
    {
        if (endpoints.TokenEndpoint is not { } tokenEndpoint)
            return Unavailable(OidcConstants.Discovery.TokenEndpoint);
        OAuthClient direction = command.Direction;
        // The username is taken with the null-forgiving operator, so the password flow relies on
        // the settings supplying one.
        TokenResponse response = direction.Flow == OAuthFlow.Password
            ? await client.RequestPasswordTokenAsync(Prepared(new PasswordTokenRequest
            {
                UserName = direction.Username!,
                Password = command.Secrets.Password,
                Scope = direction.Scope,
            }, command, tokenEndpoint), cancellationToken)
            : await client.RequestClientCredentialsTokenAsync(Prepared(new ClientCredentialsTokenRequest
            {
                Scope = direction.Scope,
            }, command, tokenEndpoint), cancellationToken);
        return Read(response);
    }

    private async Task<Obtained> ByDeviceAsync(HttpClient client, ObtainOAuthToken command, OAuthEndpoints endpoints, CancellationToken cancellationToken)
    {
        if (endpoints.DeviceAuthorizationEndpoint is not { } deviceEndpoint)
            return Unavailable(OidcConstants.Discovery.DeviceAuthorizationEndpoint);
        if (endpoints.TokenEndpoint is not { } tokenEndpoint)
            return Unavailable(OidcConstants.Discovery.TokenEndpoint);
        DeviceAuthorizationResponse authorization = await client.RequestDeviceAuthorizationAsync(
            Prepared(new DeviceAuthorizationRequest { Scope = command.Direction.Scope }, command, deviceEndpoint), cancellationToken);
        if (authorization.IsError)
            return new(null, FailureOf(authorization, authorization.ErrorDescription));
        // A success that lacks a device code or an absolute verification URI cannot be shown to
        // the user, so it is refused with the raw reply as its description.
        if (authorization.DeviceCode is not { } deviceCode || !Uri.TryCreate(authorization.VerificationUri, UriKind.Absolute, out Uri? verification))
            return new(null, new OAuthFailure { Refusal = OAuthRefusal.ServerRefused, Description = authorization.Raw });

        // Without expires_in the code is taken to last 300 seconds from the clock's current time.
        DateTimeOffset expiresAt = clock.GetUtcNow().AddSeconds(authorization.ExpiresIn ?? 300);
        command.DeviceCode?.Report(new OAuthDeviceCode
        {
            UserCode = authorization.UserCode ?? string.Empty,
            VerificationUri = verification,
            VerificationUriComplete = Uri.TryCreate(authorization.VerificationUriComplete, UriKind.Absolute, out Uri? complete) ? complete : null,
            ExpiresAt = expiresAt,
        });

        // An interval below one second, including 0, is raised to one second so polling never runs
        // without a pause.
        TimeSpan interval = TimeSpan.FromSeconds(Math.Max(authorization.Interval, 1));
        while (true)
        {
            await Task.Delay(interval, clock, cancellationToken);
            TokenResponse response = await client.RequestDeviceTokenAsync(
                Prepared(new DeviceTokenRequest { DeviceCode = deviceCode }, command, tokenEndpoint), cancellationToken);
            // The authorization_pending error keeps polling only while the code is unexpired; once
            // expiresAt passes, it falls through to Read and becomes a ServerRefused failure.
            if (response.IsError && response.Error == OidcConstants.TokenErrors.AuthorizationPending && clock.GetUtcNow() < expiresAt)
                continue;
            if (response.IsError && response.Error == OidcConstants.TokenErrors.SlowDown)
            {
                // The slow_down error lengthens every later wait by five seconds, so an interval
                // of 5 becomes 15 after two such replies.
                interval += TimeSpan.FromSeconds(5);
                continue;
            }

            // Any other reply ends the loop, whether it is a token or an error such as
            // access_denied.
            return Read(response);
        }
    }

    /// <summary>Opens the provider's page in the browser and waits for it to come back to a loopback port.</summary>
    private async Task<Obtained> ByBrowserAsync(HttpClient client, ObtainOAuthToken command, OAuthEndpoints endpoints, CancellationToken cancellationToken)
    {
        OAuthClient direction = command.Direction;
        bool implicitly = direction.Flow == OAuthFlow.Implicit;
        // The implicit flow needs only the authorization endpoint because the token comes back in
        // the redirect; the code flow also needs the token endpoint to redeem the code.
        if (endpoints.AuthorizationEndpoint is not { } authorizationEndpoint)
            return Unavailable(OidcConstants.Discovery.AuthorizationEndpoint);
        if (!implicitly && endpoints.TokenEndpoint is null)
            return Unavailable(OidcConstants.Discovery.TokenEndpoint);

        // The redirect built here must be the same in the authorize request and in the later code
        // redemption.
        int port = direction.RedirectPort ?? FreePort();
        string redirect = $"http://127.0.0.1:{port}/";
        using HttpListener listener = new();
        listener.Prefixes.Add(redirect);
        try
        {
            listener.Start();
        }
        catch (HttpListenerException)
        {
            // Start fails when the prefix cannot be bound, for example when the port is taken, and
            // the port is reported with the failure.
            return new(null, new OAuthFailure { Refusal = OAuthRefusal.PortInUse, Port = port });
        }

        // The state ties the callback to this request. The verifier stays local and only its
        // challenge is sent, so the code can be redeemed only with the verifier (PKCE S256).
        string state = CryptoRandom.CreateUniqueId(16);
        string verifier = CryptoRandom.CreateUniqueId(32);
        string challenge = Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));
        Parameters extra = [];
        if (direction.Audience is { } audience)
            extra.Add("audience", audience);
        string address = new RequestUrl(authorizationEndpoint.AbsoluteUri).CreateAuthorizeUrl(
            clientId: direction.ClientId,
            responseType: implicitly ? OidcConstants.ResponseTypes.Token : OidcConstants.ResponseTypes.Code,
            scope: direction.Scope,
            redirectUri: redirect,
            state: state,
            codeChallenge: implicitly ? null : challenge,
            codeChallengeMethod: implicitly ? null : OidcConstants.CodeChallengeMethods.Sha256,
            extra: extra);
        // The listener is started before the browser opens, so the redirect queues on it rather
        // than arriving before anyone listens.
        await dispatcher.SendAsync(new OpenExternalLink(new Uri(address)), cancellationToken);

        using CancellationTokenRegistration stop = cancellationToken.Register(listener.Stop);
        while (true)
        {
            HttpListenerContext context;
            try
            {
                // GetContextAsync takes no token; stopping the listener on cancellation is what
                // unblocks it.
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested)
            {
                // The exception thrown by the stopped listener is turned into a cancellation, so
                // HandleAsync reports Abandoned.
                throw new OperationCanceledException(cancellationToken);
            }

            Dictionary<string, string?> answer = System.Web.HttpUtility.ParseQueryString(context.Request.Url?.Query ?? string.Empty) is var query
                ? query.AllKeys.Where(key => key is not null).ToDictionary(key => key!, key => query[key])
                : [];
            // On the first implicit hit the query is empty because the token sits in the fragment;
            // the page reloads itself with the fragment moved into the query, and the loop waits
            // for that second request.
            if (implicitly && answer.Count == 0)
            {
                // The token of the implicit flow comes in the fragment, which only the page itself reads.
                await RespondAsync(context, "<script>location.replace('/?'+location.hash.substring(1))</script>");
                continue;
            }

            // The page is sent before the answer is checked, so the browser shows the same text
            // whether the sign-in succeeds or fails.
            await RespondAsync(context, "<p>Signed in. This window can be closed.</p>");
            // A reply without the matching state, including one with no query at all, fails with
            // the provider's error or invalid_state.
            if (answer.GetValueOrDefault("state") != state)
                return new(null, new OAuthFailure { Refusal = OAuthRefusal.ServerRefused, Error = answer.GetValueOrDefault("error") ?? "invalid_state", Description = answer.GetValueOrDefault("error_description") });
            if (answer.GetValueOrDefault("error") is { } error)
                return new(null, new OAuthFailure { Refusal = OAuthRefusal.ServerRefused, Error = error, Description = answer.GetValueOrDefault("error_description") });
            if (implicitly)
            {
                // An expires_in that is missing or not a number becomes 0, which makes TokenOf
                // fall back to the exp claim.
                return answer.GetValueOrDefault("access_token") is { Length: > 0 } accessToken
                    ? new(TokenOf(accessToken, answer.GetValueOrDefault("token_type"), null,
                        int.TryParse(answer.GetValueOrDefault("expires_in"), out int seconds) ? seconds : 0))
                    : new(null, new OAuthFailure { Refusal = OAuthRefusal.ServerRefused });
            }

            TokenResponse response = await client.RequestAuthorizationCodeTokenAsync(Prepared(new AuthorizationCodeTokenRequest
            {
                Code = answer.GetValueOrDefault("code") ?? string.Empty,
                RedirectUri = redirect,
                CodeVerifier = verifier,
            }, command, endpoints.TokenEndpoint!), cancellationToken);
            return Read(response);
        }
    }

    private static async Task RespondAsync(HttpListenerContext context, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><body>{body}</body></html>");
        context.Response.ContentType = "text/html; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
    }

    private static int FreePort()
    {
        using TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }

    /// <summary>The client's id, its secret where the client placed it, and the audience.</summary>
    private static T Prepared<T>(T request, ObtainOAuthToken command, Uri address) where T : ProtocolRequest
    {
        request.Address = address.AbsoluteUri;
        request.ClientId = command.Direction.ClientId;
        request.ClientSecret = command.Secrets.ClientSecret;
        // BasicHeader puts the client id and secret in the Authorization header; any other
        // placement sends them in the form body.
        request.ClientCredentialStyle = command.Direction.SecretPlacement == OAuthSecretPlacement.BasicHeader
            ? ClientCredentialStyle.AuthorizationHeader
            : ClientCredentialStyle.PostBody;
        if (command.Direction.Audience is { } audience)
            request.Parameters.Add("audience", audience);
        return request;
    }

    /// <summary>
    /// A reply counts as a token only when it is not an error and its access token is non-empty.
    /// </summary>
    private Obtained Read(TokenResponse response) => response.IsError || response.AccessToken is not { Length: > 0 } accessToken
        ? new(null, FailureOf(response, response.ErrorDescription))
        : new(TokenOf(accessToken, response.TokenType, response.RefreshToken, response.ExpiresIn));

    /// <summary>
    /// Exception-type errors, where no protocol reply was read, become Unreachable; all others
    /// become ServerRefused.
    /// </summary>
    private static OAuthFailure FailureOf(ProtocolResponse response, string? description) => new()
    {
        Refusal = response.ErrorType is ResponseErrorType.Exception ? OAuthRefusal.Unreachable : OAuthRefusal.ServerRefused,
        Error = response.Error,
        Description = description ?? response.Exception?.Message,
    };

    private OAuthToken TokenOf(string accessToken, string? type, string? refreshToken, int expiresIn)
    {
        IReadOnlyList<OAuthClaim>? claims = OAuthTokenClaims.Of(accessToken);
        // The expiry prefers expires_in, so 3600 gives the clock's current time plus one hour.
        // With 0 or less it reads the exp claim as Unix seconds, and with neither it is null.
        DateTimeOffset? expiresAt = expiresIn > 0
            ? clock.GetUtcNow().AddSeconds(expiresIn)
            : claims?.FirstOrDefault(claim => claim.Name == "exp") is { } exp && long.TryParse(exp.Value, out long at)
                ? DateTimeOffset.FromUnixTimeSeconds(at)
                : null;
        return new OAuthToken { AccessToken = accessToken, TokenType = type, RefreshToken = refreshToken, ExpiresAt = expiresAt, Claims = claims };
    }
}
