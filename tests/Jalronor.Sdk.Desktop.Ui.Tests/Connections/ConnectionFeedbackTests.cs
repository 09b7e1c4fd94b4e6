/*
 * Renders three connection feedback components on their own: the SSH host-key question, the
 * connection test status and the refusal banner. Each test renders once, then calls Render again
 * with changed parameters to step through the component's states. Callbacks are counted to show
 * that each button fires its handler once. Where a component exposes data-message, the assertions
 * read that resource key rather than the worded text.
 */
using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Ui.Components.Connections;
using Jalronor.Sdk.Desktop.Ui.Components.OAuth;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

public sealed class ConnectionFeedbackTests : ExampleContext
{
    [Fact]
    public void The_host_key_question_asks_about_an_unknown_host_and_warns_of_a_changed_key()
    {
        int trusted = 0, cancelled = 0;
        // With no Changed parameter, the question treats the host as unknown and shows the new
        // fingerprint.
        var question = Render<SshHostKeyQuestion>(ps => ps.Add(p => p.Host, "bastion").Add(p => p.Fingerprint, "SHA256:new")
            .Add(p => p.OnTrust, () => trusted++).Add(p => p.OnCancel, () => cancelled++));
        Assert.Equal("SshHostKeyQuestion_UnknownText", question.Find(".ssh-host-key-question").GetAttribute("data-message"));
        Assert.Contains("SHA256:new", question.Find(".alert-text").TextContent);
        question.Find("[data-action=trust]").Click();

        // Parameters left out of a re-render keep their values. Host and the new fingerprint stay,
        // while Changed and the kept fingerprint switch the question to the changed-key warning.
        question.Render(ps => ps.Add(p => p.Changed, true).Add(p => p.KeptFingerprint, "SHA256:old"));
        Assert.Equal("changed", question.Find(".ssh-host-key-question").GetAttribute("data-state"));
        Assert.Contains("SHA256:old", question.Find(".alert-text").TextContent);
        question.Find("[data-action=cancel]").Click();
        Assert.Equal((1, 1), (trusted, cancelled));
    }

    [Fact]
    public void The_test_status_shows_the_spinner_the_browser_wait_with_its_cancel_and_the_reached_line()
    {
        int cancelled = 0;
        // Testing alone shows one Loader and no browser wait.
        var status = Render<ConnectionTestStatus>(ps => ps.Add(p => p.Testing, true));
        Assert.Empty(status.FindAll(".browser-sign-in-wait"));
        Assert.Single(status.FindComponents<Jalronor.Sdk.Ui.Primitives.Feedback.Loader>());

        // InBrowser adds a browser wait that names the provider and has its own cancel button.
        status.Render(ps => ps.Add(p => p.InBrowser, true).Add(p => p.Provider, "Example ID").Add(p => p.OnCancel, () => cancelled++));
        Assert.Equal("Waiting for the sign-in with Example ID in the browser…", status.Find(".browser-sign-in-wait-text").TextContent);
        status.Find("[data-action=cancel-sign-in]").Click();
        Assert.Equal(1, cancelled);

        // Once testing stops, the reached line takes over. No BrowserSignInWait is left, even
        // though InBrowser is still set.
        status.Render(ps => ps.Add(p => p.Testing, false).Add(p => p.Reached, "Tried: the SSH host bastion."));
        Assert.Equal("Tried: the SSH host bastion.", status.Find(".connection-test-result").TextContent.Trim());
        Assert.Empty(status.FindComponents<BrowserSignInWait>());
    }

    [Fact]
    public void The_refusal_banner_words_the_reason_its_detail_missing_secrets_and_codes_of_the_caller()
    {
        // A Detail turns the forwarding message into its "to" variant. With no OnRetry there is no
        // retry button.
        var banner = Render<ConnectionRefusalBanner>(ps => ps
            .Add(p => p.Refusal, new ConnectionRefusal { Reason = ConnectionRefusalReason.SshForwardingDenied, Detail = "db:5432" }));
        Assert.Equal("ConnectionRefusalBanner_SshForwardingDeniedTo", banner.Find(".connection-refusal").GetAttribute("data-message"));
        Assert.Contains("to db:5432", banner.Markup);
        Assert.Empty(banner.FindAll("[data-action=retry]"));

        int retried = 0;
        // Missing secret ids are worded through SecretName and joined in order. The retry button
        // appears once OnRetry is given.
        banner.Render(ps => ps
            .Add(p => p.Refusal, new ConnectionRefusal { Reason = ConnectionRefusalReason.SecretsMissing, Host = "db", MissingSecrets = ["pw", "key"] })
            .Add(p => p.SecretName, id => id == "pw" ? "Password" : "Key passphrase")
            .Add(p => p.OnRetry, () => retried++));
        Assert.Contains("Missing: Password, Key passphrase", banner.Markup);
        banner.Find("[data-action=retry]").Click();
        Assert.Equal(1, retried);

        // For the Other reason, the caller's OtherText words the code and data-message carries no
        // key.
        banner.Render(ps => ps.Add(p => p.Refusal, new ConnectionRefusal { Reason = ConnectionRefusalReason.Other, Code = "quota" })
            .Add(p => p.OtherText, code => code == "quota" ? "The quota is spent." : null));
        Assert.Null(banner.Find(".connection-refusal").GetAttribute("data-message"));
        Assert.Contains("The quota is spent.", banner.Markup);
    }
}
