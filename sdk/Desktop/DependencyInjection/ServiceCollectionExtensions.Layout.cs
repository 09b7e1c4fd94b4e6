/*
 * Registers WindowArrangementFiles as the transient handler of both the arrangement query and the
 * save command, so each resolution gets its own instance.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Layout;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static partial class ServiceCollectionExtensions
{
    /// <summary>Registers the handlers that read and save each scope's window arrangement.</summary>
    public static IServiceCollection AddDesktopLayout(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddTransient<IQueryHandler<GetWindowArrangement, WindowArrangement>, WindowArrangementFiles>();
        services.TryAddTransient<ICommandHandler<SaveWindowArrangement>, WindowArrangementFiles>();
        return services;
    }
}
