using Jalronor.Sdk.ApiClient.ProductAccess;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Links;
using Jalronor.Sdk.Stubs.Browser;
using Jalronor.Sdk.Stubs.ProductAccess;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Stubs;

public static partial class StubServiceCollectionExtensions
{
    /// <summary>Registers the browser stand-in, which keeps the addresses it is asked to open.</summary>
    public static IServiceCollection AddRecordingBrowser(this IServiceCollection services)
    {
        services.TryAddSingleton<RecordingBrowser>();
        services.TryAddSingleton<IExternalLinks>(p => p.GetRequiredService<RecordingBrowser>());
        return services;
    }

    /// <summary>
    /// Registers the refusing licence server as the handler of every product-access message; the
    /// setting <c>ProductAccess:Site</c> is the account site's address.
    /// </summary>
    public static IServiceCollection AddRefusingProductAccess(
        this IServiceCollection services, string product, IConfiguration? configuration = null)
    {
        services.AddRecordingBrowser();
        var site = new Uri(configuration?["ProductAccess:Site"] ?? "https://account.jalronor.invalid/");
        services.TryAddSingleton(p => new RefusingProductAccess(product, site, p.GetRequiredService<IExternalLinks>()));
        Handle<IQueryHandler<GetProductStanding, ProductAccessReading>>(services);
        Handle<ICommandHandler<SignInToProduct, ProductAccessAnswer>>(services);
        Handle<ICommandHandler<CheckProductAccessAgain, ProductAccessReading>>(services);
        Handle<ICommandHandler<ResendProductVerification, ProductAccessAnswer>>(services);
        Handle<ICommandHandler<DeclareNonCommercialUse, ProductAccessReading>>(services);
        Handle<ICommandHandler<WithdrawNonCommercialUse, ProductAccessReading>>(services);
        Handle<ICommandHandler<SignOutOfProduct, ProductAccessReading>>(services);
        Handle<ICommandHandler<ForgetDeactivationCode, ProductAccessReading>>(services);
        Handle<IQueryHandler<GetMachineCode, string>>(services);
        Handle<ICommandHandler<ActivateLicense, LicenseActivation>>(services);
        Handle<ICommandHandler<ActivateOfflineLicense, LicenseActivation>>(services);
        Handle<ICommandHandler<DeactivateLicense, LicenseDeactivation>>(services);
        Handle<ICommandHandler<OpenJalronorSitePage>>(services);
        return services;

        static void Handle<THandler>(IServiceCollection services) where THandler : class =>
            services.TryAddTransient<THandler>(p => (THandler)(object)p.GetRequiredService<RefusingProductAccess>());
    }
}
