using System.Net.Sockets;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Connections;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Jalronor.Sdk.Tunnels.Ssh;

/// <summary>
/// Opens the tunnel's SSH connection once: checks the host key against the accepted one and signs in.
/// Answers why it was refused, or null when the tunnel can be opened.
/// </summary>
public sealed record CheckSshTunnel(SshTunnelSettings Tunnel, string? Password, string? Passphrase) : IQuery<ConnectionRefusal?>;

public sealed class CheckSshTunnelHandler : IQueryHandler<CheckSshTunnel, ConnectionRefusal?>
{
    public async Task<ConnectionRefusal?> HandleAsync(CheckSshTunnel query, CancellationToken cancellationToken)
    {
        SshTunnelSettings tunnel = query.Tunnel;
        AuthenticationMethod method;
        try
        {
            // A missing or unreadable key file, or a wrong passphrase, throws here and is answered
            // as an authentication refusal. A null password is sent as empty.
            method = tunnel.Authentication == SshTunnelAuthentication.PrivateKey
                ? new PrivateKeyAuthenticationMethod(tunnel.User, new PrivateKeyFile(tunnel.KeyFile!, query.Passphrase))
                : new PasswordAuthenticationMethod(tunnel.User, query.Password ?? string.Empty);
        }
        catch (Exception e) when (e is IOException or SshException or UnauthorizedAccessException or ArgumentException)
        {
            return Refused(ConnectionRefusalReason.SshAuthenticationFailed, e.Message);
        }

        // This stays null when the connection fails before the host shows its key.
        string? offered = null;
        using SshClient client = new(new ConnectionInfo(tunnel.Host, tunnel.Port, tunnel.User, method) { Timeout = TimeSpan.FromSeconds(15) });
        client.HostKeyReceived += (_, key) =>
        {
            offered = "SHA256:" + key.FingerPrintSHA256;
            // A null accepted fingerprint never matches, so a host is always refused on first
            // contact. The refusal surfaces as SshConnectionException.
            key.CanTrust = offered == tunnel.AcceptedFingerprint;
        };
        try
        {
            await client.ConnectAsync(cancellationToken);
            // The connection only checks the tunnel and is closed at once.
            client.Disconnect();
            return null;
        }
        catch (SshConnectionException) when (offered is not null && offered != tunnel.AcceptedFingerprint)
        {
            // The offered fingerprint goes back so the user can accept it. With nothing accepted
            // yet, the host is unknown; otherwise its key changed.
            return Refused(tunnel.AcceptedFingerprint is null ? ConnectionRefusalReason.SshHostUnknown : ConnectionRefusalReason.SshHostKeyChanged,
                string.Empty, offered);
        }
        catch (SshAuthenticationException e)
        {
            return Refused(ConnectionRefusalReason.SshAuthenticationFailed, e.Message);
        }
        catch (Exception e) when (e is SocketException or SshException or SshOperationTimeoutException or TimeoutException)
        {
            // The authentication and connection exceptions derive from SshException, so they must
            // be caught above this. A connection failure unrelated to the key lands here as
            // unreachable.
            return Refused(ConnectionRefusalReason.SshUnreachable, e.Message);
        }

        ConnectionRefusal Refused(ConnectionRefusalReason reason, string detail, string? fingerprint = null) =>
            new() { Reason = reason, Host = tunnel.Host, Detail = detail, Fingerprint = fingerprint };
    }
}
