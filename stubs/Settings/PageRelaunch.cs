// Stand-in for the native shell's relaunch: a browser tab can't start the program's process again,
// so it answers that it can't relaunch, and a relaunch asked all the same loads the page anew;
// opening a file with its program has no counterpart in a tab, so it is only logged.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Files;
using Jalronor.Sdk.Desktop.Lifetime;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;

namespace Jalronor.Sdk.Stubs.Settings;

public sealed class PageRelaunch(NavigationManager navigation, ILogger<PageRelaunch> log)
    : IQueryHandler<GetDesktopRelaunch, bool>, ICommandHandler<RequestDesktopRelaunch>, ICommandHandler<OpenFileInSystem>
{
    public Task<bool> HandleAsync(GetDesktopRelaunch query, CancellationToken cancellationToken) => Task.FromResult(false);

    public Task HandleAsync(RequestDesktopRelaunch command, CancellationToken cancellationToken)
    {
        navigation.Refresh(forceReload: true);
        return Task.CompletedTask;
    }

    public Task HandleAsync(OpenFileInSystem command, CancellationToken cancellationToken)
    {
        log.LogInformation("A browser tab has no program to open {Path} with.", command.Path);
        return Task.CompletedTask;
    }
}
