using System.Globalization;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Ui;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalronor.Sdk.Desktop.Ui.Components.Documentation;

/// <summary>
/// Publishes the edition's reading text for the native shell to print, once the Blazor world rests.
/// </summary>
/// <remarks>
/// <para>
/// <c>ReadDocumentation</c> is a query, not a command, so the handover is dispatched through the
/// <see cref="IDispatcher"/> as a read. A shell without a handler for the read has no answer to give,
/// and without an answer there is nothing to publish.
/// </para>
/// <para>
/// The document's gadget is driven from this side. It is <c>expose</c>d once the answer is there and
/// is withdrawn again when the component is taken off.
/// </para>
/// </remarks>
public sealed class DocumentationReading : ComponentBase, IAsyncDisposable
{
    /// <summary>The document's gadget, read with <c>import()</c>.</summary>
    public const string Script = "./_content/Jalronor.Sdk.Desktop.Ui/Components/Documentation/DocumentationReading.razor.js";

    /// <summary>The module the gadget is exposed to, held once it has been published.</summary>
    private IJSObjectReference? _module;

    /// <summary>Whether the component has been taken off: the gadget is then to be withdrawn.</summary>
    private bool _disposed;

    [Inject] private IDispatcher Dispatcher { get; set; } = null!;

    [Inject] private IJSRuntime Scripts { get; set; } = null!;

    public async ValueTask DisposeAsync()
    {
        // Set before the module is let go, so a render still awaiting the query or the import sees
        // it and does not publish afterwards.
        _disposed = true;
        await ScriptModules.LetGoAsync(_module, "withdraw");
    }

    protected override async Task OnAfterRenderAsync(Boolean firstRender)
    {
        // Publishing is done once, on the first render, since the answer does not change with
        // later renders.
        if (!firstRender) return;

        String answer;

        try
        {
            // The name is passed rather than the culture itself, so the handler can set the same
            // culture where it runs.
            answer = await Dispatcher.QueryAsync(new ReadDocumentation(CultureInfo.CurrentUICulture.Name));
        }
        catch (HandlerNotFoundException)
        {
            // A shell built without this handler has no answer to give and nothing to print.
            return;
        }

        // Without an answer there is no text to publish.
        if (_disposed || String.IsNullOrEmpty(answer)) return;

        var module = await Scripts.InvokeAsync<IJSObjectReference>("import", Script);

        // The import may finish after disposal has already run with no module to release, so this
        // module would otherwise never be let go.
        if (_disposed)
        {
            // The component was taken off in between, and the gadget has nothing to do with a document.
            await ScriptModules.LetGoAsync(module);
            return;
        }

        // Held before the call so that a disposal during the call still withdraws what was
        // exposed.
        _module = module;

        try
        {
            await _module.InvokeVoidAsync("expose", answer);
        }
        catch (JSException) when (_disposed)
        {
            // The component was taken off in between, and the bridge went before the call had been
            // handed over.
        }
    }
}
