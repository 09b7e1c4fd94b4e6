// Registers the stand-in OAuth provider (stubs/OAuth): started with the host at the address of the
// setting OAuthProvider:Address, on this machine.
using Jalronor.Sdk.Stubs.OAuth;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Jalronor.Sdk.Stubs;

public static partial class StubServiceCollectionExtensions
{
    public static IServiceCollection AddOAuthProviderStandIn(this IServiceCollection services, IConfiguration configuration)
    {
        if (configuration["OAuthProvider:Address"] is { Length: > 0 } address)
            services.AddHostedService(provider => new OAuthProviderHost(address, provider.GetRequiredService<TimeProvider>()));
        return services;
    }

    private sealed class OAuthProviderHost(string address, TimeProvider clock) : IHostedService
    {
        private OAuthProviderStandIn? _provider;

        public async Task StartAsync(CancellationToken cancellationToken) =>
            _provider = await OAuthProviderStandIn.StartAsync(address, clock, cancellationToken);

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (_provider is not null)
                await _provider.DisposeAsync();
        }
    }
}
