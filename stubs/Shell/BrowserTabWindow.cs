// Stand-in for the native desktop window: a browser tab has the browser's own frame, so the
// pages draw no caption; maximizing only changes the state the pages read.
using Jalronor.Sdk.Desktop.Window;

namespace Jalronor.Sdk.Stubs.Shell;

public sealed class BrowserTabWindow : IDesktopWindow
{
    public DesktopWindowChrome Chrome => DesktopWindowChrome.None;

    public DesktopWindowState State { get; private set; }

    public event Action<DesktopWindowState>? StateChanged;

    public Task MinimizeAsync(CancellationToken cancellationToken) => Task.CompletedTask;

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
