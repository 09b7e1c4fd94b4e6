using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Stubs;
using Jalronor.Sdk.Ui;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Ui.Example;

/// <summary>
/// The services of the example product, as a product built on the library registers them; the
/// tests compose the library the same way.
/// </summary>
public static class ExampleServices
{
    public const string Product = "Example";

    public static IServiceCollection AddExample(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddLocalization();
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.AddDesktopDataFolder(Product, configuration);

        // issue 2
        services.TryAdd(ServiceDescriptor.Singleton(typeof(DesktopHostKind), DesktopHostKind.Browser));
        services.AddHttpContextAccessor();
        // The keys are the browser's: a Mac is told by the User-Agent of the page's own request.
        services.TryAddScoped(provider => new Keyboard(
            provider.GetService<IHttpContextAccessor>()?.HttpContext?.Request.Headers.UserAgent.ToString().Contains("Mac", StringComparison.Ordinal)));
        services.TryAddScoped<Clipboard>();
        services.AddStubShell();

        // issue 3
        services.AddRefusingProductAccess(Product, configuration);
        // The setting Desktop:Host=Desktop runs the pages as the desktop program's: the sign-in then
        // offers the offline activation, which a browser tab has no machine for.
        if (configuration.GetValue<DesktopHostKind?>("Desktop:Host") is { } host)
        {
            services.Replace(ServiceDescriptor.Singleton(typeof(DesktopHostKind), host));
            services.AddDesktopWelcome();
        }

        // issue 4
        services.AddDesktopProjects();

        // issue 5
        services.AddDesktopSettings();
        services.AddDesktopUpdates();
        services.TryAddScoped<Ui.Components.Settings.SettingsOpening>();
        DependencyInjection.ServiceCollectionExtensions.AddDesktopFileSaving(services);
        DependencyInjection.ServiceCollectionExtensions.AddDesktopDialogSizes(services);
        DependencyInjection.ServiceCollectionExtensions.AddDesktopVersionRunning(services);
        DependencyInjection.ServiceCollectionExtensions.AddDesktopHistoryTimes(services);
        Stubs.StubServiceCollectionExtensions.AddStubSettingsShell(services);
        DependencyInjection.ServiceCollectionExtensions.AddHelpTopics(services,
            topics => topics.Add("settings", new Uri("https://docs.example.org/settings")));
        DependencyInjection.ServiceCollectionExtensions.AddDocumentation<ExampleDocumentation>(services,
            documentation => documentation.Topic("example.settings", topic => topic.Help = ["settings"]));

        // issue 6
        services.AddDesktopLayout();
        services.TryAddSingleton<Projects.ExampleEditorSessions>();
        services.TryAddScoped<Projects.ExampleOpenProjects>();

        // issue 7
        services.AddDesktopConnections();
        services.AddDesktopOAuth();
        services.AddOAuthProviderStandIn(configuration);
        // The transfer dialog copies its refusals through the window's notifications.
        DependencyInjection.ServiceCollectionExtensions.AddWindowNotifications(services);

        // issue 8

        return services;
    }
}
