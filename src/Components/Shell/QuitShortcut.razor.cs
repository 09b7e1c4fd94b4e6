using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Lifetime;
using Jalronor.Sdk.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Shell;

/// <summary>
/// Turns the quit shortcut, pressed in the page, into asking the desktop host to close.
/// </summary>
public sealed class QuitShortcut : ComponentBase, IAsyncDisposable
{
    public const string Script = "./_content/Jalronor.Sdk.Desktop.Ui/Components/Shell/QuitShortcut.razor.js";

    IJSObjectReference? _module;
    DotNetObjectReference<QuitShortcut>? _self;
    Task<int>? _listening;
    bool _disposed;
    bool _stopped;

    [Inject]
    IDispatcher Dispatcher { get; set; } = null!;

    [Inject]
    Keyboard Keyboard { get; set; } = null!;

    [Inject]
    IJSRuntime Scripts { get; set; } = null!;

    [JSInvokable("Press")]
    public async Task PressAsync(KeyboardEventArgs key)
    {
        ArgumentNullException.ThrowIfNull(key);
        if (!Keyboard.Quits(key))
            return;

        // Only shortcuts the keyboard service counts as quitting reach the host; other keys are
        // ignored.
        await Dispatcher.SendAsync(new RequestDesktopClose());
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        var module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);
        // Disposed while the module was loading: it is let go at once and never listens.
        if (_disposed)
        {
            await module.LetGoAsync(null);
            return;
        }

        _module = module;
        _self = DotNetObjectReference.Create(this);
        _listening = _module.InvokeAsync<int>("listen", _self).AsTask();
        await _listening;
    }

    public async ValueTask DisposeAsync()
    {
        // Set first so work still in flight can see the component is going away.
        _disposed = true;
        if (_listening is not null)
        {
            int? listener;
            try
            {
                // The listener's id comes only once installation has finished, so disposal waits
                // for it before taking the listener off.
                listener = await _listening;
            }
            catch (Exception exception) when (exception is JSException or JSDisconnectedException)
            {
                // The listener was never installed, or the host is gone, so there's no handle to take it off again.
                listener = null;
            }
            await StopAsync(listener);
        }

        // Released last so the script can no longer call back once its listener is gone.
        _self?.Dispose();
    }

    async Task StopAsync(int? listener)
    {
        // Guards against stopping twice and against disposal before the module loaded.
        if (_stopped || _module is null)
            return;
        _stopped = true;
        // With an id the listener is removed by it; without one only the module is released.
        if (listener is int id)
            await _module.LetGoAsync("stop", id);
        else
            await _module.LetGoAsync(null);
    }
}
