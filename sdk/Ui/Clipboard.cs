using Microsoft.JSInterop;

namespace Jalronor.Sdk.Ui;

/// <summary>The system clipboard, written through the page.</summary>
public sealed class Clipboard(IJSRuntime js)
{
    /// <summary>Writes <paramref name="text"/>; false when the page refused it.</summary>
    public async Task<bool> WriteAsync(string text, CancellationToken cancellationToken = default)
    {
        try
        {
            await js.InvokeVoidAsync("navigator.clipboard.writeText", cancellationToken, text);
            return true;
        }
        catch (JSException)
        {
            return false;
        }
        catch (JSDisconnectedException)
        {
            return false;
        }
    }
}
