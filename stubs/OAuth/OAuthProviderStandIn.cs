// Stand-in for the OAuth provider, a sign-in service that can't be had here: a small provider on
// 127.0.0.1 that answers discovery, device codes and tokens, and shows the page where a person
// approves a browser or device sign-in. Its tokens are unsigned JWTs. Any client id is known to it;
// a client secret, where one is sent, must not be empty, and so must a user's password.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Stubs.OAuth;

public sealed class OAuthProviderStandIn : IAsyncDisposable
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);
    private static readonly TimeSpan DeviceLifetime = TimeSpan.FromMinutes(10);
    private readonly WebApplication _app;
    private readonly TimeProvider _clock;
    private readonly ConcurrentDictionary<string, Grant> _codes = new();
    private readonly ConcurrentDictionary<string, Device> _devices = new();

    private OAuthProviderStandIn(WebApplication app, TimeProvider clock)
    {
        _app = app;
        _clock = clock;
    }

    /// <summary>The provider's own address, the issuer of its tokens.</summary>
    public Uri Issuer { get; private set; } = null!;

    /// <summary>Starts a provider at <paramref name="address"/>, such as <c>http://127.0.0.1:0</c> for any free port.</summary>
    public static async Task<OAuthProviderStandIn> StartAsync(string address, TimeProvider? clock = null, CancellationToken cancellationToken = default)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(address);
        builder.Logging.ClearProviders();
        WebApplication app = builder.Build();
        OAuthProviderStandIn provider = new(app, clock ?? TimeProvider.System);
        provider.Map(app);
        await app.StartAsync(cancellationToken);
        provider.Issuer = new Uri(app.Services.GetRequiredService<IServer>().Features
            .Get<IServerAddressesFeature>()!.Addresses.First().Replace("localhost", "127.0.0.1"));
        return provider;
    }

    public async ValueTask DisposeAsync() => await _app.DisposeAsync();

    private string At(string path) => new Uri(Issuer, path).AbsoluteUri;

    private void Map(WebApplication app)
    {
        app.MapGet("/.well-known/openid-configuration", () => Results.Json(new Dictionary<string, object>
        {
            ["issuer"] = Issuer.AbsoluteUri.TrimEnd('/'),
            ["authorization_endpoint"] = At("/authorize"),
            ["token_endpoint"] = At("/token"),
            ["device_authorization_endpoint"] = At("/device_authorization"),
            ["response_types_supported"] = new[] { "code", "token" },
            ["grant_types_supported"] = new[] { "authorization_code", "implicit", "client_credentials", "password", DeviceGrant },
            ["code_challenge_methods_supported"] = new[] { "S256" },
        }));
        app.MapGet("/authorize", Authorize);
        app.MapPost("/authorize", ApproveAsync);
        app.MapPost("/device_authorization", DeviceAuthorizationAsync);
        app.MapGet("/device", (string? user_code) => Page("Approve a device",
            $"<form method=\"post\"><label>Code <input name=\"user_code\" value=\"{Html(user_code)}\"></label>{Decision}</form>"));
        app.MapPost("/device", ApproveDeviceAsync);
        app.MapPost("/token", TokenAsync);
    }

    private const string DeviceGrant = "urn:ietf:params:oauth:grant-type:device_code";

    private const string Decision =
        "<button name=\"decision\" value=\"approve\">Approve</button> <button name=\"decision\" value=\"deny\">Deny</button>";

    private sealed record Grant(string ClientId, string RedirectUri, string? Challenge, string? Scope, DateTimeOffset ExpiresAt);

    private sealed class Device(string clientId, string userCode, string? scope, DateTimeOffset expiresAt)
    {
        public string ClientId => clientId;
        public string UserCode => userCode;
        public string? Scope => scope;
        public DateTimeOffset ExpiresAt => expiresAt;
        public bool? Approved { get; set; }
    }

    /// <summary>The page where the person approves the sign-in the client asked for.</summary>
    private IResult Authorize(HttpRequest request)
    {
        var query = request.Query;
        if (query["client_id"].ToString() is not { Length: > 0 } clientId
            || !Uri.TryCreate(query["redirect_uri"], UriKind.Absolute, out Uri? redirect) || !redirect.IsLoopback
            || query["response_type"].ToString() is not ("code" or "token"))
            return Page("Sign-in refused", "<p>The request names no client, no loopback redirect or no known response type.</p>");
        string fields = string.Concat(new[] { "client_id", "redirect_uri", "response_type", "state", "scope", "code_challenge", "code_challenge_method" }
            .Select(name => $"<input type=\"hidden\" name=\"{name}\" value=\"{Html(query[name])}\">"));
        return Page("Approve a sign-in", $"<p>{Html(clientId)} asks to sign in.</p><form method=\"post\">{fields}{Decision}</form>");
    }

    private async Task<IResult> ApproveAsync(HttpRequest request)
    {
        IFormCollection form = await request.ReadFormAsync();
        string redirect = form["redirect_uri"].ToString();
        string state = form["state"].ToString();
        bool token = form["response_type"] == "token";
        if (!Uri.TryCreate(redirect, UriKind.Absolute, out Uri? back) || !back.IsLoopback)
            return Results.BadRequest();
        Dictionary<string, string?> answer = new() { ["state"] = state };
        if (form["decision"] != "approve")
        {
            answer["error"] = "access_denied";
            answer["error_description"] = "The person denied the sign-in.";
        }
        else if (token)
        {
            answer["access_token"] = TokenFor(form["client_id"].ToString(), "person", form["scope"]);
            answer["token_type"] = "Bearer";
            answer["expires_in"] = ((int)Lifetime.TotalSeconds).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        else
        {
            string code = Random();
            _codes[code] = new(form["client_id"].ToString(), redirect, form["code_challenge"].ToString() is { Length: > 0 } c ? c : null,
                form["scope"], _clock.GetUtcNow().AddMinutes(5));
            answer["code"] = code;
        }

        if (!token || answer.ContainsKey("error"))
            return Results.Redirect(QueryHelpers.AddQueryString(redirect, answer));
        return Results.Redirect(redirect + "#" + string.Join('&', answer.Select(pair => $"{pair.Key}={Uri.EscapeDataString(pair.Value ?? string.Empty)}")));
    }

    private async Task<IResult> DeviceAuthorizationAsync(HttpRequest request)
    {
        IFormCollection form = await request.ReadFormAsync();
        if (ClientOf(request, form) is not { } clientId)
            return Refused("invalid_client", "No client id was sent.", StatusCodes.Status401Unauthorized);
        string deviceCode = Random();
        string userCode = $"{Letters(4)}-{Letters(4)}";
        _devices[deviceCode] = new(clientId, userCode, form["scope"], _clock.GetUtcNow() + DeviceLifetime);
        return Results.Json(new Dictionary<string, object>
        {
            ["device_code"] = deviceCode,
            ["user_code"] = userCode,
            ["verification_uri"] = At("/device"),
            ["verification_uri_complete"] = QueryHelpers.AddQueryString(At("/device"), "user_code", userCode),
            ["expires_in"] = (int)DeviceLifetime.TotalSeconds,
            ["interval"] = 1,
        });
    }

    private async Task<IResult> ApproveDeviceAsync(HttpRequest request)
    {
        IFormCollection form = await request.ReadFormAsync();
        string userCode = form["user_code"].ToString().Trim().ToUpperInvariant();
        Device? device = _devices.Values.FirstOrDefault(d => d.UserCode == userCode && d.ExpiresAt > _clock.GetUtcNow());
        if (device is null)
            return Page("Unknown code", "<p>No device waits on this code.</p>");
        device.Approved = form["decision"] == "approve";
        return Page(device.Approved == true ? "Approved" : "Denied", "<p>The device can go on. This window can be closed.</p>");
    }

    private async Task<IResult> TokenAsync(HttpRequest request)
    {
        IFormCollection form = await request.ReadFormAsync();
        if (ClientOf(request, form) is not { } clientId)
            return Refused("invalid_client", "No client id was sent.", StatusCodes.Status401Unauthorized);
        string? secret = SecretOf(request, form);
        switch (form["grant_type"].ToString())
        {
            case "client_credentials":
                return string.IsNullOrEmpty(secret)
                    ? Refused("invalid_client", "The client sent no secret.", StatusCodes.Status401Unauthorized)
                    : Issued(clientId, clientId, form["scope"]);
            case "password":
                return string.IsNullOrWhiteSpace(form["username"]) || string.IsNullOrEmpty(form["password"])
                    ? Refused("invalid_grant", "The user name or password is wrong.")
                    : Issued(clientId, form["username"].ToString(), form["scope"]);
            case "authorization_code":
                if (!_codes.TryRemove(form["code"].ToString(), out Grant? grant) || grant.ClientId != clientId
                    || grant.RedirectUri != form["redirect_uri"] || grant.ExpiresAt < _clock.GetUtcNow())
                    return Refused("invalid_grant", "The code is unknown, used or expired.");
                if (grant.Challenge is { } challenge && challenge != WebEncoders.Base64UrlEncode(
                        SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))))
                    return Refused("invalid_grant", "The code verifier does not match.");
                return Issued(clientId, "person", grant.Scope);
            case DeviceGrant:
                if (!_devices.TryGetValue(form["device_code"].ToString(), out Device? device) || device.ClientId != clientId)
                    return Refused("invalid_grant", "The device code is unknown.");
                if (device.ExpiresAt < _clock.GetUtcNow())
                    return Refused("expired_token", "The device code expired.");
                if (device.Approved is null)
                    return Refused("authorization_pending", "The person has not approved yet.");
                _devices.TryRemove(form["device_code"].ToString(), out _);
                return device.Approved == true
                    ? Issued(clientId, "person", device.Scope)
                    : Refused("access_denied", "The person denied the sign-in.");
            default:
                return Refused("unsupported_grant_type", "The grant type is not known here.");
        }
    }

    private IResult Issued(string clientId, string subject, string? scope) => Results.Json(new Dictionary<string, object>
    {
        ["access_token"] = TokenFor(clientId, subject, scope),
        ["token_type"] = "Bearer",
        ["expires_in"] = (int)Lifetime.TotalSeconds,
    });

    private static IResult Refused(string error, string description, int status = StatusCodes.Status400BadRequest) =>
        Results.Json(new Dictionary<string, string> { ["error"] = error, ["error_description"] = description }, statusCode: status);

    /// <summary>An unsigned JWT naming who it is for.</summary>
    private string TokenFor(string clientId, string subject, string? scope)
    {
        DateTimeOffset now = _clock.GetUtcNow();
        Dictionary<string, object> claims = new()
        {
            ["iss"] = Issuer.AbsoluteUri.TrimEnd('/'),
            ["sub"] = subject,
            ["client_id"] = clientId,
            ["iat"] = now.ToUnixTimeSeconds(),
            ["exp"] = (now + Lifetime).ToUnixTimeSeconds(),
        };
        if (!string.IsNullOrWhiteSpace(scope))
            claims["scope"] = scope;
        return $"{Encoded(new { alg = "none", typ = "JWT" })}.{Encoded(claims)}.";
    }

    private static string Encoded(object value) => WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(value));

    private static string? ClientOf(HttpRequest request, IFormCollection form) =>
        BasicOf(request) is { } basic ? basic.Id : form["client_id"].ToString() is { Length: > 0 } id ? id : null;

    private static string? SecretOf(HttpRequest request, IFormCollection form) =>
        BasicOf(request) is { } basic ? basic.Secret : form["client_secret"].ToString();

    private static (string Id, string Secret)? BasicOf(HttpRequest request)
    {
        string header = request.Headers.Authorization.ToString();
        if (!header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return null;
        string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())).Split(':', 2);
        return pair.Length == 2 ? (Uri.UnescapeDataString(pair[0]), Uri.UnescapeDataString(pair[1])) : null;
    }

    private static string Random() => WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(24));

    private static string Letters(int count) => RandomNumberGenerator.GetString("BCDFGHJKLMNPQRSTVWXZ", count);

    private static string Html(string? text) => HtmlEncoder.Default.Encode(text ?? string.Empty);

    private static IResult Page(string title, string body) => Results.Content(
        $"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html; charset=utf-8");
}
