using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

/// <summary>
/// The registrations of the desktop SDK's handlers; each area keeps its own in a part of this class.
/// </summary>
public static partial class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the per-user <see cref="DesktopDataFolder"/> of <paramref name="product"/>; the
    /// setting <c>Desktop:DataFolder</c> points it elsewhere.
    /// </summary>
    public static IServiceCollection AddDesktopDataFolder(
        this IServiceCollection services, string product, IConfiguration? configuration = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        string? path = configuration?["Desktop:DataFolder"];
        services.TryAddSingleton(string.IsNullOrWhiteSpace(path)
            ? DesktopDataFolder.OfUser(product)
            : new DesktopDataFolder(path));
        return services;
    }
}
