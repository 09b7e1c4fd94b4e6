/*
 * Registers KeptWelcome as the transient handler of both keeping and forgetting the last welcome,
 * and through TryAdd an earlier registration of either message is kept.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Welcome;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static partial class ServiceCollectionExtensions
{
    /// <summary>Registers the keeping of the last welcome in the data folder.</summary>
    public static IServiceCollection AddDesktopWelcome(this IServiceCollection services)
    {
        services.TryAddTransient<ICommandHandler<KeepLastWelcome>, KeptWelcome>();
        services.TryAddTransient<ICommandHandler<ForgetLastWelcome>, KeptWelcome>();
        return services;
    }
}
