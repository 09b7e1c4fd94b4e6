/*
 * Registers the handlers of connections and of OAuth sign-in, each mapped to its query, command or
 * stream interface. Every registration uses TryAdd, so a service registered earlier keeps that
 * first registration. This lets both methods register OpenExternalLinkHandler without a duplicate,
 * whichever method runs first. The three connection-exchange interfaces all resolve through
 * ConnectionExchangeHandlers, and the OAuth token vault and waits are singletons, so one of each
 * serves the whole provider.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.OAuth.Waits;
using Jalronor.Sdk.Desktop.Projects.Exchange;
using Jalronor.Sdk.Tunnels.Ssh;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static partial class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the handlers of connections: TLS files, the SSH tunnel, the AWS profiles, opening links, and the exchange of
    /// connections with a file (over the projects store of <see cref="AddDesktopProjects"/>).
    /// </summary>
    public static IServiceCollection AddDesktopConnections(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddTransient<IQueryHandler<ReadTrustedCertificateAuthorities, TlsMaterialReading<IReadOnlyList<TlsAuthority>>>, ReadTrustedCertificateAuthoritiesHandler>();
        services.TryAddTransient<IQueryHandler<ReadClientIdentity, TlsMaterialReading<string>>, ReadClientIdentityHandler>();
        services.TryAddTransient<IQueryHandler<ListAwsProfiles, IReadOnlyCollection<string>>, ListAwsProfilesHandler>();
        services.TryAddTransient<ICommandHandler<OpenExternalLink>, OpenExternalLinkHandler>();
        services.TryAddTransient<IQueryHandler<CheckSshTunnel, Desktop.Connections.ConnectionRefusal?>, CheckSshTunnelHandler>();
        // ConnectionExchangeHandlers is transient, so each resolution of the three interfaces
        // below builds a fresh instance.
        services.TryAddTransient<ConnectionExchangeHandlers>();
        services.TryAddTransient<IQueryHandler<ReadConnectionsFile, ConnectionsFile>>(p => p.GetRequiredService<ConnectionExchangeHandlers>());
        services.TryAddTransient<ICommandHandler<ImportConnections, int>>(p => p.GetRequiredService<ConnectionExchangeHandlers>());
        services.TryAddTransient<ICommandHandler<ExportConnections, int>>(p => p.GetRequiredService<ConnectionExchangeHandlers>());
        return services;
    }

    /// <summary>Registers OAuth sign-in: discovery, the flows, the token vault and the waits.</summary>
    public static IServiceCollection AddDesktopOAuth(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Registers the named HttpClient that the discovery handler asks for under its Client
        // name.
        services.AddHttpClient(DiscoverOAuthEndpointsHandler.Client);
        // TryAdd keeps any TimeProvider that a host or test registered earlier, so the system
        // clock is used only when none was.
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddSingleton<OAuthTokenVault>();
        services.TryAddSingleton<OAuthWaits>();
        // The browser flows open the provider's page as links are opened.
        services.TryAddTransient<ICommandHandler<OpenExternalLink>, OpenExternalLinkHandler>();
        services.TryAddTransient<IQueryHandler<DiscoverOAuthEndpoints, OAuthDiscovery>, DiscoverOAuthEndpointsHandler>();
        services.TryAddTransient<ICommandHandler<ObtainOAuthToken, OAuthObtained>, ObtainOAuthTokenHandler>();
        services.TryAddTransient<ICommandHandler<ForgetOAuthToken>, ForgetOAuthTokenHandler>();
        services.TryAddTransient<IStreamQueryHandler<WatchKeptOAuthToken, OAuthToken?>, WatchKeptOAuthTokenHandler>();
        services.TryAddTransient<IStreamQueryHandler<WatchOAuthWait, bool>, WatchOAuthWaitHandler>();
        services.TryAddTransient<ICommandHandler<CancelOAuthWait>, CancelOAuthWaitHandler>();
        return services;
    }
}
