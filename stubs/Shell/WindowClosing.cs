// Stand-in for the native shell's window close and quit: the browser tab is asked to close
// itself, which a browser allows only for a tab a script opened; otherwise the tab stays.
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Stubs.Shell;

public sealed class WindowClosing(IJSRuntime scripts) : ICommandHandler<RequestDesktopWindowClose>, ICommandHandler<RequestDesktopClose>
{
    public Task HandleAsync(RequestDesktopWindowClose command, CancellationToken cancellationToken) => CloseAsync(cancellationToken);

    public Task HandleAsync(RequestDesktopClose command, CancellationToken cancellationToken) => CloseAsync(cancellationToken);

    private async Task CloseAsync(CancellationToken cancellationToken)
        => await scripts.InvokeVoidAsync("close", cancellationToken);
}
