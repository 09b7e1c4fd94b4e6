namespace Jalronor.Sdk.Desktop.Connections;

/// <summary>Why a connection could not be reached, with what the words about it name.</summary>
public sealed record ConnectionRefusal
{
    public required ConnectionRefusalReason Reason { get; init; }

    /// <summary>A refusal code outside <see cref="ConnectionRefusalReason"/>, worded by the caller.</summary>
    public string? Code { get; init; }

    /// <summary>What the refusing side said; empty when it said nothing.</summary>
    public string Detail { get; init; } = string.Empty;

    public string? Host { get; init; }

    /// <summary>The ids of the secrets no longer stored, for <see cref="ConnectionRefusalReason.SecretsMissing"/>.</summary>
    public IReadOnlyList<string>? MissingSecrets { get; init; }

    /// <summary>The host key offered, for the two host-key reasons.</summary>
    public string? Fingerprint { get; init; }
}

public enum ConnectionRefusalReason
{
    Other,
    ConnectionMissing,
    SecretsMissing,
    Unreachable,
    TimedOut,
    CredentialsRefused,
    Denied,
    TlsFailed,
    TlsFileMissing,
    CertificateRefused,
    KerberosUnavailable,
    KerberosRefused,
    KeytabMissing,
    AwsCredentialsRefused,
    OAuthAbandoned,
    OAuthPortInUse,
    OAuthRefused,
    TokenEndpointUnreachable,
    SshUnreachable,
    SshAuthenticationFailed,
    SshForwardingDenied,
    SshHostUnknown,
    SshHostKeyChanged,
}
