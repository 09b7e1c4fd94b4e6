// Stand-in for the native desktop window: its chrome is the one the setting Stubs:WindowChrome names
// (None, MacOS, Windows or Inline; None by default, as a browser tab has the browser's own frame).
// Minimizing and maximizing only change the state the pages read; closing goes through
// RequestDesktopWindowClose, which WindowClosing answers by asking the tab to close.
using Jalronor.Sdk.Desktop.Window;
using Microsoft.Extensions.Configuration;

namespace Jalronor.Sdk.Stubs.Shell;

public sealed class BrowserTabWindow(IConfiguration configuration) : IDesktopWindow
{
    public DesktopWindowChrome Chrome { get; } = configuration.GetValue("Stubs:WindowChrome", DesktopWindowChrome.None);

    public DesktopWindowState State { get; private set; }

    public event Action<DesktopWindowState>? StateChanged;

    public Task MinimizeAsync(CancellationToken cancellationToken)
    {
        State = DesktopWindowState.Minimized;
        StateChanged?.Invoke(State);
        return Task.CompletedTask;
    }

    public Task ToggleMaximizedAsync(CancellationToken cancellationToken)
    {
        State = State == DesktopWindowState.Maximized ? DesktopWindowState.Normal : DesktopWindowState.Maximized;
        StateChanged?.Invoke(State);
        return Task.CompletedTask;
    }

    public void SetDragRegion(WindowDragRegion region)
    {
    }
}
