namespace Jalronor.Sdk.Desktop.Connections.Tls;

/// <summary>How a connection's TLS is trusted and which client identity it shows.</summary>
public sealed record ConnectionTls
{
    /// <summary>The system's authorities, no files and no client identity.</summary>
    public static ConnectionTls OfTheSystem { get; } = new();

    /// <summary>The authority files trusted; the first is the one edited.</summary>
    public IReadOnlyList<string> CaFiles { get; init; } = [];

    /// <summary>Whether only the files' authorities are trusted, not the system's.</summary>
    public bool OnlyCustomAuthorities { get; init; }

    public ClientIdentity ClientIdentity { get; init; } = new();

    /// <summary>The fields this TLS would be refused for, with <paramref name="password"/> as the identity's password.</summary>
    public IReadOnlyList<TlsRefusal> RefusalsWith(string? password)
    {
        List<TlsRefusal> refused = [];
        if (OnlyCustomAuthorities && (CaFiles.Count == 0 || string.IsNullOrWhiteSpace(CaFiles[0])))
            refused.Add(new(TlsField.CaFile, TlsRefusalReason.CaFileRequired));
        if (ClientIdentity.Kind == ClientIdentityKind.Pem && string.IsNullOrWhiteSpace(ClientIdentity.CertificateFile))
            refused.Add(new(TlsField.Certificate, TlsRefusalReason.CertificateFileRequired));
        if (ClientIdentity.Kind == ClientIdentityKind.Pkcs12 && string.IsNullOrWhiteSpace(ClientIdentity.KeystoreFile))
            refused.Add(new(TlsField.Keystore, TlsRefusalReason.KeystoreFileRequired));
        if (ClientIdentity.Kind != ClientIdentityKind.None && ClientIdentity.HasPassword && string.IsNullOrEmpty(password))
            refused.Add(new(TlsField.Password, TlsRefusalReason.PasswordRequired));
        return refused;
    }
}

/// <summary>The certificate a connection shows the server; its password is kept apart.</summary>
public sealed record ClientIdentity
{
    public ClientIdentityKind Kind { get; init; }
    public string? CertificateFile { get; init; }

    /// <summary>The key's own file; without one the certificate file carries the key.</summary>
    public string? KeyFile { get; init; }

    public string? KeystoreFile { get; init; }
    public bool HasPassword { get; init; }
}

public enum ClientIdentityKind
{
    None,
    Pem,
    Pkcs12,
}

public enum TlsField
{
    CaFile,
    Certificate,
    Key,
    Keystore,
    Password,
}

public sealed record TlsRefusal(TlsField Field, TlsRefusalReason Reason);

public enum TlsRefusalReason
{
    CaFileRequired,
    CertificateFileRequired,
    KeystoreFileRequired,
    PasswordRequired,
}

/// <summary>Why reading a TLS file back failed, and for which field.</summary>
public sealed record TlsReadingRefusal(TlsField Field, TlsMaterialRefusal Refusal);

public enum TlsMaterialRefusal
{
    Missing,
    Unreadable,
    NotCertificate,
    PasswordRefused,
    KeyDoesNotMatch,
    KeyNotEncrypted,
}

/// <summary>What a TLS file held, or why it could not be read.</summary>
public sealed record TlsMaterialReading<T>
{
    /// <summary>Null when refused.</summary>
    public T? Content { get; init; }

    public TlsReadingRefusal? Refusal { get; init; }

    public static TlsMaterialReading<T> Refused(TlsField field, TlsMaterialRefusal refusal) =>
        new() { Refusal = new(field, refusal) };
}

/// <summary>One trusted authority read from a file.</summary>
public sealed record TlsAuthority(string Subject, DateTimeOffset NotBefore, DateTimeOffset NotAfter);
