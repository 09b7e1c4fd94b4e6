/*
 * Renders each connection field group — user and password, SSH tunnel, Kerberos, AWS credentials
 * and TLS. The refusals come from the settings' RefusalsWith methods and are passed in as Refused.
 * RefusalsOf gathers the data-refusal keys in document order, so each test checks both which
 * refusals a group words and their order. Each test then re-renders with corrected settings until
 * no refusal remains. The AWS and TLS tests write files into their own temporary folders and
 * remove them in finally blocks; the AWS test also clears its environment variables there.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.Ui.Components.Connections;
using Jalronor.Sdk.Desktop.Ui.Components.Credentials;
using Jalronor.Sdk.Tunnels.Ssh;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

/// <summary>Each field group with a good entry, and with each refusal it words, as the SDK's rules give them.</summary>
public sealed class FieldGroupTests : ExampleContext
{
    /// <summary>
    /// A data-refusal attribute with no value counts as an empty string, so such a field still
    /// shows up in the list.
    /// </summary>
    private static string[] RefusalsOf<T>(IRenderedComponent<T> fields) where T : Microsoft.AspNetCore.Components.IComponent =>
        [.. fields.FindAll("[data-refusal]").Select(input => input.GetAttribute("data-refusal") ?? string.Empty)];

    [Fact]
    public void User_and_password_word_a_missing_user_a_long_one_and_a_missing_password()
    {
        var settings = new UserPasswordSettings();
        // Empty settings with a password needed give two refusals, user first.
        var fields = Render<UserPasswordFields>(ps => ps.Add(p => p.Id, "user").Add(p => p.Settings, settings)
            .Add(p => p.Refused, settings.RefusalsWith(passwordNeeded: true)));
        Assert.Equal(["UserPasswordFields_UserRequired", "UserPasswordFields_PasswordRequired"], RefusalsOf(fields));

        // A user of 256 characters is one over the 255 that the error text names.
        settings = new UserPasswordSettings { User = new string('u', 256), HasPassword = true };
        fields.Render(ps => ps.Add(p => p.Settings, settings).Add(p => p.Refused, settings.RefusalsWith(passwordNeeded: true)));
        Assert.Equal(["UserPasswordFields_UserTooLong"], RefusalsOf(fields));
        Assert.Contains("255", fields.Find(".text-field-error").TextContent);

        settings = new UserPasswordSettings { User = "ada", HasPassword = true };
        fields.Render(ps => ps.Add(p => p.Settings, settings).Add(p => p.Refused, settings.RefusalsWith(passwordNeeded: true)));
        Assert.Empty(RefusalsOf(fields));
    }

    [Fact]
    public void The_ssh_tunnel_words_each_refusal_and_clears_the_pinned_key_with_the_host()
    {
        // A blank host, port 0 and an empty user each give a refusal, and the missing password
        // adds a fourth.
        SshTunnelSettings? tunnel = new() { Host = " ", Port = 0, User = "" };
        var fields = Render<SshTunnelFields>(ps => ps.Add(p => p.Id, "ssh").Add(p => p.Tunnel, tunnel)
            .Add(p => p.Refused, tunnel.RefusalsWith(null, null))
            .Add(p => p.TunnelChanged, changed => tunnel = changed));
        Assert.Equal(["SshTunnelFields_HostRequired", "SshTunnelFields_PortOutOfRange", "SshTunnelFields_UserRequired",
            "SshTunnelFields_PasswordRequired"], RefusalsOf(fields));

        // Private-key authentication with a passphrase needs both the key file and the passphrase.
        // The fingerprint set here is checked at the end.
        tunnel = new() { Host = "bastion", User = "ada", Authentication = SshTunnelAuthentication.PrivateKey, KeyHasPassphrase = true, AcceptedFingerprint = "SHA256:x" };
        fields.Render(ps => ps.Add(p => p.Tunnel, tunnel).Add(p => p.Refused, tunnel.RefusalsWith(null, null)));
        Assert.Equal(["SshTunnelFields_KeyFileRequired", "SshTunnelFields_KeyPassphraseRequired"], RefusalsOf(fields));

        tunnel = tunnel with { KeyFile = "/keys/id" };
        // The passphrase goes both to the component and to RefusalsWith, which clears the last
        // refusal.
        fields.Render(ps => ps.Add(p => p.Tunnel, tunnel).Add(p => p.Passphrase, "secret").Add(p => p.Refused, tunnel.RefusalsWith(null, "secret")));
        Assert.Empty(RefusalsOf(fields));
        // Editing the host raises TunnelChanged with the new host and the pinned fingerprint
        // cleared, since the accepted key belonged to the old host.
        fields.Find("#ssh-host").Input("other");
        Assert.Equal(("other", null), (tunnel!.Host, tunnel.AcceptedFingerprint));
    }

    [Fact]
    public void Kerberos_words_an_invalid_principal_a_missing_one_and_one_a_keytab_needs()
    {
        // A principal with nothing after @ is refused as invalid.
        var settings = new KerberosSettings { Principal = "ada@" };
        var fields = Render<KerberosFields>(ps => ps.Add(p => p.Id, "krb").Add(p => p.Settings, settings)
            .Add(p => p.Variants, KerberosVariants.Keytab).Add(p => p.Refused, settings.RefusalsWith(systemLogin: false)));
        Assert.Equal(["KerberosFields_PrincipalInvalid"], RefusalsOf(fields));

        // No principal at all, and a keytab with no principal, are worded with different keys.
        foreach ((KerberosSettings kerberos, string key) in new[]
                 {
                     (new KerberosSettings(), "KerberosFields_PrincipalRequired"),
                     (new KerberosSettings { Keytab = "/etc/app.keytab" }, "KerberosFields_PrincipalRequiredForKeytab"),
                 })
        {
            fields.Render(ps => ps.Add(p => p.Settings, kerberos).Add(p => p.Refused, kerberos.RefusalsWith(systemLogin: false)));
            Assert.Equal([key], RefusalsOf(fields));
        }

        // A principal with an instance and a realm, plus a service name, passes with no refusal.
        settings = new KerberosSettings { Principal = "ada/admin@EXAMPLE.ORG", ServiceName = "postgres" };
        fields.Render(ps => ps.Add(p => p.Settings, settings).Add(p => p.Refused, settings.RefusalsWith(systemLogin: false)));
        Assert.Empty(RefusalsOf(fields));
    }

    [Fact]
    public void Aws_offers_the_profiles_of_both_files_and_words_each_refusal()
    {
        string folder = Directory.CreateTempSubdirectory("jalronor-aws-").FullName;
        // Profiles come from both files: default and work from config, ci from credentials. The
        // sso-session section yields no profile.
        File.WriteAllText(Path.Combine(folder, "config"), "[default]\nregion = eu-west-1\n[profile work]\n[sso-session corp]\n");
        File.WriteAllText(Path.Combine(folder, "credentials"), "[ci]\naws_access_key_id = x\n");
        // These variables point the profile lookup at the files above. They are process-wide, so
        // finally clears them.
        Environment.SetEnvironmentVariable("AWS_CONFIG_FILE", Path.Combine(folder, "config"));
        Environment.SetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE", Path.Combine(folder, "credentials"));
        try
        {
            var settings = new AwsCredentialSettings { Source = AwsCredentialSource.Profile };
            var fields = Render<AwsCredentialFields>(ps => ps.Add(p => p.Id, "aws").Add(p => p.Settings, settings).Add(p => p.RegionAsked, true)
                .Add(p => p.Refused, settings.RefusalsWith(null, regionAsked: true)));
            // The options arrive after rendering, hence the wait, and they are listed in name
            // order.
            fields.WaitForAssertion(() => Assert.Equal(["ci", "default", "work"],
                fields.FindAll("#aws-profile-options option").Select(option => option.GetAttribute("value"))), TimeSpan.FromSeconds(10));
            // The Profile source with no profile chosen, and a region asked but not given, gives
            // both combobox errors.
            Assert.Equal(["Enter or choose a profile.", "Enter or choose a region."], fields.FindAll(".combobox-error").Select(error => error.TextContent));

            // The region "west" is present but is not a region code, so its message differs from
            // the missing-region one.
            settings = new AwsCredentialSettings { Source = AwsCredentialSource.AccessKey, Region = "west" };
            fields.Render(ps => ps.Add(p => p.Settings, settings).Add(p => p.Refused, settings.RefusalsWith(null, regionAsked: true)));
            Assert.Equal(["Enter the access key ID.", "Enter the secret access key."], fields.FindAll(".text-field-error").Select(error => error.TextContent));
            Assert.Equal("This is not a region code, such as eu-west-1.", fields.Find(".combobox-error").TextContent);

            // With the key ID, a valid region and the secret key passed to both the component and
            // RefusalsWith, no error of either kind remains.
            settings = settings with { AccessKeyId = "AKIA", Region = "eu-central-1" };
            fields.Render(ps => ps.Add(p => p.Settings, settings).Add(p => p.SecretKey, "s").Add(p => p.Refused, settings.RefusalsWith("s", regionAsked: true)));
            Assert.Empty(fields.FindAll(".text-field-error, .combobox-error"));
        }
        finally
        {
            // Setting the variables to null removes them, so later code reads the default files.
            Environment.SetEnvironmentVariable("AWS_CONFIG_FILE", null);
            Environment.SetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE", null);
            Directory.Delete(folder, recursive: true);
        }
    }

    [Fact]
    public async Task Tls_lists_the_authorities_of_a_file_and_words_the_refusals_of_its_fields_and_of_the_identity()
    {
        string folder = Directory.CreateTempSubdirectory("jalronor-tls-").FullName;
        using RSA key = RSA.Create(2048);
        using X509Certificate2 authority = new CertificateRequest("CN=Example Root", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        string caFile = Path.Combine(folder, "ca.pem");
        File.WriteAllText(caFile, authority.ExportCertificatePem());
        try
        {
            // OnlyCustomAuthorities with one existing CA file passes. The authority's subject and
            // validity show only after the file is read, hence the wait.
            var tls = new ConnectionTls { CaFiles = [caFile], OnlyCustomAuthorities = true };
            var fields = Render<TlsFields>(ps => ps.Add(p => p.Id, "tls").Add(p => p.Tls, tls).Add(p => p.Refused, tls.RefusalsWith(null)));
            fields.WaitForAssertion(() => Assert.Equal("CN=Example Root", fields.Find(".tls-authority-subject").TextContent), TimeSpan.FromSeconds(10));
            Assert.Equal("TlsFields_AuthorityValidUntil", fields.Find(".tls-authority [data-message]").GetAttribute("data-message"));
            Assert.Empty(RefusalsOf(fields));

            // Each case yields exactly one refusal. The cases are an empty CA path, a PEM identity
            // with no certificate, a PKCS#12 store with a password but none given, and a PKCS#12
            // identity without its store.
            foreach ((ConnectionTls refused, string key2) in new[]
                     {
                         (new ConnectionTls { CaFiles = [""], OnlyCustomAuthorities = true }, "TlsFields_CaFileRequired"),
                         (new ConnectionTls { ClientIdentity = new() { Kind = ClientIdentityKind.Pem } }, "TlsFields_CertificateFileRequired"),
                         (new ConnectionTls { ClientIdentity = new() { Kind = ClientIdentityKind.Pkcs12, KeystoreFile = "k.p12", HasPassword = true } }, "TlsFields_PasswordRequired"),
                         (new ConnectionTls { ClientIdentity = new() { Kind = ClientIdentityKind.Pkcs12 } }, "TlsFields_KeystoreFileRequired"),
                     })
            {
                fields.Render(ps => ps.Add(p => p.Tls, refused).Add(p => p.Refused, refused.RefusalsWith(null)));
                Assert.Equal([key2], RefusalsOf(fields));
            }

            // A certificate read back with another key's file is refused on the key.
            string certificateFile = Path.Combine(folder, "client.pem"), keyFile = Path.Combine(folder, "other.key");
            // The certificate written as the client's is the authority's own, made with key, so
            // the other RSA key cannot match it.
            File.WriteAllText(certificateFile, authority.ExportCertificatePem());
            using (RSA other = RSA.Create(2048))
                File.WriteAllText(keyFile, other.ExportPkcs8PrivateKeyPem());
            var identity = new ClientIdentity { Kind = ClientIdentityKind.Pem, CertificateFile = certificateFile, KeyFile = keyFile };
            // The mismatch only shows when the files are read; RefusalsWith alone raises nothing
            // for this identity.
            var reading = await new ReadClientIdentityHandler().HandleAsync(new ReadClientIdentity(identity, null), CancellationToken.None);
            tls = new ConnectionTls { ClientIdentity = identity };
            // ReadRefused brings the reading's refusal into the group alongside the settings' own
            // refusals.
            fields.Render(ps => ps.Add(p => p.Tls, tls).Add(p => p.Refused, tls.RefusalsWith(null)).Add(p => p.ReadRefused, reading.Refusal));
            Assert.Equal(["TlsFields_KeyDoesNotMatch"], RefusalsOf(fields));
        }
        finally
        {
            // Runs even when an assertion fails, so the folder never outlives the test.
            Directory.Delete(folder, recursive: true);
        }
    }
}
