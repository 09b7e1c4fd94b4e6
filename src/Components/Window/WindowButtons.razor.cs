using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Desktop.Windows;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Window;

/// <summary>
/// The buttons of the window, in the style of the platform, while the host of the desktop
/// application paints none.
/// </summary>
public sealed partial class WindowButtons : IDisposable
{
    private IDesktopWindow? _window;

    /// <summary>
    /// The style of the buttons of the window, or <see langword="null"/> to take it from
    /// the window itself.
    /// </summary>
    [Parameter]
    public DesktopWindowChrome? Chrome { get; set; }

    /// <summary>
    /// The state of the window, or <see langword="null"/> to take it from the window
    /// itself.
    /// </summary>
    [Parameter]
    public DesktopWindowState? State { get; set; }

    /// <summary>
    /// The desktop window whose buttons to paint.
    /// </summary>
    [CascadingParameter] private IDesktopWindow? CascadedWindow { get; set; }

    [Inject] private IDispatcher Dispatcher { get; set; } = default!;
    [Inject] private IStringLocalizer<WindowButtons> Text { get; set; } = default!;

    /// <summary>
    /// The window is fixed on first use, so Dispose unsubscribes from the same window it subscribed
    /// to even if the cascaded value changes later.
    /// </summary>
    private IDesktopWindow Window => _window ??= CascadedWindow ?? ChromelessDesktopWindow.Instance;

    /// <summary>
    /// The explicit parameters win over the window's own chrome and state; the buttons show only
    /// for the Windows chrome.
    /// </summary>
    private bool Shows => (Chrome ?? Window.Chrome) == DesktopWindowChrome.Windows;
    private bool IsMaximized => (State ?? Window.State) == DesktopWindowState.Maximized;
    private string Middle => IsMaximized
        ? Text["WindowButtons_Restore"]
        : Text["WindowButtons_Maximize"];

    public void Dispose()
    {
        // _window stays null when the component was never initialized, and then there is no
        // handler to remove.
        if (_window is not null)
        {
            _window.StateChanged -= Restate;
        }
    }

    protected override void OnInitialized()
        => Window.StateChanged += Restate;

    /// <summary>
    /// The window may raise StateChanged off the renderer's thread, so the re-render is marshalled
    /// through InvokeAsync; the task is not awaited.
    /// </summary>
    private void Restate(DesktopWindowState state) => _ = InvokeAsync(StateHasChanged);

    private Task MinimizeAsync()
        => Window.MinimizeAsync(CancellationToken.None);

    private Task ToggleMaximizedAsync()
        => Window.ToggleMaximizedAsync(CancellationToken.None);

    /// <summary>
    /// Closing goes through the dispatcher as a request rather than closing the window directly, so
    /// the request's handler decides.
    /// </summary>
    private Task CloseAsync()
        => Dispatcher.SendAsync(new RequestDesktopWindowClose());

}
