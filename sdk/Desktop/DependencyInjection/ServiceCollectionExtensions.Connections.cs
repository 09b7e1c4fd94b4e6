using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Connections.Tls;
using Jalronor.Sdk.Desktop.Credentials;
using Jalronor.Sdk.Desktop.OAuth.Tokens;
using Jalronor.Sdk.Desktop.OAuth.Waits;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static partial class ServiceCollectionExtensions
{
    /// <summary>Registers the handlers of connections: TLS files and the AWS profiles.</summary>
    public static IServiceCollection AddDesktopConnections(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddTransient<IQueryHandler<ReadTrustedCertificateAuthorities, TlsMaterialReading<IReadOnlyList<TlsAuthority>>>, ReadTrustedCertificateAuthoritiesHandler>();
        services.TryAddTransient<IQueryHandler<ReadClientIdentity, TlsMaterialReading<string>>, ReadClientIdentityHandler>();
        services.TryAddTransient<IQueryHandler<ListAwsProfiles, IReadOnlyCollection<string>>, ListAwsProfilesHandler>();
        return services;
    }

    /// <summary>Registers OAuth sign-in: discovery, the flows, the token vault and the waits.</summary>
    public static IServiceCollection AddDesktopOAuth(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.AddHttpClient(DiscoverOAuthEndpointsHandler.Client);
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddSingleton<OAuthTokenVault>();
        services.TryAddSingleton<OAuthWaits>();
        services.TryAddTransient<IQueryHandler<DiscoverOAuthEndpoints, OAuthDiscovery>, DiscoverOAuthEndpointsHandler>();
        services.TryAddTransient<ICommandHandler<ObtainOAuthToken, OAuthObtained>, ObtainOAuthTokenHandler>();
        services.TryAddTransient<ICommandHandler<ForgetOAuthToken>, ForgetOAuthTokenHandler>();
        services.TryAddTransient<IStreamQueryHandler<WatchKeptOAuthToken, OAuthToken?>, WatchKeptOAuthTokenHandler>();
        services.TryAddTransient<IStreamQueryHandler<WatchOAuthWait, bool>, WatchOAuthWaitHandler>();
        services.TryAddTransient<ICommandHandler<CancelOAuthWait>, CancelOAuthWaitHandler>();
        return services;
    }
}
