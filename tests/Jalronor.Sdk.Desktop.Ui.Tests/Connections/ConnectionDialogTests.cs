/*
 * Drives the example's connection dialog and its ConnectionActions host through bUnit. The cases
 * are: saving with refused fields, a TLS key that belongs to another certificate, a test run with
 * browser sign-in chosen, and saving new connections into folders. Each step runs inside
 * InvokeAsync on the renderer, because the dialog draws again by itself; the Click and Fill
 * helpers wrap a single find-and-act in one such call. Where a test checks what was stored, it
 * queries GetProjectList through the dispatcher rather than reading markup.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Example.Components.Connections;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

/// <summary>The example's new-connection dialog, as the welcome page opens it.</summary>
public sealed class ConnectionDialogTests : ExampleContext
{
    [Fact]
    public async Task Saving_goes_to_the_tab_of_the_first_refused_field_and_saves_once_every_field_is_accepted()
    {
        (string Name, string? Folder)? saved = null;
        // OnSave hands back the saved name and folder. saved stays null until a save passes every
        // field check.
        var dialog = Render<ConnectionDialog>(ps => ps.Add(p => p.OnSave, connection => saved = connection));
        // The dialog draws again on its own (its size is read), so each step finds and acts at once.
        Task Act(Action act) => dialog.InvokeAsync(act);
        // Tabs are matched by their data-tab key. Single fails the test if the key names no tab or
        // more than one.
        Task Tab(string key) => Act(() => dialog.FindAll("[role=tab]").Single(tab => tab.GetAttribute("data-tab") == key).Click());

        await Act(() => dialog.Find("[data-action=save]").Click());
        // The text field draws its error two levels above the input, which is why the lookup
        // climbs two parents.
        Assert.Equal("Enter a name.", dialog.Find("[data-field=name]").ParentElement!.ParentElement!.QuerySelector(".text-field-error")!.TextContent);

        await Act(() => dialog.Find("#connection-name").Input("Reports"));
        await Tab("ssh");
        await Act(() => dialog.Find("#ssh-tunnel [data-value=ssh]").Click());
        await Tab("credentials");
        await Act(() => dialog.Find("#user-user").Input("ada"));
        await Act(() => dialog.Find("#user-password").Input("secret"));
        await Act(() => dialog.Find("[data-action=save]").Click());
        // With SSH on but no host, Save switches to the ssh tab even though credentials was open.
        // The ssh tab holds the first refused field.
        Assert.Equal("true", dialog.Find("[data-tab=ssh]").GetAttribute("aria-selected"));
        Assert.Equal("SshTunnelFields_HostRequired", dialog.Find("#ssh-host").GetAttribute("data-refusal"));

        // Turning the tunnel off drops the host refusal, so Save passes. No folder was entered, so
        // the folder comes back null.
        await Act(() => dialog.Find("#ssh-tunnel [data-value=none]").Click());
        await Act(() => dialog.Find("[data-action=save]").Click());
        Assert.Equal(("Reports", null), saved);
    }

    [Fact]
    public async Task A_key_of_another_certificate_is_bannered_as_refused_and_edit_goes_back_to_it()
    {
        using ECDsa key = ECDsa.Create(), other = ECDsa.Create();
        using X509Certificate2 client = new CertificateRequest("CN=Client", key, HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // The certificate and the key file come from two different ECDsa keys, so they cannot be
        // paired.
        File.WriteAllText(Path.Combine(DataFolder, "client.pem"), client.ExportCertificatePem());
        File.WriteAllText(Path.Combine(DataFolder, "other.key"), other.ExportPkcs8PrivateKeyPem());
        var dialog = Render<ConnectionDialog>();
        await Fill(dialog, "#connection-name", "Reports");
        await Click(dialog, "[data-tab=credentials]");
        await Fill(dialog, "#user-user", "ada", "#user-password", "secret");
        await Click(dialog, "[data-tab=tls]");
        // Choosing Pem shows the certificate and key path fields that Fill types into next.
        await dialog.InvokeAsync(() => dialog.Find("#tls-identity").Change("Pem"));
        await Fill(dialog, "#tls-certificate", Path.Combine(DataFolder, "client.pem"), "#tls-key", Path.Combine(DataFolder, "other.key"));

        await Click(dialog, "[data-action=test]");
        // The mismatch is reported by the test run as the certificate-refused banner, not by the
        // field checks. The wait lets the run finish.
        dialog.WaitForAssertion(() => Assert.Equal("ConnectionRefusalBanner_CertificateRefused",
            dialog.Find(".connection-refusal").GetAttribute("data-message")), TimeSpan.FromSeconds(5));
        // Leaving for the general tab first shows that the banner's Edit returns to the TLS tab
        // from elsewhere.
        await Click(dialog, "[data-tab=general]");
        await Click(dialog, ".connection-refusal [data-action=edit]");
        Assert.Equal("true", dialog.Find("[data-tab=tls]").GetAttribute("aria-selected"));
    }

    [Fact]
    public async Task Testing_with_a_browser_sign_in_chosen_shows_no_browser_wait()
    {
        // The certificate file cannot be read, so the test ends in a refusal rather than in a
        // browser sign-in.
        File.WriteAllText(Path.Combine(DataFolder, "client.pem"), "not a certificate");
        var dialog = Render<ConnectionDialog>();
        // The certificate is read in the background, so the dialog draws the test under way.
        bool waited = false;
        // Records whether the wait markup appeared in any render at all. A single check after the
        // run would miss a wait that came and went.
        dialog.OnMarkupUpdated += (_, _) => waited |= dialog.FindAll(".connection-test-wait").Count > 0;
        await Fill(dialog, "#connection-name", "Reports");
        await dialog.InvokeAsync(() => dialog.Find("#connection-sign").Change("OAuth"));
        await Click(dialog, "[data-tab=credentials]");
        await dialog.InvokeAsync(() => dialog.Find("#oauth-flow").Change("AuthorizationCode"));
        await Fill(dialog, "#oauth-issuer", "https://id.example.org");
        await Click(dialog, "[data-tab=tls]");
        await dialog.InvokeAsync(() => dialog.Find("#tls-identity").Change("Pem"));
        await Fill(dialog, "#tls-certificate", Path.Combine(DataFolder, "client.pem"));

        await Click(dialog, "[data-action=test]");
        dialog.WaitForElement(".connection-refusal", TimeSpan.FromSeconds(5));
        // Authorization-code sign-in was chosen, yet no browser wait may show during the test.
        Assert.False(waited);
    }

    [Fact]
    public async Task A_folder_that_exists_takes_a_new_connection_and_one_the_store_refuses_is_named_on_its_field()
    {
        var actions = Render<ConnectionActions>();
        async Task SaveAsync(string name, string folder)
        {
            // New opens a fresh dialog each time, so each save starts from empty fields.
            await actions.InvokeAsync(actions.Instance.New);
            await Fill(actions, "#connection-name", name, "#connection-folder", folder);
            await Click(actions, "[data-tab=credentials]");
            await Fill(actions, "#user-user", "ada", "#user-password", "secret");
            await Click(actions, "[data-action=save]");
        }

        foreach (string name in new[] { "Reports", "Billing" })
        {
            await SaveAsync(name, "Team");
            // A dialog that saved closes, leaving no role=dialog element. Both saves name the
            // folder Team.
            actions.WaitForAssertion(() => Assert.Empty(actions.FindAll("[role=dialog]")));
        }

        // The store refuses a folder name with a slash. The dialog stays open and the message
        // lands on the folder field.
        await SaveAsync("Ledger", "a/b");
        actions.WaitForAssertion(() => Assert.Equal("A folder's name can't contain a slash.",
            actions.Find("#connection-folder").ParentElement!.ParentElement!.QuerySelector(".text-field-error")!.TextContent));
        ProjectListLines lines = await Services.GetRequiredService<IDispatcher>().QueryAsync(new GetProjectList());
        // Two saves into Team give one folder line, so the second save reuses the folder. The
        // refused Ledger project is not in the list.
        Assert.Equal(["Team"], lines.All.Where(line => line.Folder is not null).Select(line => line.Folder!.Name));
        Assert.Equal(["Reports", "Billing"], lines.All.Where(line => line.Project is not null).Select(line => line.Project!.Name));
        Assert.All(lines.All.Where(line => line.Project is not null), line => Assert.Equal("Team", line.Project!.Folder));
    }

    private static Task Click<T>(IRenderedComponent<T> shown, string selector) where T : IComponent =>
        shown.InvokeAsync(() => shown.Find(selector).Click());

    /// <summary>Types each value into the field its selector finds, on the renderer's own turn.</summary>
    private static async Task Fill<T>(IRenderedComponent<T> shown, params string[] fieldsAndValues) where T : IComponent
    {
        // Arguments alternate selector then value, so the array must hold whole pairs and the loop
        // steps by two.
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
            await shown.InvokeAsync(() => shown.Find(fieldsAndValues[i]).Input(fieldsAndValues[i + 1]));
    }
}
