/*
 * Renders the OAuth settings fields and the token state component against an OAuth provider that
 * is started on the loopback address before each test and stopped after it, and drives them as a
 * person would. xUnit builds a new instance and calls InitializeAsync for every test, so the
 * Issuer each test reads belongs to that test's own provider. SettingsOf aims client settings at
 * that issuer. The first test covers endpoint discovery and the refusals shown beside each field.
 * The second walks the device-code flow and approves the shown user code by posting to the
 * provider. The third follows the authorization-code flow by replaying the sign-in page that the
 * recorded browser was asked to open.
 */
using System.Text.RegularExpressions;
using Jalronor.Sdk.Desktop.OAuth.Settings;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.Ui.Components.OAuth;
using Jalronor.Sdk.Stubs.Browser;
using Jalronor.Sdk.Stubs.OAuth;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

/// <summary>The OAuth fields and the token state against the stand-in provider on this machine.</summary>
public sealed partial class OAuthTests : ExampleContext, IAsyncLifetime
{
    /// <summary>
    /// Bounds every wait that needs a round trip to the provider; the few waits without it use the
    /// library's default timeout.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);
    /// <summary>
    /// Assigned in InitializeAsync, which runs before each test, so a test never reads it while it
    /// is still null.
    /// </summary>
    private OAuthProviderStandIn _provider = null!;

    /// <summary>
    /// Port 0 lets the provider take a port that is free when it starts, which is why every address
    /// below is built from Issuer rather than written out.
    /// </summary>
    public async Task InitializeAsync() => _provider = await OAuthProviderStandIn.StartAsync("http://127.0.0.1:0");

    /// <summary>
    /// Stops this test's provider once the test is over.
    /// </summary>
    async Task IAsyncLifetime.DisposeAsync() => await _provider.DisposeAsync();

    /// <summary>
    /// Each call gives fresh settings aimed at this test's provider; tests derive variants with
    /// `with`, for example swapping in another issuer, blanking ClientId or adding a Scope.
    /// </summary>
    private OAuthClientSettings SettingsOf(OAuthFlow flow) =>
        new() { Flow = flow, Issuer = _provider.Issuer.AbsoluteUri, ClientId = "example" };

    /// <summary>
    /// Compares the data-message key of the status element, such as OAuthTokenState_None, rather
    /// than its text; if the attribute is missing, the comparison simply fails against null.
    /// </summary>
    private static string StatusOf(IRenderedComponent<OAuthTokenState> state) =>
        state.Find(".oauth-token-state-status").GetAttribute("data-message")!;

    [Fact]
    public void The_fields_discover_the_endpoints_of_the_issuer_and_refuse_an_issuer_on_plain_http_elsewhere()
    {
        // Both flows are offered; the settings start on device code, so a successful discovery
        // should report the device authorization endpoint.
        var fields = Render<OAuthFields>(ps => ps.Add(p => p.Id, "oauth").Add(p => p.Settings, SettingsOf(OAuthFlow.DeviceCode))
            .Add(p => p.Flows, [OAuthFlow.DeviceCode, OAuthFlow.AuthorizationCode]));
        // What an issuer typed over finds while it is asked is dropped.
        fields.Find("[data-action=discover]").Click();
        fields.Render(ps => ps.Add(p => p.Settings, SettingsOf(OAuthFlow.DeviceCode) with { Issuer = "https://example.com" }));
        // The busy marker leaving the button shows that the discovery request has settled; only
        // then does the absence of a Found message prove the stale answer was dropped.
        fields.WaitForAssertion(() => Assert.False(fields.Find("[data-action=discover]").HasAttribute("aria-busy")), Patience);
        Assert.Empty(fields.FindAll("[data-message=OAuthFields_Found]"));

        // Back on the provider's own issuer, discovery succeeds, and the Found message contains
        // the /device_authorization address resolved against that issuer.
        fields.Render(ps => ps.Add(p => p.Settings, SettingsOf(OAuthFlow.DeviceCode)));
        fields.Find("[data-action=discover]").Click();
        fields.WaitForAssertion(() => Assert.Contains(new Uri(_provider.Issuer, "/device_authorization").AbsoluteUri,
            fields.Find("[data-message=OAuthFields_Found]").TextContent), Patience);

        // The provider itself is plain http on the loopback address and was accepted above, while
        // plain http on another host is refused at once: the assertion follows the click without
        // any wait, and no Found message is shown.
        fields.Render(ps => ps.Add(p => p.Settings, SettingsOf(OAuthFlow.DeviceCode) with { Issuer = "http://example.com" }));
        fields.Find("[data-action=discover]").Click();
        Assert.Equal("OAuthFields_Refused_NotSecure", fields.Find("#oauth-issuer").GetAttribute("data-refusal"));
        Assert.Empty(fields.FindAll("[data-message=OAuthFields_Found]"));

        // TryCreate hands back its refusals for invalid settings; a blank ClientId and a redirect
        // port of 0 give one each, and these are passed to the fields as Refused.
        OAuthClientSettings.TryCreate(SettingsOf(OAuthFlow.AuthorizationCode) with { ClientId = " ", RedirectPort = 0 }, out _, out var refused);
        fields.Render(ps => ps.Add(p => p.Settings, SettingsOf(OAuthFlow.AuthorizationCode)).Add(p => p.Refused, refused));
        // Each refusal lands on the input it concerns, keyed by the component Id: "oauth" gives
        // #oauth-client-id and #oauth-redirect-port.
        Assert.Equal("OAuthFields_Refused_Required", fields.Find("#oauth-client-id").GetAttribute("data-refusal"));
        Assert.Equal("OAuthFields_Refused_PortOutOfRange", fields.Find("#oauth-redirect-port").GetAttribute("data-refusal"));
    }

    [Fact]
    public async Task The_token_state_obtains_by_device_code_waits_for_the_approval_is_cancelled_and_discards()
    {
        var state = Render<OAuthTokenState>(ps => ps.Add(p => p.Id, "token").Add(p => p.Slot, new OAuthTokenSlot("device"))
            .Add(p => p.Settings, SettingsOf(OAuthFlow.DeviceCode)));
        // A fresh slot starts with no token.
        state.WaitForAssertion(() => Assert.Equal("OAuthTokenState_None", StatusOf(state)));

        state.Find("[data-action=obtain]").Click();
        // While the device-code flow waits, the user code fills the code field and the obtain
        // button is gone, so the flow cannot be started twice.
        state.WaitForAssertion(() => Assert.NotEmpty(state.Find("[data-field=code]").GetAttribute("value")!), Patience);
        // The countdown is minutes, a colon, then exactly two digits of seconds; for example 9:59
        // and 14:05 both match.
        Assert.Matches(@"^\d+:\d\d$", state.Find(".oauth-token-state-countdown").GetAttribute("data-remaining"));
        Assert.Empty(state.FindAll("[data-action=obtain]"));
        // Plays the person on another device: the shown user code is posted with an approve
        // decision to the provider's /device page, after which the flow's polling receives the
        // token.
        using (HttpClient person = new())
            (await person.PostAsync(new Uri(_provider.Issuer, "/device"), new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["user_code"] = state.Find("[data-field=code]").GetAttribute("value")!,
                ["decision"] = "approve",
            }))).EnsureSuccessStatusCode();
        // After approval, the status switches to ValidUntil, and the claims table has a row with
        // client_id and this client's id.
        state.WaitForAssertion(() => Assert.Equal("OAuthTokenState_ValidUntil", StatusOf(state)), Patience);
        Assert.Contains(state.FindAll(".oauth-token-state-claims tr"), row => row.TextContent.Contains("client_id") && row.TextContent.Contains("example"));

        // Discarding drops the token and returns the status to none.
        state.WaitForElement("[data-action=discard]").Click();
        state.WaitForAssertion(() => Assert.Equal("OAuthTokenState_None", StatusOf(state)));

        // A second obtain is cancelled while it waits for the code: the refusal reads Abandoned,
        // and the status is none again, so cancelling leaves no token behind.
        state.Find("[data-action=obtain]").Click();
        state.WaitForAssertion(() => state.Find("[data-field=code]"), Patience);
        state.Find("[data-action=cancel]").Click();
        state.WaitForAssertion(() => Assert.Equal("OAuthTokenState_Abandoned",
            state.Find(".oauth-token-state-refusal").GetAttribute("data-message")), Patience);
        Assert.Equal("OAuthTokenState_None", StatusOf(state));
    }

    [Fact]
    public async Task The_browser_sign_in_waits_for_the_browser_and_keeps_the_token_of_the_code_it_is_sent_back()
    {
        var state = Render<OAuthTokenState>(ps => ps.Add(p => p.Id, "token").Add(p => p.Slot, new OAuthTokenSlot("browser"))
            .Add(p => p.Settings, SettingsOf(OAuthFlow.AuthorizationCode) with { Scope = "reports" }));
        state.Find("[data-action=obtain]").Click();
        // The authorization-code flow shows a waiting-for-browser message until the redirect with
        // the code arrives.
        state.WaitForAssertion(() => state.Find("[data-message=OAuthTokenState_WaitingForBrowser]"), Patience);

        // The person approves in the browser the sign-in page was opened in, which goes back to the loopback redirect.
        RecordingBrowser opened = Services.GetRequiredService<RecordingBrowser>();
        // Polls up to 150 times at 100 ms, about the fifteen seconds of Patience, until the
        // recorded browser has been asked to open a page.
        for (int tries = 0; opened.Opened.Count == 0 && tries < 150; tries++)
            await Task.Delay(100);
        Uri page = opened.Opened[0];
        using HttpClient browser = new();
        // Every hidden input that Hidden matches becomes a form field, with HTML entities in its
        // value decoded, so the values posted are the ones the page carried.
        Dictionary<string, string> form = Hidden().Matches(await browser.GetStringAsync(page))
            .ToDictionary(m => m.Groups[1].Value, m => System.Net.WebUtility.HtmlDecode(m.Groups[2].Value));
        form["decision"] = "approve";
        (await browser.PostAsync(page.GetLeftPart(UriPartial.Path), new FormUrlEncodedContent(form))).EnsureSuccessStatusCode();
        // The token obtained for the returned code carries the requested scope, and no refusal is
        // shown.
        state.WaitForAssertion(() => Assert.Equal("OAuthTokenState_ValidUntil", StatusOf(state)), Patience);
        Assert.Contains(state.FindAll(".oauth-token-state-claims tr"), row => row.TextContent.Contains("reports"));
        Assert.Empty(state.FindAll(".oauth-token-state-refusal"));
    }

    /// <summary>
    /// Captures the name (lower-case letters and underscores) and the value of hidden inputs whose
    /// attributes appear in exactly the order type, name, value; any other order does not match.
    /// </summary>
    [GeneratedRegex("type=\"hidden\" name=\"([a-z_]+)\" value=\"([^\"]*)\"")]
    private static partial Regex Hidden();
}
