// Registers the stand-ins for the update feed, the sign-in registration, the relaunch and the
// opening of a file with its program.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Stubs.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Stubs;

public static partial class StubServiceCollectionExtensions
{
    public static IServiceCollection AddStubSettingsShell(this IServiceCollection services)
    {
        services.TryAddSingleton<UpdateFeedStandIn>();
        services.TryAddSingleton<IDesktopUpdateFeed>(provider => provider.GetRequiredService<UpdateFeedStandIn>());
        services.TryAddSingleton<ISignInRegistration, SignInRegistrationStandIn>();
        services.TryAddTransient<IQueryHandler<GetDesktopRelaunch, bool>, PageRelaunch>();
        services.TryAddTransient<ICommandHandler<RequestDesktopRelaunch>, PageRelaunch>();
        services.TryAddTransient<ICommandHandler<OpenFileInSystem>, PageRelaunch>();
        return services;
    }
}
