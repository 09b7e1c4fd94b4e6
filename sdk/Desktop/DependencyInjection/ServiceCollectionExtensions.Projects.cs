/*
 * Registers the projects store as a singleton, so one instance serves the whole provider, and
 * registers ProjectHandlers for each project-list message. ProjectHandlers is transient under
 * every interface, so each resolution builds a new handler over that one shared store.
 */
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Projects;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static partial class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the projects store, kept in the per-user <see cref="DesktopDataFolder"/>, and the
    /// handlers of the project list's messages.
    /// </summary>
    public static IServiceCollection AddDesktopProjects(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // TryAdd leaves in place a TimeProvider registered earlier, such as one given by a test.
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddSingleton<ProjectsStore>();
        services.TryAddTransient<IQueryHandler<GetProjectList, ProjectListLines>, ProjectHandlers>();
        services.TryAddTransient<ICommandHandler<AddProject, ProjectEntry>, ProjectHandlers>();
        services.TryAddTransient<ICommandHandler<CreateProjectFolder, ProjectOrganizeRefusal?>, ProjectHandlers>();
        services.TryAddTransient<ICommandHandler<RenameProjectFolder, ProjectOrganizeRefusal?>, ProjectHandlers>();
        services.TryAddTransient<ICommandHandler<RemoveProjectFolder>, ProjectHandlers>();
        services.TryAddTransient<ICommandHandler<MoveProjects>, ProjectHandlers>();
        services.TryAddTransient<ICommandHandler<FavorProjects>, ProjectHandlers>();
        services.TryAddTransient<ICommandHandler<CollapseProjectFolders>, ProjectHandlers>();
        return services;
    }
}
