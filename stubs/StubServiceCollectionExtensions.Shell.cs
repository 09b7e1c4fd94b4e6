// Registers the stand-ins for the native shell, for a host that runs the pages in a browser tab.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Logs;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Desktop.Windows;
using Jalronor.Sdk.Stubs.Shell;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Stubs;

public static partial class StubServiceCollectionExtensions
{
    public static IServiceCollection AddStubShell(this IServiceCollection services)
    {
        services.TryAddScoped<IDesktopWindow, BrowserTabWindow>();
        services.TryAddTransient<ICommandHandler<RequestDesktopWindowClose>, WindowClosing>();
        services.TryAddTransient<ICommandHandler<RequestDesktopClose>, WindowClosing>();
        services.TryAddTransient<IQueryHandler<GetDesktopLogFile, DesktopLogFile?>, LogFile>();
        services.TryAddTransient<IQueryHandler<GetFileManager, FileManager>, BrowserFiles>();
        services.TryAddTransient<IQueryHandler<PickFileToOpen, string?>, BrowserFiles>();
        services.TryAddTransient<ICommandHandler<SaveToPickedFile, PickedFileSaved>, BrowserFiles>();
        services.TryAddTransient<ICommandHandler<RevealFileInSystem>, BrowserFiles>();
        return services;
    }
}
