/*
 * Keeps a desktop window's drag region in step with its content. On the first render, and only
 * when DesktopWindows.IsDragged holds for the cascaded window, it imports the script and calls
 * "track" with a reference to itself. The script then calls Place with the bar height and a flat
 * list of rectangles. Place converts these into a WindowDragRegion and sets it on the renderer's
 * context. Disposal hands the module back with "stop" and then releases the .NET reference.
 */
using Jalronor.Sdk.Desktop.Window;
using Jalronor.Sdk.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Window;

/// <summary>
/// Keeps the native drag region of a desktop window matching what its content puts under the pointer.
/// </summary>
public sealed class WindowCaptionTracker : ComponentBase, IAsyncDisposable
{
    public const string Script = "./_content/Jalronor.Sdk.Desktop.Ui/Components/Window/WindowCaptionTracker.razor.js";

    [CascadingParameter]
    private IDesktopWindow CascadedWindow { get; set; } = null!;

    [Inject]
    private IJSRuntime Scripts { get; set; } = null!;

    private IJSObjectReference? _module;
    private DotNetObjectReference<WindowCaptionTracker>? _self;
    private bool _disposed;

    [JSInvokable("Place")]
    public Task PlaceAsync(double barHeight, double[] areas)
    {
        ArgumentNullException.ThrowIfNull(areas);
        // The areas are flat groups of four, x, y, width and height: eight numbers give two areas,
        // and a ninth leftover number is ignored.
        var all = new WindowDragArea[areas.Length / 4];
        for (var at = 0; at < all.Length; at++)
            all[at] = new()
            {
                X = areas[at * 4],
                Y = areas[at * 4 + 1],
                Width = areas[at * 4 + 2],
                Height = areas[at * 4 + 3]
            };

        var region = new WindowDragRegion { BarHeight = barHeight, Areas = all };
        // Called from script, so the region is set through InvokeAsync on the component's
        // dispatcher.
        return InvokeAsync(() => DesktopWindows.Of(CascadedWindow).SetDragRegion(region));
    }

    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        await ScriptModules.LetGoAsync(_module, "stop");
        _self?.Dispose();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || !DesktopWindows.IsDragged(DesktopWindows.Of(CascadedWindow)))
            return;

        var module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);
        // Disposal can happen during the import, and then the fresh module is handed straight
        // back.
        if (_disposed)
        {
            await ScriptModules.LetGoAsync(module);
            return;
        }
        _module = module;
        _self = DotNetObjectReference.Create(this);
        try
        {
            await _module.InvokeVoidAsync("track", _self);
        }
        catch (JSException) when (_disposed)
        {
        }
    }
}
