/*
 * Checks the SDK rules the connection field groups rest on, with no rendering. The rules are OAuth
 * client validation through OAuthClientSettings.TryCreate, plus the reading of TLS authority files
 * and client identities by their handlers. Tests make real certificates and keys with
 * System.Security.Cryptography, write them into a temporary folder and call the handlers directly
 * with no cancellation. Refusals are compared as whole sequences, so both their order and their
 * number are part of what is checked.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.OAuth.Settings;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

/// <summary>The rules the field groups rest on: the OAuth client's checks and the reading of TLS files.</summary>
public sealed class ConnectionRulesTests : IDisposable
{
    /// <summary>
    /// xUnit builds one instance per test, so each test gets its own folder; Dispose removes it
    /// with its files.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("jalronor-rules-").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private static IReadOnlyList<OAuthFieldRefusal> RefusalsOf(OAuthClientSettings settings)
    {
        // The success flag and the created settings are ignored. Only the refusal list is
        // returned.
        OAuthClientSettings.TryCreate(settings, out _, out var refused);
        return refused;
    }

    [Fact]
    public void An_oauth_client_needs_the_endpoints_of_its_flow_on_https_or_on_this_machine()
    {
        // With discovery off, each flow needs its own endpoints. The same client, lacking every
        // endpoint, is therefore refused differently for each flow.
        OAuthClientSettings written = new() { UsesDiscovery = false, ClientId = "app" };
        Assert.Equal([OAuthField.AuthorizationEndpoint, OAuthField.TokenEndpoint],
            RefusalsOf(written with { Flow = OAuthFlow.AuthorizationCode }).Select(r => r.Field));
        Assert.Equal([OAuthField.AuthorizationEndpoint], RefusalsOf(written with { Flow = OAuthFlow.Implicit }).Select(r => r.Field));
        Assert.Equal([OAuthField.TokenEndpoint, OAuthField.DeviceAuthorizationEndpoint],
            RefusalsOf(written with { Flow = OAuthFlow.DeviceCode }).Select(r => r.Field));
        // The password flow with its token endpoint given is refused only for the missing
        // username, as Required.
        Assert.Equal([new OAuthFieldRefusal(OAuthField.Username, OAuthFieldRefusalReason.Required)],
            RefusalsOf(written with { Flow = OAuthFlow.Password, TokenEndpoint = "https://id.example.org/token" }));

        // An issuer that is not an absolute http address is refused. Plain http to a remote host
        // is refused for not being on the allow list.
        Assert.Equal(OAuthFieldRefusalReason.NotAnAbsoluteHttpAddress,
            RefusalsOf(new() { Issuer = "ftp://id.example.org", ClientId = "app" }).Single().Reason);
        Assert.Equal(OAuthFieldRefusalReason.UnsecuredAddressNotOnAllowList,
            RefusalsOf(new() { Issuer = "http://id.example.org", ClientId = "app" }).Single().Reason);
        // Values are trimmed, a loopback http issuer is accepted, and a blank scope comes back
        // null.
        Assert.True(OAuthClientSettings.TryCreate(new() { Issuer = " http://127.0.0.1:5091 ", ClientId = " app ", Scope = " " }, out var client, out _));
        Assert.Equal((new Uri("http://127.0.0.1:5091"), "app", null), (client.Issuer, client.ClientId, client.Scope));
    }

    [Fact]
    public async Task Authorities_are_read_from_pem_and_der_and_a_file_that_holds_none_is_refused()
    {
        using RSA key = RSA.Create(2048);
        using X509Certificate2 root = new CertificateRequest("CN=Root", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // A DER file plus a PEM bundle holding the root twice give three authorities, all CN=Root.
        File.WriteAllBytes(Path.Combine(_folder, "root.der"), root.Export(X509ContentType.Cert));
        File.WriteAllText(Path.Combine(_folder, "bundle.pem"), root.ExportCertificatePem() + "\n" + root.ExportCertificatePem());
        File.WriteAllText(Path.Combine(_folder, "key.pem"), key.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(Path.Combine(_folder, "notes.txt"), "not a certificate");
        ReadTrustedCertificateAuthoritiesHandler reader = new();
        async Task<TlsMaterialReading<IReadOnlyList<TlsAuthority>>> Read(params string[] names) =>
            await reader.HandleAsync(new([.. names.Select(name => Path.Combine(_folder, name))]), CancellationToken.None);

        Assert.Equal(["CN=Root", "CN=Root", "CN=Root"], (await Read("root.der", "bundle.pem")).Content!.Select(a => a.Subject));
        // A PEM private key can be read but holds no certificate, so it gets NotCertificate. Plain
        // text gets Unreadable instead.
        Assert.Equal(TlsMaterialRefusal.NotCertificate, (await Read("key.pem")).Refusal!.Refusal);
        Assert.Equal(TlsMaterialRefusal.Unreadable, (await Read("notes.txt")).Refusal!.Refusal);
        // A missing second file refuses the whole reading, even though the first file is good.
        Assert.Equal(TlsMaterialRefusal.Missing, (await Read("root.der", "gone.pem")).Refusal!.Refusal);
    }

    [Fact]
    public async Task A_client_identity_is_read_with_its_password_and_refused_for_a_wrong_or_needless_one()
    {
        using RSA key = RSA.Create(2048);
        using X509Certificate2 client = new CertificateRequest("CN=Client", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // The same key is written plain, encrypted with a password and inside a PKCS#12 store, so
        // the cases differ only in how the key is locked.
        string certificate = Path.Combine(_folder, "client.pem"), plain = Path.Combine(_folder, "plain.key"),
            locked = Path.Combine(_folder, "locked.key"), keystore = Path.Combine(_folder, "client.p12");
        File.WriteAllText(certificate, client.ExportCertificatePem());
        File.WriteAllText(plain, key.ExportPkcs8PrivateKeyPem());
        File.WriteAllText(locked, key.ExportEncryptedPkcs8PrivateKeyPem("right",
            new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000)));
        File.WriteAllBytes(keystore, client.Export(X509ContentType.Pkcs12, "right"));
        ReadClientIdentityHandler reader = new();
        async Task<TlsMaterialReading<string>> Read(ClientIdentity identity, string? password) =>
            await reader.HandleAsync(new(identity, password), CancellationToken.None);
        ClientIdentity pem = new() { Kind = ClientIdentityKind.Pem, CertificateFile = certificate };

        // A successful reading gives the certificate's subject as its content.
        Assert.Equal("CN=Client", (await Read(pem with { KeyFile = plain }, null)).Content);
        Assert.Equal("CN=Client", (await Read(pem with { KeyFile = locked }, "right")).Content);
        // A wrong or absent password for the encrypted key is refused on the Password field. A
        // password given for a plain key is refused too, as KeyNotEncrypted.
        Assert.Equal(new TlsReadingRefusal(TlsField.Password, TlsMaterialRefusal.PasswordRefused), (await Read(pem with { KeyFile = locked }, "wrong")).Refusal);
        Assert.Equal(new TlsReadingRefusal(TlsField.Password, TlsMaterialRefusal.PasswordRefused), (await Read(pem with { KeyFile = locked }, null)).Refusal);
        Assert.Equal(new TlsReadingRefusal(TlsField.Password, TlsMaterialRefusal.KeyNotEncrypted), (await Read(pem with { KeyFile = plain }, "right")).Refusal);
        // A key file that does not exist is refused on the Key field as Missing, not as a password
        // refusal.
        Assert.Equal(new TlsReadingRefusal(TlsField.Key, TlsMaterialRefusal.Missing), (await Read(pem with { KeyFile = locked + ".gone" }, null)).Refusal);

        // For PKCS#12 the password opens the whole store; here only the refusal's reason is
        // compared.
        ClientIdentity pkcs12 = new() { Kind = ClientIdentityKind.Pkcs12, KeystoreFile = keystore, HasPassword = true };
        Assert.Equal("CN=Client", (await Read(pkcs12, "right")).Content);
        Assert.Equal(TlsMaterialRefusal.PasswordRefused, (await Read(pkcs12, "wrong")).Refusal!.Refusal);
    }
}
