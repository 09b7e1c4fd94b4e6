/*
 * Checks the TLS files chosen for a connection by loading them with the platform's X.509 and key
 * classes. Each handler answers with the files' content or with the first reason they can't be
 * used, given as a field and a refusal. The authorities handler goes through the files in order
 * and stops at the first one that is missing, unreadable or holds no certificate, so a list comes
 * back only when every file passes. The identity handler either loads a PKCS#12 keystore with its
 * password or pairs a PEM certificate with a PEM key, and answers with the certificate's subject.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>Reads the authorities of PEM bundles or DER files.</summary>
public sealed record ReadTrustedCertificateAuthorities(IReadOnlyList<string> Files)
    : IQuery<TlsMaterialReading<IReadOnlyList<TlsAuthority>>>;

/// <summary>Reads a client identity back with its password; the content is the certificate's subject.</summary>
public sealed record ReadClientIdentity(ClientIdentity Identity, string? Password) : IQuery<TlsMaterialReading<string>>;

/// <summary>
/// An empty file list passes, with an empty list of authorities.
/// </summary>
public sealed class ReadTrustedCertificateAuthoritiesHandler
    : IQueryHandler<ReadTrustedCertificateAuthorities, TlsMaterialReading<IReadOnlyList<TlsAuthority>>>
{
    public async Task<TlsMaterialReading<IReadOnlyList<TlsAuthority>>> HandleAsync(
        ReadTrustedCertificateAuthorities query, CancellationToken cancellationToken)
    {
        List<TlsAuthority> authorities = [];
        foreach (string file in query.Files)
        {
            // A missing file refuses the whole query, and the authorities gathered from earlier
            // files are dropped.
            if (!File.Exists(file))
                return TlsMaterialReading<IReadOnlyList<TlsAuthority>>.Refused(TlsField.CaFile, TlsMaterialRefusal.Missing);
            X509Certificate2Collection read = [];
            try
            {
                byte[] bytes = await File.ReadAllBytesAsync(file, cancellationToken);
                // The bytes are read once and also decoded as text, so one read serves both
                // formats: text holding a PEM header is imported as PEM, which may hold several
                // certificates, and anything else is loaded as a single DER certificate.
                string text = System.Text.Encoding.UTF8.GetString(bytes);
                if (text.Contains("-----BEGIN", StringComparison.Ordinal))
                    read.ImportFromPem(text);
                else
                    read.Add(X509CertificateLoader.LoadCertificate(bytes));
            }
            catch (Exception e) when (e is CryptographicException or IOException or UnauthorizedAccessException)
            {
                return TlsMaterialReading<IReadOnlyList<TlsAuthority>>.Refused(TlsField.CaFile, TlsMaterialRefusal.Unreadable);
            }

            // A PEM file whose sections hold no certificate imports nothing and is refused here.
            if (read.Count == 0)
                return TlsMaterialReading<IReadOnlyList<TlsAuthority>>.Refused(TlsField.CaFile, TlsMaterialRefusal.NotCertificate);
            foreach (X509Certificate2 certificate in read)
            {
                // Validity times are turned to UTC so they compare alike whatever the machine's
                // zone, and the certificate is disposed once its three fields are copied.
                authorities.Add(new(certificate.Subject, certificate.NotBefore.ToUniversalTime(), certificate.NotAfter.ToUniversalTime()));
                certificate.Dispose();
            }
        }

        return new() { Content = authorities };
    }
}

public sealed class ReadClientIdentityHandler : IQueryHandler<ReadClientIdentity, TlsMaterialReading<string>>
{
    public async Task<TlsMaterialReading<string>> HandleAsync(ReadClientIdentity query, CancellationToken cancellationToken)
    {
        ClientIdentity identity = query.Identity;
        // An empty password counts as none, which matters below, where a password given for an
        // unencrypted PEM key is refused.
        string? password = string.IsNullOrEmpty(query.Password) ? null : query.Password;
        if (identity.Kind == ClientIdentityKind.Pkcs12)
        {
            if (!File.Exists(identity.KeystoreFile))
                return TlsMaterialReading<string>.Refused(TlsField.Keystore, TlsMaterialRefusal.Missing);
            try
            {
                using X509Certificate2 kept = X509CertificateLoader.LoadPkcs12FromFile(identity.KeystoreFile, password);
                return new() { Content = kept.Subject };
            }
            catch (CryptographicException)
            {
                // Any cryptographic failure while loading the keystore, whatever its cause, is
                // reported against the password field.
                return TlsMaterialReading<string>.Refused(TlsField.Password, TlsMaterialRefusal.PasswordRefused);
            }
        }

        // Kinds other than PKCS#12 and PEM read no file, and pass with an empty subject.
        if (identity.Kind != ClientIdentityKind.Pem)
            return new() { Content = string.Empty };
        if (!File.Exists(identity.CertificateFile))
            return TlsMaterialReading<string>.Refused(TlsField.Certificate, TlsMaterialRefusal.Missing);
        // With no key file of its own, the key is looked for in the certificate file, and faults
        // in the key are then reported against the certificate field.
        bool ownKey = !string.IsNullOrWhiteSpace(identity.KeyFile);
        TlsField keyField = ownKey ? TlsField.Key : TlsField.Certificate;
        if (ownKey && !File.Exists(identity.KeyFile))
            return TlsMaterialReading<string>.Refused(TlsField.Key, TlsMaterialRefusal.Missing);

        X509Certificate2 certificate;
        string keyText;
        try
        {
            string certificateText = await File.ReadAllTextAsync(identity.CertificateFile, cancellationToken);
            keyText = ownKey ? await File.ReadAllTextAsync(identity.KeyFile!, cancellationToken) : certificateText;
            // Text with no certificate section label is refused as not a certificate before the
            // parser sees it.
            if (!certificateText.Contains("CERTIFICATE-----", StringComparison.Ordinal))
                return TlsMaterialReading<string>.Refused(TlsField.Certificate, TlsMaterialRefusal.NotCertificate);
            certificate = X509Certificate2.CreateFromPem(certificateText);
        }
        catch (Exception e) when (e is CryptographicException or IOException or UnauthorizedAccessException)
        {
            return TlsMaterialReading<string>.Refused(TlsField.Certificate, TlsMaterialRefusal.Unreadable);
        }

        // Every return below passes through this block, so the certificate is disposed on each of
        // them.
        using (certificate)
        {
            // Whether the key is encrypted is judged by its PEM label, and the password must agree
            // with that. A password given with a plain key is refused as KeyNotEncrypted, and an
            // encrypted key given with no password is refused as PasswordRefused.
            bool encrypted = keyText.Contains("ENCRYPTED PRIVATE KEY", StringComparison.Ordinal);
            if (!encrypted && password is not null)
                return TlsMaterialReading<string>.Refused(TlsField.Password, TlsMaterialRefusal.KeyNotEncrypted);
            if (encrypted && password is null)
                return TlsMaterialReading<string>.Refused(TlsField.Password, TlsMaterialRefusal.PasswordRefused);
            using AsymmetricAlgorithm? key = certificate.GetKeyAlgorithm() switch
            {
                "1.2.840.10045.2.1" => ECDsa.Create(),
                _ => RSA.Create(),
            };
            // The key object follows the certificate's public key algorithm: the one identifier in
            // the switch gives ECDsa, and every other certificate is treated as RSA.
            try
            {
                if (encrypted)
                    key.ImportFromEncryptedPem(keyText, password);
                else
                    key.ImportFromPem(keyText);
            }
            catch (CryptographicException)
            {
                // A cryptographic failure of an encrypted key is laid on the password, while that
                // of a plain key is laid on the field the key came from.
                return TlsMaterialReading<string>.Refused(encrypted ? TlsField.Password : keyField,
                    encrypted ? TlsMaterialRefusal.PasswordRefused : TlsMaterialRefusal.Unreadable);
            }
            catch (ArgumentException)
            {
                // ArgumentException means the text held no key the import accepts, so it counts as
                // unreadable rather than as a password matter.
                return TlsMaterialReading<string>.Refused(keyField, TlsMaterialRefusal.Unreadable);
            }

            // Pairing fails when the key isn't the certificate's own and is then reported as
            // KeyDoesNotMatch; on success the subject is the certificate's.
            try
            {
                using X509Certificate2 paired = key is ECDsa ec ? certificate.CopyWithPrivateKey(ec) : certificate.CopyWithPrivateKey((RSA)key);
                return new() { Content = paired.Subject };
            }
            catch (Exception e) when (e is ArgumentException or CryptographicException)
            {
                return TlsMaterialReading<string>.Refused(keyField, TlsMaterialRefusal.KeyDoesNotMatch);
            }
        }
    }
}
