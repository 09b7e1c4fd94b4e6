namespace Jalronor.Sdk.Tunnels.Ssh;

/// <summary>An SSH tunnel a connection goes out through; its password and passphrase are kept apart.</summary>
public sealed record SshTunnelSettings
{
    public const int MaximumPort = 65535;

    public required string Host { get; init; }
    public int Port { get; init; } = 22;
    public required string User { get; init; }
    public SshTunnelAuthentication Authentication { get; init; }
    public string? KeyFile { get; init; }
    public bool KeyHasPassphrase { get; init; }

    /// <summary>The host key trusted for this host and port, as <c>SHA256:</c> and its base64.</summary>
    public string? AcceptedFingerprint { get; init; }

    /// <summary>The fields this tunnel would be refused for with the secrets given.</summary>
    public IReadOnlyList<SshTunnelRefusal> RefusalsWith(string? password, string? passphrase)
    {
        // Every refusal is collected rather than stopping at the first, so all fields can be
        // marked at once. An empty list means nothing is refused.
        List<SshTunnelRefusal> refused = [];
        if (string.IsNullOrWhiteSpace(Host))
            refused.Add(new(SshTunnelField.Host, SshTunnelRefusalReason.HostRequired));
        if (Port is < 1 or > MaximumPort)
            refused.Add(new(SshTunnelField.Port, SshTunnelRefusalReason.PortOutOfRange));
        if (string.IsNullOrWhiteSpace(User))
            refused.Add(new(SshTunnelField.User, SshTunnelRefusalReason.UserRequired));
        // Unlike Host and User, a password of only spaces is accepted.
        if (Authentication == SshTunnelAuthentication.Password && string.IsNullOrEmpty(password))
            refused.Add(new(SshTunnelField.Password, SshTunnelRefusalReason.PasswordRequired));
        if (Authentication == SshTunnelAuthentication.PrivateKey && string.IsNullOrWhiteSpace(KeyFile))
            refused.Add(new(SshTunnelField.KeyFile, SshTunnelRefusalReason.KeyFileRequired));
        // A passphrase is required only when the key is marked as having one.
        if (Authentication == SshTunnelAuthentication.PrivateKey && KeyHasPassphrase && string.IsNullOrEmpty(passphrase))
            refused.Add(new(SshTunnelField.KeyPassphrase, SshTunnelRefusalReason.KeyPassphraseRequired));
        return refused;
    }
}

/// <summary>
/// Password is the default value, so a tunnel without Authentication set signs in by password.
/// </summary>
public enum SshTunnelAuthentication
{
    Password,
    PrivateKey,
}

public enum SshTunnelField
{
    Host,
    Port,
    User,
    Password,
    KeyFile,
    KeyPassphrase,
}

public sealed record SshTunnelRefusal(SshTunnelField Field, SshTunnelRefusalReason Reason);

public enum SshTunnelRefusalReason
{
    HostRequired,
    PortOutOfRange,
    UserRequired,
    PasswordRequired,
    KeyFileRequired,
    KeyPassphraseRequired,
}
