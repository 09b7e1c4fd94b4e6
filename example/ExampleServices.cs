using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.DependencyInjection;
using Jalronor.Sdk.Desktop.Ui.DependencyInjection;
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

        // The window, the keys, the clipboard and the native shell's stand-ins.
        services.TryAdd(ServiceDescriptor.Singleton(typeof(DesktopHostKind), DesktopHostKind.Browser));
        services.AddHttpContextAccessor();
        // The keys are the browser's: a Mac is told by the User-Agent of the page's own request.
        services.TryAddScoped(provider => new Keyboard(
            provider.GetService<IHttpContextAccessor>()?.HttpContext?.Request.Headers.UserAgent.ToString().Contains("Mac", StringComparison.Ordinal)));
        services.TryAddScoped<Clipboard>();
        services.AddStubShell();

        // The account gate, behind the refusing licence server.
        services.AddRefusingProductAccess(Product, configuration);
        // The setting Desktop:Host=Desktop runs the pages as the desktop program's: the sign-in then
        // offers the offline activation, which a browser tab has no machine for.
        if (configuration.GetValue<DesktopHostKind?>("Desktop:Host") is { } host)
        {
            services.Replace(ServiceDescriptor.Singleton(typeof(DesktopHostKind), host));
            services.AddDesktopWelcome();
        }

        // The projects; removing a folder asks first, unless the user chose not to be asked.
        services.AddDesktopProjects();
        services.AddSingleton(new SkippableConfirmation
        {
            Confirmation = Components.Pages.Welcome.RemovingAFolder,
            Labels = typeof(Components.Pages.Welcome),
            Label = "Welcome_RemovingAFolder",
        });

        // Settings, updates, file saving, dialog sizes, help and documentation.
        services.AddDesktopSettings();
        services.AddDesktopUpdates();
        services.TryAddScoped<Ui.Components.Settings.SettingsOpening>();
        services.AddDesktopFileSaving();
        services.AddDesktopDialogSizes();
        services.AddDesktopVersionRunning();
        services.AddDesktopHistoryTimes();
        services.AddStubSettingsShell();
        services.AddHelpTopics(topics => topics
            .Add("settings", new Uri("https://docs.example.org/settings"))
            .Add("folders", new Uri("https://docs.example.org/folders")));
        services.AddDocumentation<ExampleDocumentation>(
            documentation => documentation.Topic("example.settings", topic => topic.Help = ["settings"]));

        // The main window's layout and the example's editors.
        services.AddDesktopLayout();
        services.TryAddSingleton<Projects.ExampleEditorSessions>();
        services.TryAddScoped<Projects.ExampleOpenProjects>();

        // Connections and OAuth.
        services.AddDesktopConnections();
        services.AddDesktopOAuth();
        services.AddOAuthProviderStandIn(configuration);
        // The transfer dialog copies its refusals through the window's notifications.
        services.AddWindowNotifications();

        return services;
    }
}
