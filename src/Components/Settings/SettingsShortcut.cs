/*
 * Catches Cmd/Ctrl+comma window-wide by importing QuitShortcut's script after the first render and
 * registering this component with it; the script calls Press with each key, and a match opens the
 * settings through SettingsOpening when that service is registered.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Shell;
using Jalronor.Sdk.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

/// <summary>
/// Cmd/Ctrl+, anywhere in the window opens the settings, as the settings menu's line shows. The
/// keys come through the script the quit shortcut listens with.
/// </summary>
public sealed class SettingsShortcut : ComponentBase, IAsyncDisposable
{
    private IJSObjectReference? _module;
    private DotNetObjectReference<SettingsShortcut>? _self;
    private int? _listener;
    private bool _disposed;

    [Inject] private Keyboard Keyboard { get; set; } = null!;

    [Inject] private IJSRuntime Scripts { get; set; } = null!;

    [Inject] private IServiceProvider Services { get; set; } = null!;

    [JSInvokable("Press")]
    public void Press(KeyboardEventArgs key)
    {
        if (Keyboard.OpensSettings(key))
        {
            Services.GetService<SettingsOpening>()?.Open();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Importing only on the first render keeps one listener per component.
        if (!firstRender) return;
        var module = await Scripts.InvokeAsync<IJSObjectReference>("import", QuitShortcut.Script);
        // Disposal can land while the import is awaited; the module is then released at once
        // instead of being kept.
        if (_disposed)
        {
            await module.LetGoAsync();
            return;
        }
        _module = module;
        _self = DotNetObjectReference.Create(this);
        // The id returned here is what stop needs to remove this listener.
        _listener = await module.InvokeAsync<int>("listen", _self);
    }

    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        // With an id the script stops that listener before the module is disposed; without one
        // only the module is let go, and a null module does nothing.
        await (_listener is int id ? _module.LetGoAsync("stop", id) : _module.LetGoAsync());
        _self?.Dispose();
    }
}
